/*
 * Base for scales reached over TCP, holding a client with server address and port; configuration
 * is ignored, and disposal closes the client and clears it, so a second dispose does nothing.
 */
using System.Net.Sockets;

namespace CylaLia.Scales
{
    public abstract class BaseTcpScale : BaseScale
    {
        public TcpClient Connection { get; set; }
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }


        public override void SetConfiguration(System.Collections.Generic.Dictionary<string, string> config)
        {
        }

        public override void Dispose(bool disposing)
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
        }
    }
}
