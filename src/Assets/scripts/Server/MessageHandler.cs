/*
 * Queues outgoing data per connection into pooled pack messages and sends them in bursts at a
 * fixed rate. Callers add data structs or whole messages. Each one joins the newest pending pack
 * on the matching channel (Reliable when not sequenced, Unreliable when sequenced), and a new pack
 * starts when that pack has no room. Tick flushes at most once per 1/sendRate seconds: it sends
 * every queued pack, stamps sequenced packs with a per-connection counter, and returns the packs
 * to the pool. Initialize must run first, and ConnectionHandler resolves the receivers.
 */
using System.Collections.Generic;
using Common;
using UnityEngine.Networking;

namespace Server
{
    /// <summary>
    ///     Added messages are combined and flushed with FIFO principle so you have to add it in the correct order.
    /// </summary>
    public static class MessageHandler
    {
        /// <summary>
        /// For each connection, the packs waiting for the next flush, oldest first. A list is kept,
        /// empty, after a flush and is dropped only by Remove.
        /// </summary>
        private static Dictionary<ConnectionInfo, List<ClientPackMessage>> _pendingPacks;

        /// <summary>
        /// The next sequence number for each connection, created on first use by GetSequencedId.
        /// </summary>
        private static Dictionary<ConnectionInfo, uint> _packIds;

        private static ServerController _server;

        /// <summary>
        /// Seconds between flushes, the inverse of the send rate.
        /// </summary>
        private static float _frequency;

        private static float _nextSend;

        public static void Initialize(ServerController server, float sendRate)
        {
            _server = server;

            var comparer = new ConnectionInfoComparer();
            _pendingPacks = new Dictionary<ConnectionInfo, List<ClientPackMessage>>(_server.maxConnections, comparer);
            _packIds = new Dictionary<ConnectionInfo, uint>(_server.maxConnections, comparer);

            // For example, a sendRate of 20 gives 0.05 seconds between flushes. The first flush is
            // one interval after Initialize.
            _frequency = 1f / sendRate;
            _nextSend = UnityEngine.Time.timeSinceLevelLoad + _frequency;
        }

        public static void Tick()
        {
            float now = UnityEngine.Time.timeSinceLevelLoad;
            if (now < _nextSend)
            {
                return;
            }

            // With no connection ever queued there is nothing to send. _nextSend stays in the
            // past, so the very next Tick checks again.
            if (_pendingPacks.Count == 0)
            {
                return;
            }

            Dictionary<ConnectionInfo, List<ClientPackMessage>>.Enumerator enumerator = _pendingPacks.GetEnumerator();
            while (enumerator.MoveNext())
            {
                List<ClientPackMessage> list = enumerator.Current.Value;

                // Packs go out in the order they were queued. Each one goes back to MessagePool
                // right after sending, so nothing may hold on to it.
                for (var i = 0; i < list.Count; i++)
                {
                    ClientPackMessage pack = list[i];

                    SendPack(enumerator.Current.Key, pack);

                    MessagePool.Return(pack);
                }

                // The list is emptied but kept in the dictionary, so later adds for this
                // connection reuse it.
                list.Clear();
            }

            // The next flush is timed from the current time, not from the old _nextSend, so a late
            // tick never causes extra catch-up flushes.
            _nextSend = now + _frequency;
        }

        private static void SendPack(ConnectionInfo receiver, ClientPackMessage pack)
        {
            // A sequenced pack gets its id only at send time, so the ids follow the actual send
            // order for that receiver.
            if (pack.type == MessageType.SequencedClientPack)
            {
                ((SequencedClientPackMessage) pack).id = GetSequencedId(receiver);
            }

            byte error;
            // A failed send is only logged. The pack is still returned to the pool by Tick, and
            // its contents are not retried.
            if (!_server.Send(receiver.socketId, receiver.connectionId, pack, pack.channel, out error))
            {
                var msg = $"MessageHandler SendPack() send error occured sending to == {receiver}, pack == {pack}, error == " +
                          $", {((NetworkError) error).ToString()}";

                Helpers.DebugError(msg);
            }
        }

