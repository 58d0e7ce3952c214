// The host's part: starts the game's client, match server or network debug panel the way Unity would, then
// runs frames and the console (see HostConsole).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "client";
            if (mode == "pack" && args.Length == 2)
            {
                Pack(args[1]);
                return 0;
            }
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
                    System.Console.Error.WriteLine("usage: example client|server|debug [--backend URL] [--address HOST] [--port N] [--data DIR] [--device ID] [--channel NAME] [--console on]");
                    System.Console.Error.WriteLine("       example pack FOLDER   (writes the content folder's asset and scene lists)");
                    return 2;
            }
            new HostConsole(System.Console.In, System.Console.Out).Run();
            // As the player does when it quits: every object is destroyed (OnDisable, OnDestroy).
            EngineLoop.Reset();
            return 0;
        }

        /// <summary>
        /// Writes a content folder's two asset lists in AssetManager's own format, with the game's
        /// AssetManager.Create: the asset list names the files beside it, the scene list the files in its folder,
        /// each with the MD5 of its content as its hash.
        /// </summary>
        public static void Pack(string folder)
        {
            foreach (string name in new[] { ClientBoot.AssetList, ClientBoot.SceneList })
            {
                string list = Path.GetFullPath(Path.Combine(folder, name));
                List<KeyValuePair<string, AssetManager.Asset>> assets = new List<KeyValuePair<string, AssetManager.Asset>>();
                string[] files = Directory.GetFiles(Path.GetDirectoryName(list));
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (file != list && !Path.GetFileName(file).StartsWith("."))
                    {
                        string hash = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
                        assets.Add(new KeyValuePair<string, AssetManager.Asset>(Path.GetFileName(file), new AssetManager.Asset(hash)));
                        System.Console.WriteLine(hash + "  " + Path.GetRelativePath(folder, file));
                    }
                }
                AssetManager.Create(list, assets);
            }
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
        /// <summary>Shows the game's debug Console (the log as GUI labels).</summary>
        public static bool console;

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
                    case "--console":
                        console = value == "on";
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
