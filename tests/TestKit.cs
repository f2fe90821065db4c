// Shared by the tests: the host's scenes on the engine stand-in's loop, stepped frame by frame, and a raw
// client (Peer) that talks to the server over loopback the way ClientController does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Client;
using Common;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Resets the engine loop before and after each test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>A port of this test process's own, so that test runs side by side don't meet.</summary>
        public static readonly int Port = 20000 + Environment.ProcessId % 20000;

        static GameTest()
        {
            // Runs once per process, before any test.
            Environment.SetEnvironmentVariable("ARENA_SERVERS", "127.0.0.1:" + Port);
        }

        protected GameTest()
        {
            // One prefs file per process, deleted in Dispose.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "arena-tests-" + Environment.ProcessId + ".prefs"));
            EngineLoop.Reset();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            // Releases the transport's hosts before the next test opens its own.
            NetworkTransport.Shutdown();
            File.Delete(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS"));
        }

        /// <summary>Runs frames, giving loopback datagrams a moment, until done or maxFrames have run.</summary>
        public static bool StepUntil(Func<bool> done, int maxFrames = 3000)
        {
            // Done is checked before every frame and once more after the last, so success on the
            // final frame still counts.
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                EngineLoop.Step(1);
                Thread.Sleep(1);
            }
            return done();
        }

        protected static void StartServer()
        {
            Host.Scenes.LoadServer(Port);
            EngineLoop.Step(2);
        }

        /// <summary>The client as it starts: the menu, which loads the client scene, until Play can be pressed.</summary>
        protected static void StartClient()
        {
            Host.Scenes.LoadClient();
            Assert.True(StepUntil(() => Screen().Contains("button playButton")), Screen());
        }

        /// <summary>What a person reads on the device.</summary>
        protected static string Screen()
        {
            return DeviceConsole.Screen();
        }

        /// <summary>A message as the client handles it off the network, for what the real server can't be made to send on cue.</summary>
        protected static void Handle(DataMessage message)
        {
            typeof(ClientController).GetMethod("Handle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ClientController.instance, new object[] { message });
        }

        /// <summary>A device command, as typed on the client's standard input.</summary>
        protected static void Device(string command)
        {
            DeviceConsole.Execute(command);
            EngineLoop.Step(1);
        }
    }

    /// <summary>The host's server program in a process of its own (a client can't share a process with a server).</summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process _process;

        public ServerProcess()
        {
            // Arguments: the host assembly in quotes, then "server -" and the port.
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" server -" + GameTest.Port)
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            _process = Process.Start(info);
            // Both outputs are read and discarded so a full pipe can't stall the server.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Types quit on the server's standard input and waits for it to end.</summary>
        public bool Quit()
        {
            _process.StandardInput.WriteLine("quit");
            return _process.WaitForExit(10000);
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            // Waits either way, so the process has ended before it is disposed.
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    /// <summary>A raw client over NetworkTransport, with ClientController's channels.</summary>
    public sealed class Peer
    {
        public readonly List<DataMessage> received = new List<DataMessage>();
        public bool connected, disconnected;
        private readonly int _host, _connection;
        private readonly byte[] _buffer = new byte[4096];

        public Peer()
        {
            var config = new ConnectionConfig();
            // The default channels are cleared so the indices match ClientController's: 0
            // Unreliable, 1 UnreliableSequenced, 2 Reliable, 3 ReliableSequenced, 4 StateUpdate.
            config.Channels.Clear();
            foreach (var qos in new[] { QosType.Unreliable, QosType.UnreliableSequenced, QosType.Reliable, QosType.ReliableSequenced, QosType.StateUpdate })
                config.AddChannel(qos);
            // One connection at most, on any free local port.
            _host = NetworkTransport.AddHost(new HostTopology(config, 1), 0);
            byte error;
            // The ConnectEvent arrives later, through Poll.
            _connection = NetworkTransport.Connect(_host, "127.0.0.1", GameTest.Port, 0, out error);
        }

        /// <summary>Sends one message on the reliable channel, as ClientController sends.</summary>
        public void Send(DataMessage message)
        {
            byte error;
            // Channel 2 is the Reliable one set up in the constructor.
            NetworkTransport.Send(_host, _connection, 2, message.Serialize(), message.GetTotalByteSize(), out error);
        }

        public void Disconnect()
        {
            byte error;
            NetworkTransport.Disconnect(_host, _connection, out error);
        }

        /// <summary>Reads what arrived: the messages inside packs, single messages as they are.</summary>
        public void Poll()
        {
            int connection, channel, size;
            byte error;
            NetworkEventType type;
            while ((type = NetworkTransport.ReceiveFromHost(_host, out connection, out channel, _buffer, _buffer.Length, out size, out error)) != NetworkEventType.Nothing)
            {
                if (type == NetworkEventType.ConnectEvent) connected = true;
                else if (type == NetworkEventType.DisconnectEvent) disconnected = true;
                else if (type == NetworkEventType.DataEvent)
                {
                    // Copied, because the next receive overwrites _buffer.
                    var data = _buffer.Take(size).ToArray();
                    // The first byte gives the message type. Types not listed are dropped.
                    switch ((MessageType)data[0])
                    {
                        case MessageType.ClientPack: received.AddRange(MessagePool.Get<ClientPackMessage>(data).messages); break;
                        case MessageType.SequencedClientPack: received.AddRange(MessagePool.Get<SequencedClientPackMessage>(data).messages); break;
                        case MessageType.Timestamp: received.Add(MessagePool.Get<TimestampMessage>(data)); break;
                        case MessageType.ServerShutdown: received.Add(MessagePool.Get<ServerShutdownMessage>(data)); break;
                    }
                }
            }
        }

        public IEnumerable<T> All<T>() where T : DataMessage
        {
            // Every read polls first, so results include what has just arrived.
            Poll();
            return received.OfType<T>();
        }

        public bool Has<T>(Func<T, bool> match = null) where T : DataMessage
        {
            return All<T>().Any(m => match == null || match(m));
        }

        /// <summary>Connects and joins the game with a PlayerName message; returns the PlayerStart.</summary>
        public PlayerStartMessage Join(string name, SkinType skin = SkinType.Default, DashMode dashMode = DashMode.Default)
        {
            Assert.True(GameTest.StepUntil(() => { Poll(); return connected; }, 5000), "connected");
            Send(new PlayerNameMessage { playerName = name, skinType = skin, dashMode = dashMode });
            Assert.True(GameTest.StepUntil(() => Has<PlayerStartMessage>()), "PlayerStart");
            // The latest, should more than one have arrived.
            return All<PlayerStartMessage>().Last();
        }
    }
}
