// The start of both programs, doing Unity's part: it composes the scenes (Scenes.cs) and runs the engine stand-in's loop.
//   server [-PORT]  builds the server scene (ServerController reads the port from the last argument)
//   client          registers the "Menu" and "Client" scenes, loads "Menu" and takes device commands on standard input
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "server":
                    Scenes.LoadServer();
                    break;
                case "client":
                    Scenes.LoadClient();
                    break;
                default:
                    Console.Error.WriteLine("usage: host server [-PORT] | host client");
                    return 2;
            }

            DeviceConsole.Start(Console.In);
            EngineLoop.Run();
            return 0;
        }
    }
}
