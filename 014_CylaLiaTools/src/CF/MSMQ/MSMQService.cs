using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CylaLia.Tools.Common.PopUpTimer;
using CylaLia.Tools.Config;
using Newtonsoft.Json;
using NLog;

namespace CylaLia.Tools.CF.MSMQ
{
    /// <summary>
    /// The terminal's message queue: the server reports the transactions it runs for the terminal, and
    /// each message goes into the timer history (PopUpTimerManager). The queue is read on 127.0.0.1 at
    /// the port of the msmqPort setting, one JSON message a line:
    /// {"TransactionName":"...","Status":false} when a transaction starts and
    /// {"TransactionName":"...","Status":true,"Message":"..."} when it finishes.
    /// </summary>
    public class MSMQService
    {
        private const string MsmqPortKey = "msmqPort";

        private readonly Logger _log = LogManager.GetLogger("MSMQService");

        /// <summary>
        /// Reads the queue until the program ends; returns at once when no queue port is set.
        /// </summary>
        public void Start()
        {
            int port;
            if (!int.TryParse(new ConfigReader().ReadValue(MsmqPortKey), out port))
                return;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                            continue;
                        try
                        {
                            PopUpTimerManager.Manager.Register(JsonConvert.DeserializeObject<PopUpTimerObject>(line), DateTime.Now);
                        }
                        catch (JsonException ex)
                        {
                            _log.Error(ex);
                        }
                    }
                }
            }
        }
    }
}
