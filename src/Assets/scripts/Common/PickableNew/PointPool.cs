/*
 * Typed pool for points, plus a PointType comparer used by PointManager's pool dictionary. It
 * hashes by the enum's byte value and compares with plain enum equality.
 */
using UnityEngine;
namespace Common
{
	public sealed class PointPool : PoolBase<IPoint>
	{
		public PointPool(GameObject prefab, GameObject host, int initialInstanceCount) : base(prefab, host, initialInstanceCount)
		{

		}
	}

	public sealed class PointTypeComparer : System.Collections.Generic.IEqualityComparer<PointType>
	{
		#region IEqualityComparer implementation
		public bool Equals(PointType x, PointType y)
		{
			return x == y;
		}

		public int GetHashCode(PointType obj)
		{
			return (byte)obj;
		}
		#endregion
	}
}
