/*
 * Keeps the server topped up with bots. While the server's player count is below _minBotPlayers,
 * it spawns at most one pooled bot per _spawnFrequency seconds at a start position, and it takes
 * finished bots back into the pool. OnEnable must find a prefab, or it throws.
 */
using Common;
using UnityEngine;

namespace Server
{
    public sealed class BotPlayerManager : SingletonMonoBehaviour<BotPlayerManager>
    {
        [SerializeField, Range(0, 254)]
        private int _minBotPlayers = 100;
        
        [SerializeField]
        private GameObject _prefab;

        private PlayerPool _botPool;

        private ServerController _server;

        [SerializeField, Range(0.1f, 10f)]
        private float _spawnFrequency = 1f;

        private float _nextSpawn;
        
        private void OnEnable()
        {
            if (_prefab == null)
            {
                throw new System.ArgumentNullException(nameof(_prefab));
            }

            _server = ServerController.instance;

            _botPool = new PlayerPool(_prefab, gameObject, _minBotPlayers);
        }

        private void Update()
        {
            var now = Time.timeSinceLevelLoad;
            if (now < _nextSpawn)
            {
                return;
            }
            
            // The server's player table holds both humans and bots, so both count toward the
            // minimum.
            if (_server.players.Count >= _minBotPlayers)
            {
                return;
            }
            
            // _nextSpawn only moves forward when a bot is actually spawned. After the count drops
            // below the minimum, the next spawn can therefore happen on the very next frame.
            _nextSpawn = now + _spawnFrequency;
            
            Vector2 pos = StartPositionHelper.instance.GetStartPosition();

            var botName = string.Empty;

            // Each bot joins with an empty name and the default DashMode.
            _server.HandlePlayerBot(_botPool.Get(pos), botName, default(DashMode));
        }

        public void ReturnBot(IPlayer botPlayer)
        {
            _botPool.Return(botPlayer);
        }
    }
}
