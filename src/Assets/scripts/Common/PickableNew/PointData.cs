/*
 * Holds a point's type and position, and compares points by their type and id.
 */
using UnityEngine;
namespace Common
{
	public struct PointData
	{
		public PointType type { get; set; }

		public Vector2 position { get; set; }
	}

	public class PointEqualityComparer : System.Collections.Generic.IEqualityComparer<IPoint>
	{
		#region IEqualityComparer implementation

		public bool Equals(IPoint x, IPoint y)
		{
			// Null never equals anything, not even another null, and null hashes to 0.
			if (x == null || y == null)
			{
				return false;
			}
			return x.type == y.type && x.id == y.id;
		}

		public int GetHashCode(IPoint obj)
		{
			if (obj == null)
			{
				return 0;
			}
			return obj.id.GetHashCode() ^ obj.type.GetHashCode();
		}
		#endregion

	}
}
