using Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Server
{
    /// <summary>
    /// The 'main' MonoBehaviour for the server component of the game, this class is in charge of the server initialization,
    /// main server loops, socket communication, and incoming messages.
    /// </summary>
    public sealed class ServerController : NetworkBase<ServerController>
    {
        /// <summary>
        /// The player prefab that will be spawned for each connecting player.
        /// </summary>
        [Header("Game")]
        [SerializeField]
        private GameObject _playerPrefab;

        /// <summary>
        /// The socket ids, one for websocket connections and one for raw udp connections.
        /// </summary>
        [Header("Socket")]
        [SerializeField]
        [ReadOnly]
        private int[] _socketIds;

        /// <summary>
        /// The port that the sockets will communicate over. This can be overriden by a command line argument of '-[port number]'.
        /// </summary>
        [Header("Server")]
        [SerializeField]
        private int _socketPort = 8080;

        /// <summary>
        /// The maximum amount of connections that the server will accept.
        /// </summary>
        [SerializeField]
        [Range(1, 254)]
        [Tooltip("The maximum amount of incoming connections. This is the maximum players allowed.")]
        private int _maxConnections = 253;

        /// <summary>
        /// How often the message rows are sent out per second.
        /// </summary>
        [SerializeField]
        [Range(1f, 40f)]
        private float _messageHandlerSendRate = 10f;

        /// <summary>
        /// The maximum time in seconds that a player is allowed to be eliminated without sending a socket message.
        /// </summary>
        [SerializeField]
        [Range(5f, 100f)]
        private float _maxLastUpdatedTimeBeforeKick = 30f;

        /// <summary>
        /// How often the server runs the connection checker that sees how long players have been inactive.
        /// </summary>
        [SerializeField]
        [Range(1f, 100f)]
        private float _connectionCheckerFrequency = 15f;

        /// <inheritdoc />
        protected override GameObject playerPrefab
        {
            get { return _playerPrefab; }
        }

        /// <inheritdoc />
        public override int maxConnections
        {
            get { return _maxConnections; }
        }

        /// <inheritdoc />
        protected override int[] socketIds
        {
            get { return _socketIds; }
        }

        /// <summary>
        /// Performs class initialization, initializes shared components.
        /// </summary>
        private void OnEnable()
        {
            // Runs on every enable, so re-enabling reshuffles the names and resets all three
            // shared handlers.
            PlayerNames.Shuffle();

            ConnectionHandler.Initialize(_maxConnections);
            MessageHandler.Initialize(this, _messageHandlerSendRate);
            // The checker's first check is scheduled from the time of this call.
            ServerConnectionChecker.Initialize(this, _connectionCheckerFrequency, _maxLastUpdatedTimeBeforeKick);
        }

        /// <inheritdoc />
        public override void Disconnect(bool shutdown)
        {
            // One pooled message serves every connection, because Send serializes it on each call.
            // It goes back to the pool only after the loop.
            var msg = MessagePool.Get<ServerShutdownMessage>();

            //respond to all current playing connections so that the shutdown message is handled by clients.
            var players = ConnectionHandler.players;
            foreach (var player in players)
            {
                var info = player.Key;
                Send(info.socketId, info.connectionId, msg, ChannelType.Unreliable);
            }

            MessagePool.Return(msg);

            // The base disconnect runs last, so the shutdown notice is sent while the connections
            // are still open.
            base.Disconnect(shutdown);
        }

        /// <summary>
        /// Performs the server loop ticks.
        /// </summary>
        private void LateUpdate()
        {
            // The checker runs before the message tick, so disconnect messages queued by a kick
            // are in the queues when MessageHandler ticks this frame.
            ServerConnectionChecker.Tick();
            MessageHandler.Tick();
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets up the socket ids for both UDP and websocket.
        /// </summary>
        protected override void InitSockets(HostTopology topology)
        {
            string[] args = Environment.GetCommandLineArgs();
            // Only the last command line argument is read. "-9000" and "9000" both give port 9000,
            // and a non-numeric value keeps the serialized port.
            if (args.Length > 1)
            {
                int port = -1;
                string arg = args[args.Length - 1];

                if (arg[0] == '-')
                    arg = arg.Substring(startIndex: 1);

                if (int.TryParse(arg, out port))
                    _socketPort = port;
            }

            // Both hosts share one port. Index 0 is the websocket host and index 1 the UDP host.
            _socketIds = new[]
            {
                NetworkTransport.AddWebsocketHost(topology, _socketPort),
                NetworkTransport.AddHost(topology, _socketPort)
            };
        }

        /// <inheritdoc />
        /// <summary>
        /// Connection errors are reported to the console, then any previous state for the connection is cleaned up.
        /// </summary>
        protected override void OnConnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
        {
            // A failed connect is only logged. Cleanup below runs whatever the error was.
            var socketError = (NetworkError)error;
            if (socketError != NetworkError.Ok)
            {
                Helpers.DebugError(ToString(), " ConnectEvent from socket id == ", socketId.ToString(),
                    " and connection id == ", connectionId.ToString(), ", network error == ", socketError.ToString(),
                    ", current players count == ", _players.Count.ToString());
            }

            //NOTE: we don't officially add the connecting player until the PlayerName message is handled in response to OnConnect()
            CleanUpPlayer(socketId, connectionId);
        }

        /// <inheritdoc />
        /// <summary>
        /// In this event method from the parent we just cleanup the socket disconnection and remove the player from the game state dictionaries and other data structure.
        /// </summary>
        protected override void OnDisconnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
        {
            var socketError = (NetworkError)error;
            // A timeout is an expected way for a client to leave, so only other errors are logged.
            // Cleanup always runs.
            if (socketError != NetworkError.Ok && socketError != NetworkError.Timeout)
            {
                Helpers.DebugError(ToString(), " DisconnectEvent (OnDisconnect()) from socket id == ",
                    socketId.ToString(), " and connection id == ", connectionId.ToString(),
                    ", network error == ", socketError.ToString(), ", current players count == ", _players.Count.ToString());
            }

            CleanUpPlayer(socketId, connectionId);
        }

        /// <inheritdoc />
        /// <summary>
        /// Handles the socket messages from the connected clients.
        /// </summary>
        protected override void OnData(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error)
        {
            var socketError = (NetworkError)error;
            // The length is checked before buffer[0] is read, so an empty packet never indexes the
            // buffer.
            if (bufferLength == 0)
            {
                Helpers.DebugError(ToString(), " DataEvent ERROR (Zero buffer length) from == ", connectionId.ToString(),
                    ", error == ", socketError.ToString());
                return;
            }

            // The type is read before the error check only so that the error log can name it.
            var messageType = (MessageType)buffer[0];

            if (socketError != NetworkError.Ok)
            {
                Helpers.DebugError(ToString(), " DataEvent ERROR from == ", connectionId.ToString(), ", message type == ",
                    messageType.ToString(), ", bufferLength == ", bufferLength.ToString(), ", error == ", socketError.ToString());
                return;
            }

            // Message types not listed here are ignored without a log.
            switch (messageType)
            {
                case MessageType.PlayerName:
                    //When a new player connects, they must send a PlayerNameMessage to the server which kick-starts the connection phase
                    //of the server socket communication process.
                    HandlePlayerNameMessage(socketId, connectionId, buffer);
                    break;
                case MessageType.PlayerDisconnect:
                    //When a connecting player has initiated a disconnect, perhaps because the server is at capacity
                    HandlePlayerDisconnect(socketId, connectionId);
                    break;
                case MessageType.PlayerRotation:
                    //Player rotation messages are received often when the player is rotating
                    HandlePlayerRotation(socketId, connectionId, buffer);
                    break;
                case MessageType.PlayerMouseDown:
                    //Player presses the jump button
                    HandleMouse(socketId, connectionId, true);
                    break;
                case MessageType.PlayerMouseUp:
                    //Player releases the jump button
                    HandleMouse(socketId, connectionId, false);
                    break;
                case MessageType.Timestamp:
                    //This is query from the client (usually only at the start of connection) that returns the timestamp of the server (time since level load)
                    HandleTimestamp(socketId, connectionId, buffer);
                    break;
            }
        }

        ///All of the 'Handle' methods below here deal with individual message types from incoming messages.

        /// <summary>
        /// This message is sent during the /connect/ phase of the client and we
        /// are adding the player to all of the servers information here
        /// </summary>
        private void HandlePlayerNameMessage(int socketId, int connectionId, byte[] buffer)
        {
            //NOTE: We should never have to handle a player name message where the connection is already established and
            // we already add the player to this servers shared memory i.e. class connection and socket dictionaries
            var playerId = ConnectionHandler.GetPlayerId(socketId, connectionId);
            // An id of 0 is treated as no player assigned to this connection.
            if (playerId > 0)
            {
                var player = GetPlayer(playerId);
                // A repeated PlayerName for a player already in the game changes nothing.
                if (player != null)
                {
                    Helpers.DebugError(ToString(), " HandlePlayerNameMessage connecting player (", player.ToString(),
                        ") already exists, connection Id == ", connectionId.ToString());

                    return;
                }

                //a connection already exists for this connecting client, remove it so we are left with adding the completely new player
                CleanUpPlayer(socketId, connectionId);
            }

            //reset the pack id for this new connection before adding messages
            MessageHandler.ResetPackID(socketId, connectionId);

            //Sets up the connection id returned from the OnConnect()
            playerId = ConnectionHandler.Setup(socketId, connectionId);

            //add the connecting players (to send from the server to the client) the other already spawned players
            foreach (var duple in _players)
            {
                // The new player is added only further down, so this loop sends it the other
                // players and never itself.
                var otherPlayer = duple.Value;

                var msg = MessagePool.Get<PlayerConnectMessage>();
                msg.playerId = otherPlayer.playerId;
                msg.playerName = otherPlayer.playerName;
                msg.playerColor = otherPlayer.playerColor;
                msg.playerPosition = otherPlayer.position;
                msg.skinType = otherPlayer.skinType;
                msg.dashMode = otherPlayer.dashMode;

                //send only to the newly connected player as a fake message so the client can spawn the 'other players'
                MessageHandler.AddMessage(socketId, connectionId, msg, false);
                //MessageHandler will return the message to the pool
            }

            //Send all of the currently active powers on the server to the new player that is connecting, this will ensure that
            // the client is always up to date with what powers are active that are unconsumed.
            foreach (var duple in PowerManager.instance.powers)
            {
                var powerComponent = duple.Value;
                // Powers with no more than one frame's life left are not sent.
                if (powerComponent.power.lifeLeft <= Time.deltaTime)
                    continue;

                // Addressed by the player id that Setup assigned above.
                MessageHandler.AddPowerUpdate(playerId, powerComponent);
            }

            //Just a simple message reader here, but we are ready for the next step of getting the server to spawn the player.
            var playerMessage = MessagePool.Get<PlayerNameMessage>(buffer);
            //Removing new line and carriage return characters from the string
            string name = playerMessage.playerName.Trim().TrimEnd('\r', '\n').Truncate(24);
            var skin = playerMessage.skinType;
            var dashMode = playerMessage.dashMode;
            // Name, skin and dash mode were copied out, so the pooled message is not touched after
            // this.
            MessagePool.Return(playerMessage);

            var position = StartPositionHelper.instance.GetStartPosition();
            var color = SkinHelper.GetSkinColor(skin);

            var playerConnect = MessagePool.Get<PlayerConnectMessage>(playerId);
            playerConnect.playerName = name;
            playerConnect.playerColor = color;
            playerConnect.playerPosition = position;
            playerConnect.skinType = skin;
            playerConnect.dashMode = dashMode;
            //NOTE: This is the preferred way of sending messages since this also caches the messages allowing multiple pools to get the message without creating 
            // multiple messages of the same content.
            MessageHandler.AddToAllMessage(playerConnect, false, playerId);

            //add the high scorer information so the connecting client gets this
            var highestScorer = ScoreboardManager.instance.highestScorer;
            // The high score is sent only once someone has scored above zero.
            if (highestScorer.playerPoints > 0)
            {
                var playerHighScore = MessagePool.Get<HighestScoreUpdateMessage>();
                playerHighScore.playerName = highestScorer.playerName;
                playerHighScore.playerPoints = highestScorer.playerPoints;
                MessageHandler.AddMessage(socketId, connectionId, playerHighScore, false);
                //MessageHandler will return the message back to the pool
            }

            //lastly call our internal method for adding the player to the server
            var addedPlayer = AddPlayer(playerId, name, color, position, skin, dashMode);

            // Starting the inactivity timer here makes the new player subject to the kick check.
            // While lastUpdate is zero the checker skips the player.
            addedPlayer.lastUpdate = Time.timeSinceLevelLoad;

            // Sent to the owner after AddPlayer and after the connect broadcast was queued.
            var playerStart = MessagePool.Get<PlayerStartMessage>(playerId);
            playerStart.playerColor = color;
            playerStart.position = position;

            //send the player start message to the owning client so their player component can be modified
            MessageHandler.AddMessage(socketId, connectionId, playerStart, false);
            //MessageHandler will return the message back to the pool
        }

        /// <summary>
        /// The client wants to disconnect so just cleanup the socket and server state.
        /// </summary>
        private void HandlePlayerDisconnect(int socketId, int connectionId)
        {
            CleanUpPlayer(socketId, connectionId);
        }

        /// <summary>
        /// Received each time the player rotates, so updates the position representation per frame
        /// </summary>
        private void HandlePlayerRotation(int socketId, int connectionId, byte[] buffer)
        {
            var playerId = ConnectionHandler.GetPlayerId(socketId, connectionId);
            var player = GetPlayer(playerId);
            if (player == null)
            {
                Helpers.DebugError(ToString(), " HandlePlayerRotation could not find player by player id == ", playerId.ToString());
                return;
            }

            // Refreshed before the spinning check, so a spinning player still counts as active
            // even though the rotation is dropped.
            player.lastUpdate = Time.timeSinceLevelLoad;

            //NOTE: Don't apply rotation changes to the player if they are spinning, that will mess up them trying to spin in between other
            // players and obstacles in the arena
            if (player.powers.spinning)
                return;

            var msg = MessagePool.Get<PlayerRotationMessage>(buffer);
            player.rotation = msg.rotation;
            MessagePool.Return(msg);
        }

        /// <summary>
        /// The client is engaging his dash
        /// </summary>
        private void HandleMouse(int socketId, int connectionId, bool mouseDown)
        {
            var playerId = ConnectionHandler.GetPlayerId(socketId, connectionId);
            var player = GetPlayer(playerId);
            if (player == null)
            {
                Helpers.DebugError(ToString(), " HandleMouse could not find player by player id == " + playerId);
                return;
            }

            // Any mouse message counts as activity, even when the dash state does not change.
            player.lastUpdate = Time.timeSinceLevelLoad;

            //NOTE: no time stamp difference check is needed here because the server is not checking against the client,
            // the client is received the truth from the server and can't change it.
            if (mouseDown)
            {
                // A dash start is broadcast only when the sync state accepts the press.
                if (player.sync.MouseDown())
                {
                    //GOTCHA: remember this has two overloads, one for vector 2 or 3.
                    var msg = MessagePool.Get<PlayerStartDashMessage>(player.playerId);
                    MessageHandler.AddToAllMessage(msg, true, (Vector3)player.position);
                }
            }
            else
            {
                // A dash stop is broadcast only when the sync state accepts the release.
                if (player.sync.MouseUp())
                {
                    //GOTCHA: remember this has two overloads, one for vector 2 or 3.
                    var msg = MessagePool.Get<PlayerStopDashMessage>(player.playerId);
                    MessageHandler.AddToAllMessage(msg, true, (Vector3)player.position);
                }
            }
        }

        /// <summary>
        /// A request from a client to have the server return it's current world time since level load
        /// </summary>
        private void HandleTimestamp(int socketId, int connectionId, byte[] buffer)
        {
            //since we allow the handling ping messages at the start before the player id is set up, we need to do the check.
            var playerId = ConnectionHandler.GetPlayerId(socketId, connectionId);
            // Timestamps are answered before a player exists. Activity is recorded only for a
            // registered player.
            if (playerId > 0)
            {
                //make sure we have a backing player for the id
                var player = GetPlayer(playerId);
                if (player != null)
                {
                    player.lastUpdate = Time.timeSinceLevelLoad;
                }
            }

            // The reply reuses the message read from the request, with serverTime filled in.
            var msg = MessagePool.Get<TimestampMessage>(buffer);
            msg.serverTime = Time.timeSinceLevelLoad;
            //reply to the requesting client with the current server time (since level load)
            Send(socketId, connectionId, msg, ChannelType.Unreliable);
            // Returned right after Send, which has already serialized it.
            MessagePool.Return(msg);
        }

        /// <summary>
        /// Adds a bot player with a random skin that targets the given player.
        /// </summary>
        public void HandlePlayerBot(IPlayer player, string name, DashMode dashMode)
        {
            var randomViableSkin = SkinHelper.GetRandom();
            var randomColor = SkinHelper.GetSkinColor(randomViableSkin);

            HandlePlayerBot(player, name, dashMode, randomViableSkin, randomColor);
        }

        /// <summary>
        /// Adds a bot player with the given skin and color that targets the given player.
        /// </summary>
        public void HandlePlayerBot(IPlayer player, string name, DashMode dashMode, SkinType skin, Color color)
        {
            // If the bot id clashes with an existing player, the id is released and no bot is
            // added.
            var playerId = ConnectionHandler.BotSetup();

            if (_players.ContainsKey(playerId))
            {
                ConnectionHandler.RemoveBot(playerId);
                Helpers.DebugError(ToString(), " HandlePlayerBot() a player with the given (bot) id = ", playerId.ToString(), " already exists!");
                return;
            }

            // The bot spawns at the position of the player it targets.
            var position = player.position;

            var playerBot = AddPlayer(playerId, name, color, position, skin, dashMode, null, player);
            playerBot.isBot = true;

            //Now just send the connection message for the bot, the player will be connecting like any other online player.
            var msg = MessagePool.Get<PlayerConnectMessage>(playerId);
            msg.playerName = name;
            msg.playerColor = color;
            msg.playerPosition = position;
            msg.skinType = playerBot.skinType;
            msg.dashMode = playerBot.dashMode;
            // Broadcast to everyone, since a bot has no client of its own.
            MessageHandler.AddToAllMessage(msg, false);
        }

        /// <summary>
        /// Handles the disconnection of a player that is a bot.
        /// </summary>
        public void HandlePlayerBotDisconnect(IPlayer bot)
        {
            // A failed removal is only logged. The connection slot and the clients' disconnect
            // notice are still handled.
            var removed = _players.Remove(bot.playerId);
            if (!removed)
            {
                Helpers.DebugError(ToString(), " HandlePlayerBotDisconnect could not remove bot == ", bot.ToString());
            }

            ConnectionHandler.RemoveBot(bot.playerId);

            MessageHandler.AddBotDisconnect(bot);
        }

        /// <summary>
        /// Removes the connection from the shared server dictionaries and sockets. Sockets store a collection of their connected game clients.
        /// </summary>
        public void CleanUpPlayer(int socketId, int connectionId)
        {
            // Also called for connections that never got a player, such as from OnConnect. Every
            // step below must work when nothing is stored yet.
            var info = ConnectionHandler.GetConnectionInfo(socketId, connectionId);
            var playerId = ConnectionHandler.GetPlayerId(info);

            // Other clients are told of the disconnect only when an id was assigned.
            if (playerId > 0)
            {
                //add player disconnect for other clients to register
                MessageHandler.AddPlayerDisconnect(playerId);
            }

            //Remove the player data object from the server by the player id.
            var player = GetPlayer(playerId);
            // With no player object, the id is still removed from the dictionary directly.
            if (player != null)
            {
                RemovePlayer(player);
            }
            else
            {
                //fallback on just directly removing the player by player id
                _players.Remove(playerId);
            }

            // Both removals use the info looked up at the start, which is still available even
            // though the player has already been removed.
            MessageHandler.Remove(info);

            ConnectionHandler.Remove(info);
        }

        /// <summary>
        /// Sends a message over the network to the specified connection with the specified channel policy.
        /// </summary>
        public bool Send(int socketId, int connectionId, DataMessage message, ChannelType channel)
        {
            byte _;
            return Send(socketId, connectionId, message, channel, out _);
        }

        /// <summary>
        /// Sends a message over the network to the specified connection with the specified channel policy.
        /// </summary>
        public bool Send(int socketId, int connectionId, DataMessage message, ChannelType channel, out byte error)
        {
            return Send(socketId, connectionId, message.Serialize(), message.GetTotalByteSize(), channel, out error);
        }
    }
}
