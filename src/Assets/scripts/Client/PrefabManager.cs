using System;
using Common;
using UnityEngine;

namespace Client {
	// Art is a blank placeholder: one plain material and a two-key gradient per skin.
	public sealed class PrefabManager : SingletonMonoBehaviour<PrefabManager> {
		[SerializeField] private PrefabSetup[] _prefabs = new PrefabSetup[0];
		[SerializeField] private PointSetup[] _pointSetup = new PointSetup[0];

		private Material[] _skins;
		private Gradient[] _skinColors;

		protected override void Awake() {
			base.Awake();

			// Both arrays are indexed by (int)skin, so SkinType values must run 0..Length-1 with
			// no gaps.
			var skinTypes = (SkinType[])Enum.GetValues(typeof(SkinType));
			_skins = new Material[skinTypes.Length];
			_skinColors = new Gradient[skinTypes.Length];
			foreach (var skin in skinTypes) {
				_skins[(int)skin] = new Material(Shader.Find("Sprites/Default")) { name = skin.ToString() };

				var gradient = new Gradient();
				// Two opaque keys go from the skin colour to white. ScoreboardUIController reads
				// colorKeys[0] and [1], so keep exactly these two, in this order.
				gradient.SetKeys(
					new[] { new GradientColorKey(skin.GetSkinColor(), 0f), new GradientColorKey(Color.white, 1f) },
					new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
				_skinColors[(int)skin] = gradient;
			}
		}

		public GameObject GetPrefab(PrefabType type) {
			// The first entry with a matching type wins if there are duplicates.
			return Array.Find(_prefabs, setup => setup.type == type).prefab;
		}

		public PointSetup[] GetPointSetup() {
			return _pointSetup;
		}

		public Material GetSkin(SkinType type) {
			return _skins[(int)type];
		}

		public Gradient GetSkinColor(SkinType type) {
			return _skinColors[(int)type];
		}
	}
}
