// The host's part: starts the game's client, match server or network debug panel the way Unity would, then
// runs frames and the console (see HostConsole).
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "client";
            Settings.Parse(args);
            Settings.Apply();
            switch (mode)
            {
                case "client":
                    ClientBoot.Build();
                    break;
                case "server":
                    ServerBoot.Build();
                    break;
                case "debug":
                    DebugBoot.Build();
                    break;
                default:
                    System.Console.Error.WriteLine("usage: example client|server|debug [--backend URL] [--address HOST] [--port N] [--data DIR] [--device ID] [--channel NAME]");
                    return 2;
            }
            new HostConsole(System.Console.In, System.Console.Out).Run();
            return 0;
        }
    }

    /// <summary>The command-line settings: where the back end and the match server are, and the data folder.</summary>
    public static class Settings
    {
        public static string backend = "http://127.0.0.1:8080";
        public static string address = "127.0.0.1";
        public static int port = 7777;
        public static string data = Path.Combine(Path.GetTempPath(), "basketball-client");
        public static string device;
        public static string channel = "Channel";

        public static void Parse(string[] args)
        {
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--backend":
                        backend = value.TrimEnd('/');
                        break;
                    case "--address":
                        address = value;
                        break;
                    case "--port":
                        port = int.Parse(value);
                        break;
                    case "--data":
                        data = value;
                        break;
                    case "--device":
                        device = value;
                        break;
                    case "--channel":
                        channel = value;
                        break;
                    default:
                        throw new ArgumentException("unknown setting " + args[i]);
                }
            }
        }

        /// <summary>Points the engine at the data folder, the shipped content and the device id.</summary>
        public static void Apply()
        {
            Application.persistentDataPath = Path.GetFullPath(data);
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            if (device != null)
            {
                SystemInfo.deviceUniqueIdentifier = device;
            }
        }
    }
}
