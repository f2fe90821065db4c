/*
 * Periodically finds a connected client that has gone too long without an update and disconnects
 * it. Initialize sets the check interval and the allowed silence. Each Tick after the interval
 * walks ConnectionHandler's connections and looks up each player. It then forcibly disconnects and
 * cleans up the first one past the limit.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using UnityEngine.Networking;

namespace Server
{
    public static class ServerConnectionChecker
    {
        #region Fields

        private static ServerController _server;

        private static float _maxLastUpdatedTimeBeforeKick;
        private static float _checkFrequency;
        private static float _nextCheck;

        #endregion

        public static void Initialize(ServerController server, float checkFrequency, float maxLastUpdatedTimeBeforeKick)
        {
            _server = server;
            _checkFrequency = checkFrequency;
            _maxLastUpdatedTimeBeforeKick = maxLastUpdatedTimeBeforeKick;

            _nextCheck = Time.timeSinceLevelLoad + _checkFrequency;
        }

        public static void Tick()
        {
            float now = Time.timeSinceLevelLoad;

            if (now < _nextCheck)
            {
                return;
            }

            // The next check is scheduled before the scan, so checks stay one interval apart
            // whether or not anyone is kicked.
            _nextCheck = now + _checkFrequency;

            var enumerator = ConnectionHandler.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ConnectionInfo connInfo = enumerator.Current.Key;
                var playerId = ConnectionHandler.GetPlayerId(connInfo.socketId, connInfo.connectionId);

                IPlayer player;
                // A connection with no matching player is logged and skipped, never kicked.
                if (!TryGetPlayer(playerId, connInfo, out player))
                {
                    continue;
                }

                if (!TimeSinceUpdateReached(now, player, false))
                {
                    continue;
                }

                //Playing on webGL you could be dropped / lose connection during gameplay.
                //If this happens you weill not see the player leave after 1m updatedTime.                 

                WorkaroundDisconnect(player, connInfo);

                // At most one player is disconnected per check. The loop stops right after the
                // cleanup, and any other stale players wait for later checks.
                break;
            }
        }

        private static bool TryGetPlayer(byte playerId, ConnectionInfo connInfo, out IPlayer player)
        {
            player = _server.GetPlayer(playerId);

            if (player == null)
            {
                var error = $"{nameof(ServerConnectionChecker)} Tick() could not check null-player by player id == {playerId}" +
                            $", connection == {connInfo}";
                Helpers.DebugError(error);
                return false;
            }

            return true;
        }

        private static bool TimeSinceUpdateReached(float now, IPlayer player, bool log)
        {
            // A lastUpdate of 0 or less counts as never updated and is never kicked. For example,
            // with a 60 second limit and lastUpdate 10, the player is kicked at now 71 (61 > 60)
            // but not at now 70.
            return player.lastUpdate > 0 && now - player.lastUpdate > _maxLastUpdatedTimeBeforeKick;
        }

        private static void WorkaroundDisconnect(IPlayer player, ConnectionInfo connectionInfo)
        {
            byte error;
            // A connection the transport has already dropped is cleaned up all the same.
            NetworkTransport.Disconnect(connectionInfo.socketId, connectionInfo.connectionId, out error);

            _server.CleanUpPlayer(connectionInfo.socketId, connectionInfo.connectionId);
        }
    }
}
