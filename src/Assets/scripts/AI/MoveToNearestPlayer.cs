using Apex.AI;
using Common;

namespace Server.AI
{
	public sealed class MoveToNearestPlayer : ActionBase
	{
		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;

			// Can happen if no players are nearby.
			if (ctx.nearestPlayer == null)
			{
				return;
			}

			// The only move that allows dashing, so HandleDash applies only when chasing players.
			ctx.ai.MoveTowards(ctx.nearestPlayer.position, true);
		}
	}
}
