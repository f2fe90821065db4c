// Stand-in for Unity's LLAPI configuration types (UnityEngine.Networking; no Unity here). The transport reads
// ConnectionConfig.PacketSize, DisconnectTimeout and PingTimeout and HostTopology.MaxDefaultConnections;
// the other settings tune Unity's own reactor and are kept only as set.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public enum QosType { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, StateUpdate }

    public enum ReactorModel { SelectReactor }

    public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing, BroadcastEvent }

    public enum NetworkError : byte { Ok, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, DNSFailure = 11 }

    public class GlobalConfig
    {
        public uint ThreadAwakeTimeout;
        public ushort MaxPacketSize, MaxHosts, ReactorMaximumReceivedMessages, ReactorMaximumSentMessages;
        public ReactorModel ReactorModel;
        public byte ThreadPoolSize;
    }

    public class ConnectionConfig
    {
        public List<QosType> Channels = new();
        public ushort PacketSize = 1440, MaxCombinedReliableMessageCount, MaxCombinedReliableMessageSize, MaxSentMessageQueueSize;
        public uint ConnectTimeout = 2000, DisconnectTimeout = 2000, PingTimeout = 500;
        public byte MaxConnectionAttempt, NetworkDropThreshold, OverflowDropThreshold;
        public float BandwidthPeakFactor;

        public byte AddChannel(QosType value)
        {
            Channels.Add(value);
            return (byte)(Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        /// <summary>
        /// Unity throws when the config is null or the connection count is not positive; this stub
        /// stores whatever it is given.
        /// </summary>
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; }
        public int MaxDefaultConnections { get; }
        public ushort SentMessagePoolSize;
    }
}
