// Stand-in for the game's server (PCubed), written for this project's client
// (src/MelriLor/PCubed). Console program: PCubedServer [--port N] [--seed FILE] [--state FILE]
using System;
using System.Threading;

namespace PCubedServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8642;
            string seed = null, state = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
                else if (args[i] == "--state" && i + 1 < args.Length) state = args[++i];
                else { Console.Error.WriteLine("usage: PCubedServer [--port N] [--seed FILE] [--state FILE]"); return 2; }
            }
            using (var server = new Server(seed, state))
            {
                server.Start(port);
                Console.WriteLine(server.Url);
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                // Runs until standard input closes or Ctrl+C.
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
                done.Wait();
            }
            return 0;
        }
    }
}
