// Stand-in for Unity's LLAPI WebSocket host (no Unity here): a TcpListener that answers the HTTP Upgrade handshake
// itself, then runs System.Net.WebSockets over the stream. A client that completes the handshake is a ConnectEvent,
// each binary message a DataEvent (channel 0), a close or a broken stream a DisconnectEvent. Sends to a client are
// chained so they go out one at a time, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    sealed class WebSocketHost : Host
    {
        sealed class Conn
        {
            public WebSocket Socket;
            public Task Sending = Task.CompletedTask;
        }

        readonly TcpListener listener;
        readonly Dictionary<int, Conn> conns = new();

        public WebSocketHost(HostTopology topology, int port, string ip) : base(topology)
        {
            listener = new TcpListener(ip == null ? IPAddress.Any : IPAddress.Parse(ip), port);
            listener.Start();
            _ = Accept();
        }

        async Task Accept()
        {
            try
            {
                while (true) _ = Serve(await listener.AcceptTcpClientAsync());
            }
            catch (Exception) { }
        }

        async Task Serve(TcpClient client)
        {
            int id = 0;
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                string line, key = null;
                while ((line = await reader.ReadLineAsync()) != "")
                    if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)) key = line[18..].Trim();
                var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                await stream.WriteAsync(Encoding.ASCII.GetBytes(
                    "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
                var ws = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromMilliseconds(Config.PingTimeout));
                lock (this)
                    if (conns.Count < Topology.MaxDefaultConnections)
                    {
                        conns[id = ++lastId] = new Conn { Socket = ws };
                        Queue(NetworkEventType.ConnectEvent, id);
                    }
                var buffer = new byte[65536];
                while (id > 0)
                {
                    int n = 0;
                    ValueWebSocketReceiveResult r;
                    do n += (r = await ws.ReceiveAsync(buffer.AsMemory(n), default)).Count;
                    while (!r.EndOfMessage && n < buffer.Length);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    Queue(NetworkEventType.DataEvent, id, NetworkError.Ok, 0, buffer[..n]);
                }
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
            }
            catch (Exception) { }
            client.Dispose();
            lock (this)
                if (!conns.Remove(id)) return;
            Queue(NetworkEventType.DisconnectEvent, id);
        }

        public override bool Send(int connection, int channel, ReadOnlySpan<byte> data)
        {
            var d = new ArraySegment<byte>(data.ToArray());
            return Chain(connection, ws => ws.SendAsync(d, WebSocketMessageType.Binary, true, default), false);
        }

        public override bool Disconnect(int connection) =>
            Chain(connection, ws => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default), true);

        bool Chain(int connection, Func<WebSocket, Task> send, bool remove)
        {
            lock (this)
            {
                if (!conns.TryGetValue(connection, out var c)) return false;
                if (remove) conns.Remove(connection);
                c.Sending = c.Sending.ContinueWith(_ => send(c.Socket)).Unwrap();
                return true;
            }
        }

        public override void Close()
        {
            listener.Stop();
            lock (this)
                foreach (var id in conns.Keys.ToArray()) Disconnect(id);
        }
    }
}
