using Apex.AI;
using Apex.Serialization;
using Common;

namespace Server.AI
{
    /// <summary>
    ///     You can choose to use this scorer on a query to score any <see cref="ScoredPosition" /> by their
    ///     <see cref="ScoredPosition.score" />
    /// </summary>
    /// <seealso cref="Apex.AI.OptionScorerBase{T}" />
    public sealed class ScoredPositionScorer : OptionScorerBase<ScoredPosition>
    {
        [ApexSerialization]
        private float _pointMultiplier = 1f;

        /// <summary>
        ///     Evaluates the query for a given choice and returns a utility score
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <param name="option">The option to score.</param>
        /// <returns></returns>
        public override float Score(IAIContext context, ScoredPosition option)
        {
            // The position's own score is passed through scaled and unclamped; for example, 5
            // times 2 gives 10. A negative score or multiplier yields negative utility.
            return option.score * _pointMultiplier;
        }
    }
}
