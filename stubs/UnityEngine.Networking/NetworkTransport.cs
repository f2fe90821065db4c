// Stand-in for Unity's LLAPI NetworkTransport (UnityEngine.Networking; no Unity here): the static API over per-host
// state. A UDP host (UdpHost.cs) or WebSocket host (WebSocketHost.cs) queues its events from background threads;
// ReceiveFromHost hands them out one at a time. Host ids start at 0, connection ids at 1 per host. Disconnect
// tells the peer (it gets a DisconnectEvent); the side that calls it gets no event. RemoveHost closes the host
// silently: UDP peers see it as a timeout, WebSocket peers get a close after what was already sent.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        static readonly ConcurrentDictionary<int, Host> hosts = new();

        // Unity starts its reactor threads here; each host runs its own thread instead.
        public static void Init(GlobalConfig config) { }

        public static int AddHost(HostTopology topology, int port = 0, string ip = null) => Add(() => new UdpHost(topology, port, ip));

        public static int AddWebsocketHost(HostTopology topology, int port, string ip = null) => Add(() => new WebSocketHost(topology, port, ip));

        static int Add(Func<Host> create)
        {
            Host host;
            try { host = create(); }
            catch (SocketException e)
            {
                Console.Error.WriteLine("NetworkTransport: cannot open a host: " + e.Message);
                return -1;
            }
            int id = 0;
            while (!hosts.TryAdd(id, host)) id++;
            return id;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            error = (byte)NetworkError.WrongHost;
            if (!hosts.TryGetValue(hostId, out var host) || host is not UdpHost udp) return 0;
            IPAddress ip = null;
            try { ip = Array.Find(Dns.GetHostAddresses(address), a => a.AddressFamily == AddressFamily.InterNetwork); }
            catch (Exception) { }
            error = (byte)(ip == null ? NetworkError.DNSFailure : NetworkError.Ok);
            return ip == null ? 0 : udp.Connect(new IPEndPoint(ip, port));
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            var e = !hosts.TryGetValue(hostId, out var host) ? NetworkError.WrongHost
                : size > host.Topology.DefaultConfig.PacketSize ? NetworkError.MessageToLong
                : host.Send(connectionId, channelId, buffer.AsSpan(0, size)) ? NetworkError.Ok : NetworkError.WrongConnection;
            error = (byte)e;
            return e == NetworkError.Ok;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            var e = !hosts.TryGetValue(hostId, out var host) ? NetworkError.WrongHost
                : host.Disconnect(connectionId) ? NetworkError.Ok : NetworkError.WrongConnection;
            error = (byte)e;
            return e == NetworkError.Ok;
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = 0;
            error = (byte)NetworkError.WrongHost;
            if (!hosts.TryGetValue(hostId, out var host)) return NetworkEventType.Nothing;
            error = 0;
            if (!host.Events.TryDequeue(out var e)) return NetworkEventType.Nothing;
            connectionId = e.Connection;
            channelId = e.Channel;
            error = (byte)e.Error;
            if (e.Data != null)
            {
                receivedSize = e.Data.Length;
                if (receivedSize > bufferSize) error = (byte)NetworkError.MessageToLong;
                else e.Data.CopyTo(buffer, 0);
            }
            return e.Type;
        }

        public static bool RemoveHost(int hostId)
        {
            if (!hosts.TryRemove(hostId, out var host)) return false;
            host.Close();
            return true;
        }

        public static void Shutdown()
        {
            foreach (var id in hosts.Keys) RemoveHost(id);
        }
    }

    abstract class Host
    {
        public readonly HostTopology Topology;
        public readonly ConcurrentQueue<(NetworkEventType Type, int Connection, int Channel, byte[] Data, NetworkError Error)> Events = new();
        protected int lastId;

        protected Host(HostTopology topology) => Topology = topology;

        protected ConnectionConfig Config => Topology.DefaultConfig;

        protected void Queue(NetworkEventType type, int connection, NetworkError error = NetworkError.Ok, int channel = 0, byte[] data = null) =>
            Events.Enqueue((type, connection, channel, data, error));

        public abstract bool Send(int connection, int channel, ReadOnlySpan<byte> data);
        public abstract bool Disconnect(int connection);
        public abstract void Close();
    }
}
