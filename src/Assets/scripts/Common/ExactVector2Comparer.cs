using System.Collections.Generic;
using UnityEngine;

namespace Common {
	// Vector2 keys equal only when both coordinates are the same floats.
	public sealed class ExactVector2Comparer : IEqualityComparer<Vector2> {
		public bool Equals(Vector2 a, Vector2 b) {
			// No tolerance: coordinates that differ in the last bit give separate keys.
			return a.x == b.x && a.y == b.y;
		}

		public int GetHashCode(Vector2 v) {
			return v.x.GetHashCode() * 31 + v.y.GetHashCode();
		}
	}
}
