// Stand-in for a Radwag scale on the network (a device), run as a console program:
//   mono RadwagScale.exe PORT [LOAD_KG]
// It listens on 127.0.0.1:PORT with LOAD_KG (default 0) on the pan; each line typed on the
// console is a new load in kg. Commands and replies are printed as they pass.
using System;
using System.Globalization;
using System.Threading;

namespace RadwagScale
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            double load = 0;
            if (args.Length < 1 || !int.TryParse(args[0], out port)
                || (args.Length > 1 && !double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out load)))
            {
                Console.Error.WriteLine("usage: RadwagScale.exe PORT [LOAD_KG]");
                return 2;
            }

            ScaleDevice device = new ScaleDevice(load);
            ScalePeer peer = new ScalePeer(device);
            peer.Log = Console.Out;
            peer.Start(port);
            Console.WriteLine("Radwag scale stand-in on 127.0.0.1:{0}, load {1} kg", peer.Port, load.ToString(CultureInfo.InvariantCulture));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                double newLoad;
                if (double.TryParse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out newLoad))
                {
                    device.Load = newLoad;
                    Console.WriteLine("load {0} kg", newLoad.ToString(CultureInfo.InvariantCulture));
                }
            }
            // No console input (run in the background): serve until killed.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
