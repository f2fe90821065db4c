/*
 * Scores a candidate position by how close it is to the map center: maxScore minus the scaled
 * distance, floored at 0. A distance of 30 with multiplier 1 gives 70.
 */
using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
	public sealed class CenterDistanceScorer : OptionScorerBase<ScoredPosition>
	{
		[ApexSerialization]
		public float maxScore = 100f;
		[ApexSerialization]
		public float distanceMultiplier = 1f;

		public override float Score(IAIContext context, ScoredPosition option)
		{
			var distance = (Common.Constants.mapCenter - option.position).magnitude * distanceMultiplier;

			return Mathf.Max(0f, maxScore - distance);
		}
	}
}
