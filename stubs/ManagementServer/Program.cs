// Stand-in for the management server, written from this program's calls (the real one commands
// other machines and is not rebuilt). This file: the command line.
//   mono ManagementServer.exe [--port N] [--store store.json] [--endpoint-file path/sys.endpoint.json]
using System;
using System.IO;
using System.Threading;

namespace ManagementServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8443;
            string store = null, endpoint = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--store") store = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--endpoint-file") endpoint = args[i + 1];
                else { Console.Error.WriteLine("usage: ManagementServer.exe [--port N] [--store file.json] [--endpoint-file sys.endpoint.json]"); return 2; }
            }
            var server = new Server { StoreFile = store, Log = Console.WriteLine };
            server.Start(port);
            if (endpoint != null) File.WriteAllText(endpoint, Server.EndpointFileText(server.BaseDomain));
            Console.WriteLine($"Management server stand-in on https://{server.BaseDomain}/prod-api/" + (store != null ? ", store " + store : ""));
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
