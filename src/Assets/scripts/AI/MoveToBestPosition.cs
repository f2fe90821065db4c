/*
 * Steers the bot toward the stored bestPosition each time the action runs, with dashing disabled.
 */
using Apex.AI;
using Common;

namespace Server.AI
{
	public sealed class MoveToBestPosition : ActionBase
	{
		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;

			ctx.ai.MoveTowards(ctx.bestPosition.position, false);
		}
	}
}
