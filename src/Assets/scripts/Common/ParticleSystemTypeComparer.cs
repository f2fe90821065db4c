/*
 * Compares ParticleSystemType values directly and hashes each one as its integer value, for use in
 * place of the default enum comparer.
 */
using System.Collections.Generic;

namespace Common
{
    public class ParticleSystemTypeComparer : IEqualityComparer<ParticleSystemType>
    {
        public bool Equals(ParticleSystemType x, ParticleSystemType y)
        {
            return x == y;
        }

        public int GetHashCode(ParticleSystemType obj)
        {
            return (int) obj;
        }
    }
}
