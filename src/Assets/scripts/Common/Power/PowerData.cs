/*
 * Snapshot of a power's type, position and remaining life, printed with lifeLeft to two decimals.
 */
using UnityEngine;
namespace Common
{
	public struct PowerData
	{
		public PowerType type { get; set; }

		public Vector2 position { get; set; }

		public float lifeLeft { get; set; }

		public override string ToString()
		{
			return "PowerData, type == " + type + ", position == " + position + ", lifeLeft == " + lifeLeft.ToString("F2");
		}
	}
}
