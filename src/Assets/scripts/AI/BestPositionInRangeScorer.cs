/*
 * Returns the configured score when the context's best position lies within half a region size of
 * the bot, compared squared, and 0 otherwise.
 */
using Apex.AI;
using UnityEngine;

namespace Server.AI
{
	public sealed class BestPositionInRangeScorer : ContextualScorerBase
	{
		public override float Score(IAIContext context)
		{
			var ctx = (AIContext) context;
			var bestPosition = ctx.bestPosition;
			var distanceSqr = (bestPosition.position - ctx.player.position).sqrMagnitude;

			// In our region?
			if (distanceSqr < ctx.halfRegionSizeSqr)
			{
				return score;
			}

			return 0f;
		}
	}
}
