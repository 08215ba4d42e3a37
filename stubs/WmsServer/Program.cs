// Stand-in for the WMS web API server (and the weight gateway's HTTP API): the console program.
// Usage: WmsServer.exe PORT [DATA_FOLDER]; the data folder defaults to Data beside the program.
using System;
using System.IO;
using System.Threading;

namespace WmsServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WmsServer.exe PORT [DATA_FOLDER]");
                return 2;
            }
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            var server = new Server(port, data);
            server.Start();
            Console.WriteLine("WMS server stand-in listening on " + server.Address);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