        private static uint GetSequencedId(ConnectionInfo connection)
        {
            uint packId;
            
            // Returns the value before incrementing it. The first sequenced pack to a connection
            // gets 0, the next gets 1, and so on until ResetPackID or Remove clears the counter.
            if (!_packIds.TryGetValue(connection, out packId))
            {
                packId = 0;
                _packIds.Add(connection, packId);
            }

            ++_packIds[connection];

            return packId;
        }

        public static void AddPlayerDisconnect(byte disconnecterPlayerId)
        {
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(disconnecterPlayerId);

            // Queued as non-sequenced data for every connected client except the one leaving.
            AddToAllData<PlayerDisconnectPackMessage, byte>(disconnecterPlayerId, PlayerDisconnectPackMessage.bytesPerPlayer, MessageType.PlayerDisconnectPack, false,
                connection);
        }

        public static void AddBotDisconnect(IPlayer disconnecter)
        {
            // Bots have no connection to exclude, so every connected client is told.
            AddToAllData<PlayerDisconnectPackMessage, byte>(disconnecter.playerId, PlayerDisconnectPackMessage.bytesPerPlayer, MessageType.PlayerDisconnectPack, false);
        }

        public static void AddToAllPowerUpdate(PowerComponent power)
        {
            var data = new PowerData
            {
                type = power.type,
                position = power.position,
                lifeLeft = power.power.lifeLeft
            };

            // Goes to every connected client, whatever is in its view.
            AddToAllData<PowerUpdateMessage, PowerData>(data, PowerUpdateMessage.bytesPerPower, MessageType.PowerUpdate, false);
        }

        public static void AddPowerUpdate(byte receiverPlayerId, PowerComponent power)
        {
            var data = new PowerData
            {
                type = power.type,
                position = power.position,
                lifeLeft = power.power.lifeLeft
            };

            // Unlike AddToAllPowerUpdate, this queues the update for one receiver only.
            AddData<PowerUpdateMessage, PowerData>(receiverPlayerId, data, PowerUpdateMessage.bytesPerPower, MessageType.PowerUpdate, false);
        }

        public static void AddPointUpdate(byte receiverPlayerId, IPoint point)
        {
            var data = new PointData
            {
                type = point.type,
                position = point.position
            };

            AddData<PointUpdateMessage, PointData>(receiverPlayerId, data, PointUpdateMessage.bytesPerPoint, MessageType.PointUpdate, false);
        }

        public static void AddPlayerUpdate(IPlayer playerUpdated)
        {
            var data = new PlayerUpdateData
            {
                playerId = playerUpdated.playerId,
                position = playerUpdated.position,
                velocity = playerUpdated.sync.velocity,
                points = playerUpdated.points,
                rotation = playerUpdated.rotation,
                timestamp = UnityEngine.Time.timeSinceLevelLoad
            };

            // Only human players whose view rectangle contains the updated player's position
            // receive this. The update goes through the sequenced unreliable path, carrying the
            // server time as its timestamp.
            var position = playerUpdated.position;
            Dictionary<byte, IPlayer>.Enumerator enumerator = _server.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IPlayer player = enumerator.Current.Value;

                if (player.isBot)
                {
                    continue;
                }

                if (!player.viewRect.Contains(position))
                {
                    continue;
                }

                AddPlayerUpdate(player.playerId, data);
            }
        }

        private static void AddPlayerUpdate(byte receiverPlayerId, PlayerUpdateData data)
        {
            AddData<PlayerUpdateMessage, PlayerUpdateData>(
                receiverPlayerId, data, PlayerUpdateMessage.playerByteSize, MessageType.PlayerUpdate, true);
        }

        private static void AddToAllData<TMessage, TData>(TData data, int dataSize, MessageType messageType, bool unreliableSequenced,
            ConnectionInfo exceptConnection)
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            Dictionary<ConnectionInfo, byte>.Enumerator enumerator = ConnectionHandler.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ConnectionInfo info = enumerator.Current.Key;

                // The connection is compared with ==. AddPlayerDisconnect uses this to keep the
                // leaver from being told about itself.
                if (info == exceptConnection)
                {
                    continue;
                }

