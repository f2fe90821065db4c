/*
 * Point pickup whose type is a serialized field, DeathBasic by default.
 */
namespace Common
{
	public sealed class DeathPoint : PointBase
	{
		[UnityEngine.SerializeField]
		PointType _pointType = PointType.DeathBasic;

		public override PointType type
		{
			get { return _pointType; }
		}
	}
}
