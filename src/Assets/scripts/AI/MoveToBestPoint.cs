/*
 * Moves the bot, without dashing, toward the best-scoring point in the region that contains
 * bestPosition; if scoring yields no point, it does nothing.
 */
using Apex.AI;
using Common;

namespace Server.AI
{
	public sealed class MoveToBestPoint : ActionWithOptions<IPoint>
	{
		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;
			var region = SingletonMonoBehaviour<AIManager>.instance.GetRegion(ctx.bestPosition.position);
			var point = GetBest(ctx, region.points);

			if (point != null)
			{
				ctx.ai.MoveTowards(point.position, false);
			}
		}
	}
}
