/*
 * Hands out one-byte player ids and maps them to network connections in both directions. Setup
 * gives a connection a fresh id and enters it in both lookups and the in-use set. BotSetup only
 * reserves an id, so bots never appear in players. Initialize must run before Setup, Remove or any
 * lookup, because it creates the two dictionaries.
 */
using System.Collections.Generic;
using Common;

namespace Server
{
    public static class ConnectionHandler
    {
        /// <summary>
        /// Every id currently in use, by humans and bots alike; GetNextPlayerId skips these.
        /// </summary>
        private static readonly HashSet<byte> _idSet = new HashSet<byte>();

        private static Dictionary<byte, ConnectionInfo> _connectionLookup;

        private static Dictionary<ConnectionInfo, byte> _playerIdLookup;

        private static byte _nextPlayerId;

        private const byte _maxPlayerId = 254;

        public static Dictionary<ConnectionInfo, byte> players { get { return _playerIdLookup; } }

        public static void Initialize(int maxConnections)
        {
            _connectionLookup = new Dictionary<byte, ConnectionInfo>(maxConnections);
            // Lookups by ConnectionInfo go through ConnectionInfoComparer, which relies on the
            // type's == and GetHashCode.
            _playerIdLookup = new Dictionary<ConnectionInfo, byte>(maxConnections, new ConnectionInfoComparer());
        }

        public static byte Setup(int socketId, int connectionId)
        {
            byte playerId = GetNextPlayerId();

            ConnectionInfo info = CreateInfo(socketId, connectionId);

            _idSet.Add(playerId);

            // Dictionary.Add throws if this connection is already registered.
            _playerIdLookup.Add(info, playerId);
            _connectionLookup.Add(playerId, info);

            return playerId;
        }

        public static bool Remove(ConnectionInfo info)
        {
            // Id 0 is never handed out, so an unknown connection yields 0 here. The method returns
            // true only when all three removals succeed.
            byte playerId = _playerIdLookup.GetValueOrDefault(info);

            var b1 = _playerIdLookup.Remove(info);
            var b2 = _connectionLookup.Remove(playerId);
            var b3 = _idSet.Remove(playerId);

            return b1 && b2 && b3;
        }

        public static ConnectionInfo GetConnectionInfo(byte playerId)
        {
            return _connectionLookup.GetValueOrDefault(playerId);
        }

        public static ConnectionInfo GetConnectionInfo(int socketId, int connectionId)
        {
            return CreateInfo(socketId, connectionId);
        }

        public static byte GetPlayerId(int socketId, int connectionId)
        {
            ConnectionInfo connectionInfo = CreateInfo(socketId, connectionId);
            
            return GetPlayerId(connectionInfo);
        }

        public static byte GetPlayerId(ConnectionInfo info)
        {
            return _playerIdLookup.GetValueOrDefault(info);
        }

        public static byte BotSetup()
        {
            byte playerId = GetNextPlayerId();

            _idSet.Add(playerId);
            
            return playerId;
        }

        public static bool RemoveBot(byte playerId)
        {
            return _idSet.Remove(playerId);
        }

        public static bool IsWebSocket(int socketId)
        {
            return socketId != 0;
        }

        private static ConnectionInfo CreateInfo(int socketId, int connectionId)
        {
            var info = new ConnectionInfo(socketId);

            // A nonzero socket id counts as a web socket, and its connection id is stored in
            // webGlId. Socket 0 stores it in otherId instead.
            if (IsWebSocket(socketId))
            {
                info.webGlId = connectionId;
            }
            else
            {
                info.otherId = connectionId;
            }

            return info;
        }

        /// <summary>
        /// Cycles through 1 to 254. After 254 the counter reaches 255, which resets it to 1, and
        /// ids still in _idSet are skipped. For example, with ids 1 and 2 in use and the counter at
        /// 254, the next id is 3.
        /// </summary>
        private static byte GetNextPlayerId()
        {
            do
            {
                ++_nextPlayerId;

                if (_nextPlayerId > _maxPlayerId)
                {
                    _nextPlayerId = 1;
                }
            } while (_idSet.Contains(_nextPlayerId));

            return _nextPlayerId;
        }
    }

    public sealed class ConnectionInfoComparer : IEqualityComparer<ConnectionInfo>
    {
        public bool Equals(ConnectionInfo x, ConnectionInfo y)
        {
            return x == y;
        }

        public int GetHashCode(ConnectionInfo obj)
        {
            return obj.GetHashCode();
        }
    }
}
