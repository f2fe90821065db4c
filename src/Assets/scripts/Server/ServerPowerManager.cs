/*
 * Keeps the server's power count topped up each frame, up to _maxConcurrentPowers. Spawn
 * broadcasts each new power to all clients and registers it with AIManager. Return unregisters it
 * from AIManager before base.Return.
 */
using Common;
using UnityEngine;
using Server.AI;

namespace Server
{
    public sealed class ServerPowerManager : PowerManager
    {
        private float _nextSpawn = 0f;
        
        [Header("Spawning")]
        [SerializeField, Range(0.1f, 100f)] private float _minSpawnFrequency = 3f;

        [SerializeField, Range(1f, 1000f)] private float _maxSpawnFrequency = 60f;

        [SerializeField, Range(1, 10000)] private int _maxConcurrentPowers = 100;
        [SerializeField, Range(1, 1000)] private int _minPowers = 5;

        protected override void Update()
        {
            base.Update();

            int powersCount = _powers.Count;
            if (powersCount >= _maxConcurrentPowers)
                return;

            float time = Time.timeSinceLevelLoad;
            // At or below _minPowers the timer is ignored and one power spawns per frame: with
            // _minPowers 5, counts of 3, 4 and 5 each spawn on successive frames. Only at 6 does
            // the random 3 to 60 second delay apply.
            if (powersCount > _minPowers && time < _nextSpawn)
                return;

            _nextSpawn = time + Random.Range(_minSpawnFrequency, _maxSpawnFrequency);
            Spawn();
        }

        public override PowerComponent Spawn(PowerType type, Vector2 position)
        {
            PowerComponent power = base.Spawn(type, position);

            MessageHandler.AddToAllPowerUpdate(power);

            //Send to AI Manager
            AIManager aiManager = AIManager.instance;
            if (aiManager != null)
                aiManager.Add(power);

            return power;
        }

        public override void Return(PowerComponent power)
        {
            //Remove from AI
            AIManager aiManager = AIManager.instance;
            if (aiManager != null)
                aiManager.Remove(power);

            base.Return(power);
        }
    }
}
