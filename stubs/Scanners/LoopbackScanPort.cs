// Part of the scanner SDK stand-ins (Symbol.Barcode2, Intermec.DataCollection, PsionTeklogix.Barcode):
// the scan engine of the stand-in devices. It stands in for the laser or imager that decodes a barcode:
// each line written to a loopback TCP port (127.0.0.1) is one barcode read, e.g.
//   printf 'CODE\n' | nc 127.0.0.1 9101
// The port is named by an app.config key of each stand-in (beside the program), with a default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ScannerStandIns
{
    /// <summary>
    /// One listening port; the devices opened on it each get every line read from it, in order.
    /// </summary>
    internal sealed class LoopbackScanPort
    {
        private static readonly Dictionary<int, LoopbackScanPort> s_ports = new Dictionary<int, LoopbackScanPort>();

        private readonly TcpListener m_listener;
        private readonly List<Action<byte[]>> m_readers = new List<Action<byte[]>>();
        private readonly object m_dispatchLock = new object();

        private LoopbackScanPort(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "scan port " + port }.Start();
        }

        /// <summary>
        /// The port that the app.config key names (or the default port), listening from the first call on.
        /// </summary>
        public static LoopbackScanPort Open(string settingKey, int defaultPort)
        {
            int port = ReadPort(settingKey, defaultPort);
            lock (s_ports)
            {
                LoopbackScanPort scanPort;
                if (!s_ports.TryGetValue(port, out scanPort))
                {
                    scanPort = new LoopbackScanPort(port);
                    s_ports.Add(port, scanPort);
                }
                return scanPort;
            }
        }

        public void Attach(Action<byte[]> reader)
        {
            lock (m_readers) m_readers.Add(reader);
        }

        public void Detach(Action<byte[]> reader)
        {
            lock (m_readers) m_readers.Remove(reader);
        }

        /// <summary>
        /// Runs the device's event on the thread that opened the device when that thread runs a
        /// window message loop (as the SDKs raise their events on the UI thread), else at once.
        /// </summary>
        public static void Raise(SynchronizationContext context, Action raise)
        {
            if (context != null)
                context.Post(state => raise(), null);
            else
                raise();
        }

        /// <summary>
        /// The context of a thread that runs a window message loop, or null.
        /// </summary>
        public static SynchronizationContext UiContext()
        {
            return SynchronizationContext.Current as WindowsFormsSynchronizationContext;
        }

        private static int ReadPort(string settingKey, int defaultPort)
        {
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.config");
            if (File.Exists(configFile))
            {
                string value = XDocument.Load(configFile)
                    .Descendants("appSettings").Elements("add")
                    .Where(add => (string)add.Attribute("key") == settingKey)
                    .Select(add => (string)add.Attribute("value"))
                    .FirstOrDefault();
                int port;
                if (int.TryParse(value, out port))
                    return port;
            }
            return defaultPort;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client = m_listener.AcceptTcpClient();
                new Thread(() => ReadLines(client)) { IsBackground = true }.Start();
            }
        }

        private void ReadLines(TcpClient client)
        {
            using (client)
            using (var stream = new BufferedStream(client.GetStream()))
            {
                var line = new MemoryStream();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    if (b == '\n')
                    {
                        Dispatch(line.ToArray());
                        line.SetLength(0);
                    }
                    else if (b != '\r')
                    {
                        line.WriteByte((byte)b);
                    }
                }
                Dispatch(line.ToArray());
            }
        }

        private void Dispatch(byte[] barcode)
        {
            // An empty line is no barcode.
            if (barcode.Length == 0)
                return;
            lock (m_dispatchLock)
            {
                Action<byte[]>[] readers;
                lock (m_readers) readers = m_readers.ToArray();
                foreach (Action<byte[]> reader in readers)
                    reader(barcode);
            }
        }
    }
}
