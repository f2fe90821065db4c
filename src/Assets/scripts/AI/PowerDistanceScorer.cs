/*
 * Scores a candidate position by the powers within _maxRadiusDistance of it, searching only the
 * region that contains the position. Each positive power adds _powerScore, and any other power
 * subtracts it. The total is clamped to between -_maxScore and _maxScore.
 */
using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
	public sealed class PowerDistanceScorer : OptionScorerBase<ScoredPosition>
	{
		[ApexSerialization]
		private float _maxRadiusDistance = 4f;
		[ApexSerialization]
		private float _powerScore = 1000f;
		[ApexSerialization]
		private float _maxScore = 100000f;

		public override float Score(IAIContext context, ScoredPosition option)
		{
			var ctx = (AIManagerContext) context;
			var score = 0f;
			var radiusDistanceSqr = _maxRadiusDistance * _maxRadiusDistance;
			var position = option.position;
			var region = ctx.manager.GetRegion(position);
			var regionPowers = region.powers;
			var len = regionPowers.Count;

			for (var i = 0; i < len; i++)
			{
				var power = regionPowers[i];

				if ((power.position - position).sqrMagnitude > radiusDistanceSqr)
				{
					continue;
				}

				// IsPositivePower decides the sign; every power it does not accept counts against
				// the position.
				if (AIManagerContext.IsPositivePower(power.type))
				{
					score += _powerScore;
				}
				else
				{
					score -= _powerScore;
				}
			}

			// With the defaults, two positive powers and one other give 1000 + 1000 - 1000 = 1000.
			return Mathf.Clamp(score, -_maxScore, _maxScore);
		}
	}
}
