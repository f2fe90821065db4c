/*
 * Keeps one particle-system pool per ParticleSystemType, built on enable from the inspector
 * setups. Spawning takes a system from the matching pool, optionally parents it to a host so it
 * follows that host, plays it, and starts a coroutine that reparents it here and returns it to the
 * pool once its duration has passed. Indexing _pools throws KeyNotFoundException for a type that
 * has no setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    public class ParticleManager : Common.SingletonMonoBehaviour<ParticleManager>
    {
        /// <summary>
        /// Sized to the number of enum names; the static length is set before any instance field
        /// initializer runs.
        /// </summary>
        public ParticlePoolSetup[] poolSetup = new ParticlePoolSetup[particleTypeLength];

        private static readonly int particleTypeLength = System.Enum.GetNames(typeof(ParticleSystemType)).Length;

        private Dictionary<ParticleSystemType, ParticleSystemPool> _pools = new Dictionary<ParticleSystemType, ParticleSystemPool>(particleTypeLength, new ParticleSystemTypeComparer());

        private void OnEnable()
        {
            foreach (var setup in poolSetup)
            {
                // A duplicate type keeps the first setup, and the check also prevents adding pools
                // again when the component is re-enabled.
                if (!_pools.ContainsKey(setup.type)) _pools.Add(setup.type, new ParticleSystemPool(setup.prefab, gameObject, setup.initialInstanceCount));
            }
        }

        public void SpawnParticleSystem(ParticleSystemType type, GameObject host)
        {
            var system = _pools[type].Get(host.transform.position, host.transform.rotation);
            system.transform.SetParent(host.transform);
            system.Play();
            
            StartCoroutine(ReturnSystem(type, system));
        }

        public void SpawnParticleSystem(ParticleSystemType type, Vector2 position, Quaternion rotation)
        {
            var system = _pools[type].Get(position, rotation);
            system.Play();

            StartCoroutine(ReturnSystem(type, system));
        }

        public void SpawnParticleSystem(ParticleSystemType type, Vector2 position)
        {
            SpawnParticleSystem(type, position, Quaternion.identity);
        }

        /// <summary>
        /// The wait uses the main duration only, so particles still alive after it are returned
        /// with the system.
        /// </summary>
        private IEnumerator ReturnSystem(ParticleSystemType type, IParticleSystem system)
        {
            yield return new WaitForSeconds(system.duration);
            
            system.transform.SetParent(transform);
            _pools[type].Return(system);
        }
    }

    [System.Serializable]
    public class ParticlePoolSetup
    {
        public ParticleSystemType type;
        public GameObject prefab;
        [Range(1, 100)]
        public int initialInstanceCount = 20;
    }
}
