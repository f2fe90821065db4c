/*
 * Picks the highest-scoring precomputed position among the regions within _scanRadius of the bot.
 * It stores that position as bestPosition for the move actions and the range scorer to read. Each
 * region's positions are scored by this action's scorers, and the best of each region is then
 * compared.
 */
using Apex.AI;
using Apex.Serialization;
using Apex.Utilities;
using Common;
using UnityEngine;

namespace Server.AI
{
	public sealed class IdentifyBestPosition : ActionWithOptions<ScoredPosition>
	{
		[ApexSerialization]
		private float _scanRadius = 10f;

		public override void Execute(IAIContext context)
		{
			var ctx = (AIContext) context;
			var position = ctx.player.position;
			var regions = ListBufferPool.GetBuffer<AIRegion>(4);

			SingletonMonoBehaviour<AIManager>.instance.GetRegions(position, _scanRadius, regions);

			// Starting at int.MinValue lets any real score win; with no regions, this default is
			// what gets stored.
			var maxScored = new ScoredPosition {score = int.MinValue};
			var len = regions.Count;

			for (var i = 0; i < len; i++)
			{
				var scored = GetBest(ctx, regions[i].positions);

				if (scored.score > maxScored.score)
				{
					maxScored = scored;
				}
			}

			ctx.bestPosition = maxScored;
		}
	}
}
