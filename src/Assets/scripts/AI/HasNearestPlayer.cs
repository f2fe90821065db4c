using Apex.AI;

namespace Server.AI
{
    /// <summary>
    ///     This scorer scores <see cref="AIContext.nearestPlayer" /> to see if it's non-null and alive
    /// </summary>
    /// <seealso cref="Apex.AI.ContextualScorerBase" />
    public sealed class HasNearestPlayer : ContextualScorerBase
    {
        /// <summary>
        ///     Evaluates the query and returns a utility score.
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <returns></returns>
        public override float Score(IAIContext context)
        {
            var realContext = (AIContext) context;

            // A dead nearest player counts the same as none. The null check must come first so
            // isDead is never read on null.
            if (realContext.nearestPlayer != null && !realContext.nearestPlayer.isDead)
            {
                return score;
            }

            return 0;
        }
    }
}
