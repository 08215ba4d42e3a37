// Stand-in for a Radwag scale (a device): its network port. Listens on 127.0.0.1, reads commands
// ended by CR LF and writes the device's replies; C1 starts and C0 stops a stream of SI frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RadwagScale
{
    public class ScalePeer
    {
        /// <summary>
        /// Interval of the continuous SI frames, in milliseconds.
        /// </summary>
        public const int StreamInterval = 200;

        readonly ScaleDevice _device;
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _listener;

        public ScalePeer(ScaleDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Where commands and replies are written, or null.
        /// </summary>
        public TextWriter Log { get; set; }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free port.
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    Thread serve = new Thread(() => Serve(client));
                    serve.IsBackground = true;
                    serve.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
            catch (ObjectDisposedException)
            {
            }
        }

        void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            object writeLock = new object();
            bool streaming = false;
            bool open = true;

            Action<string> send = reply =>
            {
                lock (writeLock)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
                Trace("< " + reply);
            };

            Thread continuous = new Thread(() =>
            {
                try
                {
                    while (open)
                    {
                        if (streaming)
                        {
                            send(_device.MassFrame());
                        }
                        Thread.Sleep(StreamInterval);
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            });
            continuous.IsBackground = true;
            continuous.Start();

            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[256];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        char c = (char)buffer[i];
                        if (c != '\r' && c != '\n')
                        {
                            line.Append(c);
                            continue;
                        }
                        if (line.Length == 0)
                        {
                            continue;
                        }
                        string command = line.ToString();
                        line.Length = 0;
                        Trace("> " + command);
                        if (command == "C1")
                        {
                            send("C1 A");
                            streaming = true;
                        }
                        else if (command == "C0")
                        {
                            streaming = false;
                            send("C0 A");
                        }
                        else
                        {
                            foreach (string reply in _device.Execute(command))
                            {
                                send(reply);
                            }
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                open = false;
                client.Close();
                lock (_clients)
                {
                    _clients.Remove(client);
                }
            }
        }

        void Trace(string text)
        {
            TextWriter log = Log;
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine(text);
                }
            }
        }
    }
}
