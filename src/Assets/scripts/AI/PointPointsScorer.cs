using Apex.AI;
using Apex.Serialization;
using Common;
using UnityEngine;

namespace Server.AI
{
    /// <summary>
    ///     You can choose to use this scorer on a query to score any <see cref="IPoint" /> by their <see cref="IPoint.points" />
    /// </summary>
    /// <seealso cref="Apex.AI.OptionScorerBase{T}" />
    public class PointPointsScorer : OptionScorerBase<IPoint>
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
            // The score is linear in points and capped at _maxScore; for example, 150 points with
            // factor 2 gives 300. There is no lower bound, so negative points or a negative factor
            // give negative scores.
            return Mathf.Min(_maxScore, option.points * _factor);
        }
    }
}
