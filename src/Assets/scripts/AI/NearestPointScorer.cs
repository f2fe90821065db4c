using Apex.AI;
using Apex.Serialization;
using Common;
using UnityEngine;

namespace Server.AI
{
    /// <summary>
    ///     You can choose to use this scorer on a query to score any <see cref="IPoint" /> by how close it is
    ///     to <see cref="AIContext.player" />
    /// </summary>
    /// <seealso cref="Apex.AI.OptionScorerBase{T}" />
    public sealed class NearestPointScorer : OptionScorerBase<IPoint>
    {
        [ApexSerialization]
        private float _factor = 1f;

        [ApexSerialization]
        private float _maxScore = 100000;

        /// <summary>
        ///     Evaluates the query for a given choice and returns a utility score
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <param name="option">The option to score.</param>
        /// <returns></returns>
        public override float Score(IAIContext context, IPoint option)
        {
            var realContext = (AIContext) context;
            Vector2 playerPos = realContext.player.position;
            Vector2 pointPos = option.position;

            // Calculate score by how close this point is to AI itself
            var distance = (playerPos - pointPos).magnitude;
            distance *= _factor;

            return Mathf.Max(0, _maxScore - distance);
        }
    }
}
