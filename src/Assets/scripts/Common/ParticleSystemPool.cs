/*
 * Pool of IParticleSystem instances made from a prefab under a host object, with behavior from
 * PoolBase alone.
 */
using UnityEngine;

namespace Common
{
    public sealed class ParticleSystemPool : PoolBase<IParticleSystem>
    {
        public ParticleSystemPool(GameObject prefab, GameObject host, int initialInstanceCount) : base(prefab, host, initialInstanceCount)
        {
        }
    }
}
