/*
 * Runs Unity's low-level NetworkTransport behind a per-type singleton. Awake builds the global and
 * per-connection configs from the inspector fields, registers five channels and lets the subclass
 * open its sockets through InitSockets. Each Update drains every socket's queued events into the
 * abstract OnConnect, OnDisconnect and OnData handlers, which all share one receive buffer, and
 * then ticks the active players. Players are kept in a dictionary keyed by byte id and come from a
 * pool unless an instance or prefab is given. Send maps a ChannelType to a channel id captured at
 * initialization, so InitializeNetwork must run before any Send; disabling the component removes
 * the hosts and shuts the transport down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Common
{
    /// <summary>
    /// T is the concrete subclass itself, so the inherited static instance is typed as that
    /// subclass and Helpers.Register&lt;T&gt; files it under that type.
    /// </summary>
    public abstract class NetworkBase<T> : Common.SingletonMonoBehaviour<T> where T : NetworkBase<T>
    {
        /// <summary>
        /// Goes straight into GlobalConfig.ThreadAwakeTimeout; because InitializeNetwork always
        /// picks ReactorModel.SelectReactor, case (1) of the tooltip is the one that applies.
        /// </summary>
        [Header("Topology")]
        [SerializeField, Range(1, 1000), Tooltip(
            "Defines (1) for select reactor, minimum time period, when system will check if there are any messages for send " +
            "(2) for fixrate reactor, minimum interval of time, when system will check for sending and receiving messages."
        )]
        protected uint _threadAwakeTimeout = 1;
        /// <summary>
        /// Size of the byte buffer to store received messages in.
        /// </summary>
        [SerializeField, Range(128, 4096), Tooltip("Size of the byte buffer to store received messages in.")]
        protected ushort _receiveBufferSize = 2048; // lets (128 - 4096) bytes receiving buffer
        
        /// <summary>
        /// Copied into GlobalConfig.MaxHosts, together with the thread pool size below.
        /// </summary>
        [Header("Advanced Network")]
        [SerializeField, Range(1, 16)]
        private ushort _maxHosts = 2;
        [SerializeField, Range(1, 4)]
        private byte _threadPoolSize = 2;
        [SerializeField, Range(500, 15000), Tooltip("Timeout (in ms) which library will wait before it will send another connection request.")]
        private uint _connectionTimeout = 8000;
        [SerializeField, Range(500, 15000), Tooltip("How long (in ms) library will wait before it will consider connection as disconnected.")]
        private uint _disconnectTimeout = 8000;
        [SerializeField, Range(1, 255), Tooltip("How many (in %) packet need to be dropped due network condition before library will throttle send rate.")]
        private byte _networkDropThreshold = 25; // % Packet drop
        [SerializeField, Range(1, 255), Tooltip("How many (in %) packet need to be dropped due lack of internal bufferes before library will throttle send rate.")]
        private byte _overflowDropThreshold = 25; // % Packet drop
        [SerializeField, Range(1, 255), Tooltip("How many attempt library will get before it will consider the connection as disconnected.")]
        private byte _maxConnectionAttempts = 15;
        [SerializeField, Range(56, 512), Tooltip(
            "Maximum size of reliable message which library will consider as small and will try to combine "+
            "into one \"array of messages\" message."
        )]
        private ushort _maxCombinedReliableMessageSize = 100; // Max reliable message size to combine
        [SerializeField, Range(2, 40), Tooltip(
            "Maximum amount of small reliable messages which will combine into one \"array of messages\". " + 
            "Useful if you are going to send a lot of small reliable messages."
        )]
        private ushort _maxCombinedReliableMessageCount = 12; // Max reliable message count to combine
        [SerializeField, Range(10, 299), Tooltip(
            "Defines maximum number of messages that can be held in the queue for sending. Default value = 128. " +
            "This buffer serves to smooth spikes in traffic and decreases network jitter. " +
            "If the queue is full, a NoResources error will result from any calls to Send(). " +
            "Setting this value greater than around 300 is likely to cause significant delaying of message delivering and can make game unplayable."
        )]
        private ushort _maxSentMessageQueueSize = 128;
        [SerializeField, Range(10, 1500), Tooltip(
            "Defines maximum packet size (in bytes) (including payload and all header). Packet can contain multiple messages inside. " +
            "Default value = 1500. Note that this default value is suitable for local testing only. " +
            "Usually you should change this value; a recommended setting for PC or mobile is 1470. For games consoles this value should probably be less than ~1100. " +
            "Wrong size definition can cause packet dropping."
        )]
        private ushort _packetSize = 1400;
        /// <summary>
        /// Passed unchanged to ConnectionConfig.BandwidthPeakFactor.
        /// </summary>
        [SerializeField, Range(1.0f, 5.0f)]
        private float _bandwidthPeakFactor = 3f;
        /// <summary>
        /// Used only to derive GlobalConfig.MaxPacketSize from the receive buffer size, for example
        /// 2048 * 2 = 4096.
        /// </summary>
        [SerializeField, Range(1, 5)]
        private float _maxPacketSizeFactor = 2f;
        // Asynchronous events reactor settings.
        [SerializeField, Range(512, 4096)]
        private ushort _reactorMaximumReceivedMessages = 2048;
        /// <summary>
        /// Both reactor limits are copied into GlobalConfig.
        /// </summary>
        [SerializeField, Range(512, 4096)]
        private ushort _reactorMaximumSentMessages = 2048;
        /// <summary>
        /// Copied into HostTopology.SentMessagePoolSize, so it is shared by every connection of the
        /// topology built in InitializeNetwork.
        /// </summary>
        [SerializeField, Range(128, 65535), Tooltip("Buffer size of the allowed sent messages. System will use this single buffer for every message you will attempt to send.")]
        private ushort _sentMessagePoolSize = 20000; // dinamically allocated buffer to store sended messages
        [SerializeField, Range(100, 2000), Tooltip("Timeout in ms between control protocol messages.")]
        private uint _pingTimeout = 1000;

        /// <summary>
        /// The channel ids start at int.MinValue as "not assigned" markers and are shown read-only
        /// in the inspector; InitializeNetwork overwrites them with the ids returned by AddChannel.
        /// </summary>
        [Header("Channels")]
        [SerializeField, ReadOnly]
        private int _reliableId = int.MinValue;
        [SerializeField, ReadOnly]
        private int _reliableSequencedId = int.MinValue;
        [SerializeField, ReadOnly]
        private int _unreliableId = int.MinValue;
        [SerializeField, ReadOnly]
        private int _unreliableSequencedId = int.MinValue;
        [SerializeField, ReadOnly]
        private int _stateUpdateId = int.MinValue;

        /// <summary>
        /// Handed to PlayerPool in Awake as the number of players to create up front.
        /// </summary>
        [Header("Player Pool")]
        [SerializeField, Range(2, 1000)]
        private int _playerPoolInitialSize = 100;
        
        protected abstract GameObject playerPrefab { get; }
        public abstract int maxConnections { get; }
        /// <summary>
        /// Disconnect writes int.MinValue into the array returned here, so the array the subclass
        /// hands out is changed in place.
        /// </summary>
        protected abstract int[] socketIds { get; }

        /// <summary>
        /// Created in Awake with capacity maxConnections; the key is the player's byte id, so at
        /// most 256 distinct ids fit.
        /// </summary>
        protected Dictionary<byte, IPlayer> _players;

        private PlayerPool _playerPool;
        private byte[] _receiveBuffer;

        /// <summary>
        /// Gates Update: set only after InitSockets succeeds without throwing, cleared by
        /// Disconnect(true).
        /// </summary>
        private bool _networkActive;

        // We are interested in the Dictionary for faster search
        public Dictionary<byte, IPlayer> players
        {
            get { return _players; }
        }

        /// <summary>
        /// Order matters: the configs are built, the default channels are replaced, the topology is
        /// created, and only then is the transport initialized and the sockets opened.
        /// </summary>
        public void InitializeNetwork()
        {
            // MaxPacketSize is floor(_receiveBufferSize * _maxPacketSizeFactor); the largest
            // inspector values give 4096 * 5 = 20480, which still fits the ushort cast.
            GlobalConfig globalConfig = new GlobalConfig
            {
                ThreadAwakeTimeout = _threadAwakeTimeout,
                MaxPacketSize = (ushort)Mathf.FloorToInt(_receiveBufferSize * _maxPacketSizeFactor),
                ReactorModel = ReactorModel.SelectReactor,
                MaxHosts = _maxHosts,
                ThreadPoolSize = _threadPoolSize,
                ReactorMaximumReceivedMessages = _reactorMaximumReceivedMessages,
                ReactorMaximumSentMessages = _reactorMaximumSentMessages
            };

            ConnectionConfig connectionConfig = new ConnectionConfig
            {
                ConnectTimeout = _connectionTimeout,
                DisconnectTimeout = _disconnectTimeout,
                MaxCombinedReliableMessageCount = _maxCombinedReliableMessageCount,
                MaxCombinedReliableMessageSize = _maxCombinedReliableMessageSize,
                MaxConnectionAttempt = _maxConnectionAttempts,
                NetworkDropThreshold = _networkDropThreshold,
                OverflowDropThreshold = _overflowDropThreshold,
                PingTimeout = _pingTimeout,
                MaxSentMessageQueueSize = _maxSentMessageQueueSize,
                PacketSize = _packetSize,
                BandwidthPeakFactor = _bandwidthPeakFactor
            };

            // Without this, the channels ConnectionConfig adds on its own would come first and the
            // ids stored below would not match the channels in use.
            connectionConfig.Channels.Clear(); // Remove automatically added channels
            _unreliableId = connectionConfig.AddChannel(QosType.Unreliable);
            _unreliableSequencedId = connectionConfig.AddChannel(QosType.UnreliableSequenced);
            _reliableId = connectionConfig.AddChannel(QosType.Reliable);
            _reliableSequencedId = connectionConfig.AddChannel(QosType.ReliableSequenced);
            _stateUpdateId = connectionConfig.AddChannel(QosType.StateUpdate);

            // The topology accepts maxConnections connections per host opened from it.
            HostTopology topology = new HostTopology(connectionConfig, maxConnections)
            {
                SentMessagePoolSize = _sentMessagePoolSize
            };
                  
            // Init must come before InitSockets, because the subclass adds its hosts to the
            // transport initialized here.
            NetworkTransport.Init(globalConfig);
            InitSockets(topology);

            _networkActive = true;
        }

        protected abstract void InitSockets(HostTopology topology);

        /// <summary>
        /// The network is set up before the receive buffer and player dictionary exist, and the
        /// singleton check in base.Awake runs only after all of this.
        /// </summary>
        protected override void Awake()
        {
            InitializeNetwork();

            _receiveBuffer = new byte[_receiveBufferSize];
            _players = new Dictionary<byte, IPlayer>(maxConnections);

            _playerPool = new PlayerPool(playerPrefab, gameObject, _playerPoolInitialSize);
            
            Helpers.Register<T>(this);
            
            base.Awake();
        }

        /// <summary>
        /// Receive data from network in Update method, this is more smooth.
        /// FixedUpdate receives data less frequently.
        /// </summary>
        protected virtual void Update()
        {
            // Skips all work before initialization and after Disconnect(true).
            if (!_networkActive)
            {
                return;
            }

            // Every socket is drained before players tick, so Tick sees the state produced by this
            // frame's messages.
            foreach (var socket in socketIds)
            {
                ReceiveNetworkEvents(socket);
            }
            
            TickPlayers();
        }

        /// <summary>
        /// Unlike Update, this does not check _networkActive, so fixed ticks keep running after a
        /// shutdown.
        /// </summary>
        private void FixedUpdate()
        {
            FixedTickPlayers();
        }

        /// <summary>
        /// Inactive players are skipped but stay in the dictionary.
        /// </summary>
        private void TickPlayers()
        {
            foreach (var kvp in _players)
            {
                var player = kvp.Value;

                if (player.active)
                {
                    player.Tick();
                }
            }
        }
        
        private void FixedTickPlayers()
        {
            foreach (var kvp in _players)
            {
                var player = kvp.Value;

                if (player.active)
                {
                    player.FixedTick();
                }
            }
        }

        /// <summary>
        /// ReceiveFromHost returns one event per call, so the loop keeps pulling until Nothing and
        /// empties the socket's queue each frame. The shared _receiveBuffer is overwritten by the
        /// next call, so each handler must use its data before returning.
        /// </summary>
        protected virtual void ReceiveNetworkEvents(int socketId)
        {
            int connectionId;
            int channelId;
            int receivedSize;
            byte error;

            NetworkEventType result;

            do
            {
                result = NetworkTransport.ReceiveFromHost(socketId, out connectionId, out channelId, _receiveBuffer,
                    _receiveBufferSize, out receivedSize, out error);

                switch (result)
                {
                    case NetworkEventType.ConnectEvent:
                    {
                        OnConnect(socketId, connectionId, _receiveBuffer, receivedSize, error);
                        break;
                    }
                    case NetworkEventType.DisconnectEvent:
                    {
                        OnDisconnect(socketId, connectionId, _receiveBuffer, receivedSize, error);
                        break;
                    }
                    case NetworkEventType.DataEvent:
                    {
                        OnData(socketId, connectionId, _receiveBuffer, receivedSize, error);
                        break;
                    }
                    case NetworkEventType.Nothing:
                    {
                        break;
                    }
                    // Any other event type, such as a broadcast event, is ignored and the loop
                    // continues.
                    default:
                    {
                        break;
                    }
                }
            } while (result != NetworkEventType.Nothing);
        }

        /// <summary>
        /// bufferLength is the received byte count for this event, not the capacity of the shared
        /// buffer.
        /// </summary>
        protected abstract void OnConnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error);
        protected abstract void OnDisconnect(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error);
        protected abstract void OnData(int socketId, int connectionId, byte[] buffer, int bufferLength, byte error);

        /// <summary>
        /// Disabling the component always performs a full shutdown.
        /// </summary>
        protected virtual void OnDisable()
        {
            Disconnect(true);
        }

        /// <summary>
        /// With shutdown false this base version does nothing. With true it removes every host,
        /// marks each socket id as int.MinValue, stops Update from polling and shuts the transport
        /// down.
        /// </summary>
        public virtual void Disconnect(bool shutdown)
        {
            if (!shutdown)
            {
                return;
            }
            
            int[] sockets = socketIds;
            for (int i = 0; i < sockets.Length; i++)
            {
                NetworkTransport.RemoveHost(sockets[i]);
                sockets[i] = int.MinValue;
            }

            _networkActive = false;
            NetworkTransport.Shutdown();
        }

        /// <summary>
        /// Before InitializeNetwork this returns int.MinValue; a ChannelType outside the five
        /// handled cases throws NotImplementedException.
        /// </summary>
        private int GetChannelID(ChannelType type)
        {
            switch (type)
            {
                case ChannelType.Reliable:
                    return _reliableId;
                case ChannelType.ReliableSequenced:
                    return _reliableSequencedId;
                case ChannelType.Unreliable:
                    return _unreliableId;
                case ChannelType.UnreliableSequenced:
                    return _unreliableSequencedId;
                case ChannelType.StateUpdate:
                    return _stateUpdateId;
                default:
                    throw new System.NotImplementedException(this + " Channel type ("+type+") not implemented!");
            }
        }

        /// <summary>
        /// The player comes from the argument if given, otherwise from a new instance of prefab
        /// parented to this object, otherwise from the pool at the given position. Speed is always
        /// reset to 2. Dictionary.Add throws ArgumentException if playerId is already present, and
        /// that happens after the player's fields are set.
        /// </summary>
        protected virtual IPlayer AddPlayer(byte playerId, string playerName, Color playerColor, Vector2 position, SkinType skinType, DashMode dashMode, GameObject prefab = null,
            IPlayer player = null)
        {
            if (player == null)
            {
                player = prefab == null ? _playerPool.Get(position) : Instantiate(prefab, position, Quaternion.identity, transform).GetComponent<IPlayer>();
            }

            player.playerId = playerId;
            player.position = position;
            player.playerName = playerName;
            player.playerColor = playerColor;
            player.speed = 2;
            player.connected = true;
            player.SetSkin(skinType);
            player.dashMode = dashMode;
            
            _players.Add(playerId, player);
            return player;
        }

        /// <summary>
        /// The player is returned to the pool even when its id was not in the dictionary; the
        /// result reports only the dictionary removal.
        /// </summary>
        public bool RemovePlayer(IPlayer player)
        {
            var removed = _players.Remove(player.playerId);
            _playerPool.Return(player);
            return removed;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IPlayer GetPlayer(byte playerId)
        {
            return _players.GetValueOrDefault(playerId, null);
        }

        /// <summary>
        /// Convenience overload that drops the transport error code.
        /// </summary>
        public bool Send(int socketId, int connectionId, byte[] buffer, int dataSize, ChannelType type)
        {
            byte error;
            return Send(socketId, connectionId, buffer, dataSize, type, out error);
        }

        /// <summary>
        /// The result is NetworkTransport.Send's success flag, and error carries its error code;
        /// the channel comes from GetChannelID, so an unsupported type throws before anything is
        /// sent.
        /// </summary>
        public bool Send(int socketId, int connectionId, byte[] buffer, int dataSize, ChannelType type, out byte error)
        {
            // This is where you would send to either the server connection or to the client depending on what
            // side of the connection you are
            return NetworkTransport.Send(socketId, connectionId, GetChannelID(type), buffer, dataSize, out error);
        }

        /// <summary>
        /// Every player goes back to the pool before the dictionary is cleared, so none stay
        /// referenced here.
        /// </summary>
        protected virtual void ResetPlayers()
        {
            foreach (var kvp in _players)
            {
                _playerPool.Return(kvp.Value);
            }

            _players.Clear();
        }
    }
}
