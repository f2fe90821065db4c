using Apex.AI;
using Apex.Serialization;

namespace Server.AI
{
    /// <summary>
    ///     This scorer scores the AI context by checking its <see cref="AIPersonalityType" />
    /// </summary>
    /// <seealso cref="Apex.AI.ContextualScorerBase" />
    public sealed class HasAIPersonalityType : ContextualScorerBase
    {
        [ApexSerialization] private AIPersonalityType _personalityType;

        /// <summary>
        ///     Evaluates the query and returns a utility score.
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <returns></returns>
        public override float Score(IAIContext context)
        {
            // The cast assumes every context passed in is an AIContext; any other context type
            // throws InvalidCastException.
            var realContext = (AIContext) context;

            // Exact match only: the configured score when equal, otherwise zero.
            if (realContext.aiPersonalityType == _personalityType)
            {
                return score;
            }

            return 0;
        }
    }
}
