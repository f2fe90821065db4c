/*
 * Gives Apex AI scorers and actions the AIManager as their context; IsPositivePower accepts six
 * power types and rejects every other.
 */
using Apex.AI;
using Common;

namespace Server.AI
{
	public sealed class AIManagerContext : IAIContext
	{
		public AIManagerContext(AIManager manager)
		{
			this.manager = manager;
		}

		public AIManager manager
		{
			get;
			private set;
		}

		public static bool IsPositivePower(PowerType type)
		{
			return type == PowerType.SpeedUp || type == PowerType.SizeUp || type == PowerType.PointBoost ||
			       type == PowerType.Invulnerability || type == PowerType.Invisibility || type == PowerType.Ghost;
		}
	}
}
