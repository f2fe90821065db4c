using Apex.AI;
using Apex.Serialization;
using Common;
using UnityEngine;

namespace Server.AI
{
    /// <summary>
    ///     You can choose to use this scorer on a query to score any <see cref="ScoredPosition" /> by how close it is
    ///     to <see cref="AIContext.player" />
    /// </summary>
    /// <seealso cref="Apex.AI.OptionScorerBase{T}" />
    public sealed class NearestPositionScorer : OptionScorerBase<ScoredPosition>
    {
        [ApexSerialization]
        private float _pointMultiplier = 1f;
        [ApexSerialization]
        private float _minRadius = 4;
        [ApexSerialization]
        private int _maxScore = 1000;

        /// <summary>
        ///     Evaluates the query for a given choice and returns a utility score
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <param name="option">The option to score.</param>
        /// <returns></returns>
        public override float Score(IAIContext context, ScoredPosition option)
        {
            var realContext = (AIContext) context;

            var distToPlayer = (realContext.player.position - option.position).magnitude;
            // Positions within _minRadius of the player score zero instead of the highest score.
            if (distToPlayer < _minRadius)
            {
                return 0f;
            }

            // The score falls linearly with distance and is floored at zero. For example, distance
            // 10 with multiplier 1 gives 990, and beyond 1000 units the score is 0.
            return Mathf.Max(0, _maxScore - distToPlayer * _pointMultiplier);
        }
    }
}
