/*
 * Scores a candidate position by its clearance from the AIManager's obstacles, read through the
 * manager context. A position closer than _innerRadius to any obstacle scores 0. If the nearest
 * obstacle is beyond _outerRadius, the position gets the full _score. Otherwise the score is the
 * nearest distance times _distanceMultiplier, capped at _score.
 */
using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
	public sealed class ManagerObstacleDistanceScorer : OptionScorerBase<ScoredPosition>
	{
		[ApexSerialization]
		private float _innerRadius = 4f;
		[ApexSerialization]
		private float _outerRadius = 20f;
		[ApexSerialization]
		private float _distanceMultiplier = 1f;
		[ApexSerialization]
		private int _score = 1000;

		public override float Score(IAIContext context, ScoredPosition option)
		{
			var ctx = (AIManagerContext) context;
			var innerRadiusSqr = _innerRadius * _innerRadius;
			var position = option.position;
			var obstacles = ctx.manager.obstacles;
			Obstacle nearestObstacle = null;
			var nearestSqr = float.MaxValue;
			var len = obstacles.Length;

			for (var i = 0; i < len; i++)
			{
				var obstacle = obstacles[i];
				var dirSqr = (obstacle.position - position).sqrMagnitude;

				// BLOCKED!
				if (dirSqr < innerRadiusSqr)
				{
					// Returns as soon as any obstacle is inside the inner radius, skipping the
					// rest of the obstacles.
					return 0f;
				}

				if (dirSqr < nearestSqr)
				{
					nearestSqr = dirSqr;
					nearestObstacle = obstacle;
				}
			}

			// Only the nearest obstacle needs a real square root. For example, a nearest obstacle
			// 12 away with multiplier 1 scores 12, far below the 1000 cap.
			var nearestDist = (nearestObstacle.position - position).magnitude;

			if (nearestDist > _outerRadius)
			{
				return _score;
			}

			return Mathf.Min(_score, nearestDist * _distanceMultiplier);
		}
	}
}
