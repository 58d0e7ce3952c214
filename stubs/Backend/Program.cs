// Stand-in for the game's web back end (not in the repository): the program that runs Server.
// dotnet run --project stubs/Backend -- --port 8080 [--seed FILE] [--assets DIR] [--state FILE]
using System;
using System.IO;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 8080;
            var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            string assets = null;
            string state = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--seed": seed = args[i + 1]; break;
                    case "--assets": assets = args[i + 1]; break;
                    case "--state": state = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: --port N [--seed FILE] [--assets DIR] [--state FILE]");
                        return 1;
                }
            }
            var server = new Server();
            server.Start(port, seed, assets, state);
            Console.WriteLine("Back end on http://127.0.0.1:" + server.port + "/");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
