/*
 * Shows a power pickup's sprite for its type, taking it from the UI setup held by the
 * PowersUIController singleton. The renderer is cached in Awake, so SetSprite must run after
 * Awake.
 */
using Common;
using UnityEngine;

namespace Client {
	[RequireComponent(typeof(SpriteRenderer))]
	public sealed class ClientPowerComponent : PowerComponent {
		private SpriteRenderer _renderer;

		private void Awake() {
			_renderer = GetComponent<SpriteRenderer>();
		}

		public void SetSprite(PowerType type) {
			var setup = SingletonMonoBehaviour<PowersUIController>.instance.GetUISetup(type);
			_renderer.sprite = setup.sprite;
		}
	}
}
