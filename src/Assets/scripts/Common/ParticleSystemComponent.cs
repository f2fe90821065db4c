/*
 * Pooled wrapper that exposes a ParticleSystem's main duration and Play, caching the component
 * each time it is enabled; resetting it for reuse does nothing.
 */
using UnityEngine;

namespace Common
{
    [RequireComponent(typeof(ParticleSystem))]
    public sealed class ParticleSystemComponent : PooledBase, IParticleSystem
    {
        public float duration { get { return _system.main.duration;} }
        
        private ParticleSystem _system;

        private void OnEnable()
        {
            _system = GetComponent<ParticleSystem>();
        }

        public void Play()
        {
            _system.Play();
        }

        public override void PoolReset()
        {
        }
    }
}