                AddData<TMessage, TData>(enumerator.Current.Key, data, dataSize, messageType, unreliableSequenced);
            }
        }

        private static void AddToAllData<TMessage, TData>(TData data, int dataSize, MessageType messageType, bool unreliableSequenced)
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            // Iterates real connections only, so bots, which never get a ConnectionInfo, are left
            // out automatically.
            Dictionary<ConnectionInfo, byte>.Enumerator enumerator = ConnectionHandler.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AddData<TMessage, TData>(enumerator.Current.Key, data, dataSize, messageType, unreliableSequenced);
            }
        }

        private static void AddData<TMessage, TData>(byte receiverPlayerId, TData data, int dataSize, MessageType messageType,
            bool unreliableSequenced)
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(receiverPlayerId);
            
            AddData<TMessage, TData>(connection, data, dataSize, messageType, unreliableSequenced);
        }

        private static void AddData<TMessage, TData>(ConnectionInfo connection, TData data, int dataSize, MessageType messageType,
            bool unreliableSequenced)
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            if (!_pendingPacks.ContainsKey(connection))
            {
                _pendingPacks.Add(connection, new List<ClientPackMessage>
                {
                    GetNewPack<TMessage, TData>(data, dataSize, messageType, unreliableSequenced)
                });
                return;
            }

            List<ClientPackMessage> list = _pendingPacks[connection];

            if (list.Count == 0)
            {
                list.Add(GetNewPack<TMessage, TData>(data, dataSize, messageType, unreliableSequenced));
                return;
            }

            // This point is reached only when the connection already has packs queued. The data
            // goes into the newest pack on the same channel. A new pack is started when no queued
            // pack uses that channel, or when AddData reports that the data did not fit.
            ClientPackMessage lastPack = GetLastPack(list, unreliableSequenced);
            if (lastPack == null)
            {
                list.Add(GetNewPack<TMessage, TData>(data, dataSize, messageType, unreliableSequenced));
                return;
            }

            if (!lastPack.AddData<TMessage, TData>(data, dataSize, messageType))
            {
                list.Add(GetNewPack<TMessage, TData>(data, dataSize, messageType, unreliableSequenced));
            }
        }

        private static ClientPackMessage GetNewPack<TMessage, TData>(TData data, int dataSize, MessageType messageType,
            bool unreliableSequenced)
            where TMessage : PackedDataMessage, IListMessage<TData>, new()
            where TData : struct
        {
            // The new pack starts with this data as its first entry.
            ClientPackMessage pack = CreatePack(unreliableSequenced);
            pack.AddData<TMessage, TData>(data, dataSize, messageType);

            return pack;
        }

        /// <summary>
        /// Each non-bot player gets its own clone of the message, and the original goes back to
        /// MessagePool at the end. Callers therefore hand over ownership and must not use the
        /// message afterwards.
        /// </summary>
        public static void AddToPlayersMessage(PackedDataMessage message, bool unreliableSequenced)
        {
            Dictionary<byte, IPlayer>.Enumerator enumerator = _server.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IPlayer player = enumerator.Current.Value;

                if (player.isBot)
                {
                    continue;
                }

                AddMessage(player.playerId, message.Clone(), unreliableSequenced);
            }

            MessagePool.Return(message);
        }

        /// <summary>
        /// Same cloning and return rule, limited to non-bot players whose view rectangle contains
        /// position.
        /// </summary>
        public static void AddToAllMessage(PackedDataMessage message, bool unreliableSequenced, UnityEngine.Vector3 position)
        {
            Dictionary<byte, IPlayer>.Enumerator enumerator = _server.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IPlayer player = enumerator.Current.Value;

                if (player.isBot)
                {
                    continue;
                }

                if (!player.viewRect.Contains(position))
                {
                    continue;
                }

                AddMessage(player.playerId, message.Clone(), unreliableSequenced);
            }

            MessagePool.Return(message);
        }

        public static void AddToAllMessage(PackedDataMessage message, bool unreliableSequenced, byte exceptPlayerId)
        {
            // The excluded player id is turned into its connection so the ConnectionInfo overload
            // can compare with ==.
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(exceptPlayerId);
            
            AddToAllMessage(message, unreliableSequenced, connection);
        }

        public static void AddToAllMessage(PackedDataMessage message, bool unreliableSequenced, ConnectionInfo exceptConnection)
        {
            // ConnectionHandler.players holds only real connections, so no bot check is needed
            // here.
            Dictionary<ConnectionInfo, byte>.Enumerator enumerator = ConnectionHandler.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                ConnectionInfo info = enumerator.Current.Key;

                if (info == exceptConnection)
                {
                    continue;
                }

                AddMessage(enumerator.Current.Key, message.Clone(), unreliableSequenced);
            }

            MessagePool.Return(message);
        }

        public static void AddToAllMessage(PackedDataMessage message, bool unreliableSequenced)
        {
            Dictionary<ConnectionInfo, byte>.Enumerator enumerator = ConnectionHandler.players.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AddMessage(enumerator.Current.Key, message.Clone(), unreliableSequenced);
            }

            MessagePool.Return(message);
        }

        public static void AddMessage(byte receiverPlayerId, PackedDataMessage message, bool unreliableSequenced)
        {
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(receiverPlayerId);

            AddMessage(connection, message, unreliableSequenced);
        }

        /// <summary>
        /// Builds the connection from raw socket and connection ids, so this works for a receiver
        /// without a player id lookup.
        /// </summary>
        public static void AddMessage(int socketId, int connectionId, PackedDataMessage message, bool unreliableSequenced)
        {
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(socketId, connectionId);
            
            AddMessage(connection, message, unreliableSequenced);
        }

        /// <summary>
        /// Same packing rules as the data path, but for whole messages through
        /// ClientPackMessage.AddMessage. The message is owned by the pack from here on.
        /// </summary>
        public static void AddMessage(ConnectionInfo connection, PackedDataMessage message, bool unreliableSequenced)
        {
            if (!_pendingPacks.ContainsKey(connection))
            {
                _pendingPacks.Add(connection, new List<ClientPackMessage>
                {
                    GetNewPack(message, unreliableSequenced)
                });
                return;
            }

            List<ClientPackMessage> list = _pendingPacks[connection];

            if (list.Count == 0)
            {
                list.Add(GetNewPack(message, unreliableSequenced));
                return;
            }

            ClientPackMessage lastPack = GetLastPack(list, unreliableSequenced);

            if (lastPack == null)
            {
                list.Add(GetNewPack(message, unreliableSequenced));
                return;
            }

            if (!lastPack.AddMessage(message))
            {
                list.Add(GetNewPack(message, unreliableSequenced));
            }
        }

        private static ClientPackMessage GetLastPack(List<ClientPackMessage> list, bool unreliableSequenced)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                ClientPackMessage pack = list[i];

                // With unreliableSequenced false, only Reliable packs match; with true, only
                // Unreliable packs match. Scanning from the end finds the newest match, so each
                // channel's content stays in order even when packs of the two kinds are
                // interleaved.
                if ((!unreliableSequenced && pack.channel == ChannelType.Reliable)
                    || (unreliableSequenced && pack.channel == ChannelType.Unreliable))
                {
                    return pack;
                }
            }

            return null;
        }

        private static ClientPackMessage GetNewPack(PackedDataMessage message, bool unreliableSequenced)
        {
            ClientPackMessage pack = CreatePack(unreliableSequenced);
            pack.AddMessage(message);

            return pack;
        }

        private static ClientPackMessage CreatePack(bool unreliableSequenced)
        {
            // Sequenced requests get a SequencedClientPackMessage, which SendPack stamps with an
            // id. All others get a plain ClientPackMessage.
            if (unreliableSequenced)
            {
                return MessagePool.Get<SequencedClientPackMessage>();
            }

            return MessagePool.Get<ClientPackMessage>();
        }

        public static bool ResetPackID(int socketId, int connectionId)
        {
            ConnectionInfo connection = ConnectionHandler.GetConnectionInfo(socketId, connectionId);

            // The next sequenced pack to this connection starts again at id 0.
            return _packIds.Remove(connection);
        }

        public static bool Remove(ConnectionInfo connection)
        {
            List<ClientPackMessage> messages = _pendingPacks.GetValueOrDefault(connection);
            // Packs still queued are handed back to the pool unsent before the entries are
            // dropped.
            if (messages != null && messages.Count > 0)
            {
                for (var i = messages.Count - 1; i >= 0; i--)
                {
                    MessagePool.Return(messages[i]);

                    messages.RemoveAt(i);
                }
            }

            var b1 = _pendingPacks.Remove(connection);
            var b2 = _packIds.Remove(connection);

            // True only when the connection had both a pending list and a sequence counter. A
            // connection that was never sent a sequenced pack has no counter, so the result is
            // false for it.
            return b1 && b2;
        }
    }
}
