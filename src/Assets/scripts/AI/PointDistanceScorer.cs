/*
 * Scores a candidate position by summing the points of region points within _maxRadiusDistance of
 * it. Only the region containing the position is searched. The sum is scaled by _pointMultiplier
 * and capped at _maxScore.
 */
using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
	public sealed class PointDistanceScorer : OptionScorerBase<ScoredPosition>
	{
		[ApexSerialization]
		private float _maxRadiusDistance = 4f;
		[ApexSerialization]
		private float _pointMultiplier = 1f;
		[ApexSerialization]
		private float _maxScore = 100000f;

		public override float Score(IAIContext context, ScoredPosition option)
		{
			var ctx = (AIManagerContext) context;
			var radiusDistanceSqr = _maxRadiusDistance * _maxRadiusDistance;
			ushort points = 0;
			var position = option.position;
			var region = ctx.manager.GetRegion(position);
			var regionPoints = region.points;
			var len = regionPoints.Count;

			for (var i = 0; i < len; i++)
			{
				var regionPoint = regionPoints[i];

				if ((regionPoint.position - position).sqrMagnitude > radiusDistanceSqr)
				{
					continue;
				}

				points += regionPoint.points;
			}

			// Three nearby points worth 10, 20 and 5, with multiplier 1, score 35.
			return Mathf.Min(_maxScore, points * _pointMultiplier);
		}
	}
}
