// Stand-in for Unity's LLAPI UDP host (no Unity here): one UDP socket and a small protocol of its own. A datagram
// starts with its kind: Request (a connect, resent every 500 ms until accepted or DisconnectTimeout passes, then a
// DisconnectEvent with Timeout), Accept, Data (then the channel id and the message), Bye (a disconnect) or Ping (sent
// after PingTimeout without sending; a peer heard from for longer than DisconnectTimeout is dropped with Timeout).
// Every channel, reliable ones too, sends a message once as one datagram, with no acks or resends: enough on
// loopback and a LAN, not on lossy links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    sealed class UdpHost : Host
    {
        const byte Request = 1, Accept = 2, Data = 3, Bye = 4, Ping = 5;

        sealed class Conn
        {
            public int Id;
            public IPEndPoint Peer;
            public bool Up;
            public long Heard, Said;
        }

        readonly Socket socket = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        readonly Dictionary<int, Conn> byId = new();
        readonly Dictionary<IPEndPoint, Conn> byPeer = new();

        public UdpHost(HostTopology topology, int port, string ip) : base(topology)
        {
            socket.Bind(new IPEndPoint(ip == null ? IPAddress.Any : IPAddress.Parse(ip), port));
            new Thread(Run) { IsBackground = true }.Start();
        }

        public int Connect(IPEndPoint peer)
        {
            lock (this)
            {
                var c = Add(peer, false);
                Put(c, Request);
                return c.Id;
            }
        }

        public override bool Send(int connection, int channel, ReadOnlySpan<byte> data)
        {
            lock (this)
            {
                if (!byId.TryGetValue(connection, out var c) || !c.Up) return false;
                var d = new byte[data.Length + 2];
                // Unity's sequenced channels deliver in order, dropping late UnreliableSequenced
                // messages. Here the channel id is only carried, so datagrams on any channel may
                // arrive reordered or duplicated.
                d[0] = Data;
                d[1] = (byte)channel;
                data.CopyTo(d.AsSpan(2));
                Put(c, d);
                return true;
            }
        }

        public override bool Disconnect(int connection)
        {
            lock (this)
            {
                if (!byId.TryGetValue(connection, out var c)) return false;
                Put(c, Bye);
                Remove(c);
                return true;
            }
        }

        public override void Close() => socket.Close();

        void Run()
        {
            var buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    int n = socket.Poll(50000, SelectMode.SelectRead) ? socket.ReceiveFrom(buffer, ref from) : 0;
                    lock (this)
                    {
                        if (n > 0) Handle(buffer, n, (IPEndPoint)from);
                        Tick();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { return; }
            }
        }

        void Handle(byte[] b, int n, IPEndPoint from)
        {
            if (byPeer.TryGetValue(from, out var c)) c.Heard = Environment.TickCount64;
            switch (b[0])
            {
                case Request when c == null:
                    if (byId.Count >= Topology.MaxDefaultConnections)
                    {
                        socket.SendTo(new[] { Bye }, from);
                        break;
                    }
                    c = Add(new IPEndPoint(from.Address, from.Port), true);
                    Queue(NetworkEventType.ConnectEvent, c.Id);
                    Put(c, Accept);
                    break;
                case Request when c.Up:
                    Put(c, Accept);
                    break;
                case Accept when c is { Up: false }:
                    c.Up = true;
                    Queue(NetworkEventType.ConnectEvent, c.Id);
                    break;
                case Data when c is { Up: true } && n > 1:
                    Queue(NetworkEventType.DataEvent, c.Id, NetworkError.Ok, b[1], b[2..n]);
                    break;
                case Bye when c != null:
                    Remove(c);
                    Queue(NetworkEventType.DisconnectEvent, c.Id);
                    break;
            }
        }

        void Tick()
        {
            // Unlike Unity, which spaces connect retries by ConnectTimeout and stops after
            // MaxConnectionAttempt, a pending connect here ignores both settings.
            long now = Environment.TickCount64;
            foreach (var c in byId.Values.ToArray())
                if (now - c.Heard > Config.DisconnectTimeout)
                {
                    Remove(c);
                    Queue(NetworkEventType.DisconnectEvent, c.Id, NetworkError.Timeout);
                }
                else if (now - c.Said >= (c.Up ? Config.PingTimeout : 500)) Put(c, c.Up ? Ping : Request);
        }

        Conn Add(IPEndPoint peer, bool up)
        {
            var c = new Conn { Id = ++lastId, Peer = peer, Up = up, Heard = Environment.TickCount64 };
            byId[c.Id] = c;
            byPeer[peer] = c;
            return c;
        }

        void Remove(Conn c)
        {
            byId.Remove(c.Id);
            byPeer.Remove(c.Peer);
        }

        void Put(Conn c, params byte[] datagram)
        {
            c.Said = Environment.TickCount64;
            try { socket.SendTo(datagram, c.Peer); }
            catch (SocketException) { }
        }
    }
}
