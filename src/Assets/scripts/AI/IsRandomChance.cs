using Apex.AI;
using Apex.Serialization;
using UnityEngine;

namespace Server.AI
{
    /// <summary>
    ///     This scorer scores when a random roll falls below the given chance in percent
    /// </summary>
    /// <seealso cref="Apex.AI.ContextualScorerBase" />
    public sealed class IsRandomChance : ContextualScorerBase
    {
        /// <summary>
        /// Chance in percent, 0 to 100; the default of 1 passes about once per hundred evaluations.
        /// </summary>
        [ApexSerialization] private float _randomChance = 1f;

        /// <summary>
        ///     Evaluates the query and returns a utility score.
        /// </summary>
        /// <param name="context">The AI context.</param>
        /// <returns></returns>
        public override float Score(IAIContext context)
        {
            // Random.value lies in 0 to 1, so scaling by 100 compares it against a percentage; a
            // chance of 0 never passes.
            if (Random.value * 100 < _randomChance)
            {
                return score;
            }

            return 0;
        }
    }
}
