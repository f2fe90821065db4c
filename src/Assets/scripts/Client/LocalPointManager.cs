/*
 * Tracks spawned points in the base list and also in a dictionary keyed by position, so
 * GetPointAtExact is a single key lookup. The basic and death spawn paths add to both collections.
 * Return and ResetPoints remove from both and hand the points back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Client {
	public sealed class LocalPointManager : Common.PointManager {
		private Dictionary<Vector2, Common.IPoint> _pointsDict;
		private Common.PointSetup[] _pointSetup;

		protected override Common.PointSetup[] pointSetup {
			get { return _pointSetup; }
		}

		protected override void OnEnable() {
			// Both fields are set before base.OnEnable runs, so the overridden pointSetup already
			// returns this setup if the base reads it.
			_pointSetup = Common.SingletonMonoBehaviour<PrefabManager>.instance.GetPointSetup();
			_pointsDict = new Dictionary<Vector2, Common.IPoint>(new Common.ExactVector2Comparer());
			base.OnEnable();
		}

		public override void SpawnBasicPoint(Vector2 pos) {
			var point = Spawn(Common.PointType.Basic, pos, 0);
			if (point != null) {
				// Dictionary.Add throws on a duplicate key, so two live points cannot be
				// registered at the same position.
				_pointsDict.Add(pos, point);
			}
		}

		public override void SpawnDeathPoint(Common.PointType pointType, Vector2 pos, ushort points) {
			var point = Spawn(pointType, pos, points);
			if (point != null) {
				_pointsDict.Add(pos, point);
			}
		}

		public override void SpawnTrailPoints(Vector2 position, Vector2 forward, int points) {
		}

		public override void SpawnDeathPoints(Vector2 position, int points) {
		}

		public override void Return(Common.IPoint point) {
			Return(point, point.position);
		}

		/// <summary>
		/// The dictionary entry is removed by the given position. Unless it equals the key used at
		/// spawn, the entry stays behind.
		/// </summary>
		public override void Return(Common.IPoint point, Vector2 position) {
			_points.Remove(point);
			_pointsDict.Remove(position);
			ReturnToPool(point);
		}

		public override bool GetPointAtExact(Vector2 pos) {
			return _pointsDict.ContainsKey(pos);
		}

		public void ResetPoints() {
			int count = _points.Count;
			// Returns every point to the pool, then empties both collections at once instead of
			// removing points one by one.
			for (int i = count - 1; i >= 0; --i) {
				ReturnToPool(_points[i]);
			}

			_points.Clear();
			_pointsDict.Clear();
		}
	}
}
