/*
 * Gives 0 to any candidate position within _edgeThreshold of any map boundary, and the fixed
 * _score to every other position. With threshold 5 and a map min x of 0, x = 4 scores 0, while x =
 * 6 scores 1000 if the other sides are clear.
 */
using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
	public sealed class EdgePositionScorer : OptionScorerBase<ScoredPosition>
	{
		[ApexSerialization]
		private float _edgeThreshold = 5f;
		[ApexSerialization]
		private float _score = 1000f;

		public override float Score(IAIContext context, ScoredPosition option)
		{
			var mapBounds = Common.Constants.mapBounds;
			var position = option.position;

			if (position.x - _edgeThreshold < mapBounds.xMin || position.y - _edgeThreshold < mapBounds.yMin ||
			    position.x + _edgeThreshold > mapBounds.xMax || position.y + _edgeThreshold > mapBounds.yMax)
			{
				return 0f;
			}

			return _score;
		}
	}
}
