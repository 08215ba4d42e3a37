// Stand-in for the Intermec data collection SDK's barcode reader (namespace Intermec.DataCollection), with
// only the members the program calls. A plain stand-in for the terminal's scanner: it lists its device and
// raises BarcodeRead for each barcode while ThreadedRead is on. Each barcode is one line sent to 127.0.0.1
// on the port of the app.config key "intermecScanPort" (default 9102):
//   printf 'CODE\n' | nc 127.0.0.1 9102
// Its decoder settings live in the SmartSystem stand-in (SmartSystem.cs).
using System;
using System.Text;
using System.Threading;
using ScannerStandIns;

namespace Intermec.DataCollection
{
    public class BarcodeReadEventArgs : EventArgs
    {
        /// <summary>
        /// The barcode's text.
        /// </summary>
        public string strDataBuffer;

        internal BarcodeReadEventArgs(string data)
        {
            strDataBuffer = data;
        }
    }

    public delegate void BarcodeReadEventHandler(object sender, BarcodeReadEventArgs bre);

    /// <summary>
    /// A scanner device of the terminal.
    /// </summary>
    public class Device
    {
        internal Device(string portName, string friendlyName)
        {
            PortName = portName;
            FriendlyName = friendlyName;
        }

        public string PortName { get; private set; }

        public string FriendlyName { get; private set; }
    }

    public class BarcodeReader : IDisposable
    {
        private static readonly Device[] s_devices = { new Device("Scanner0", "Internal scanner") };

        private readonly SynchronizationContext m_context;
        private readonly LoopbackScanPort m_port;
        private volatile bool m_reading;
        private bool m_disposed;

        public event BarcodeReadEventHandler BarcodeRead;

        public BarcodeReader()
        {
            m_context = LoopbackScanPort.UiContext();
            m_port = LoopbackScanPort.Open("intermecScanPort", 9102);
            m_port.Attach(Read);
        }

        public Device[] Devices
        {
            get { return (Device[])s_devices.Clone(); }
        }

        /// <summary>
        /// Starts or stops reading barcodes; while it reads, each barcode raises BarcodeRead.
        /// </summary>
        public void ThreadedRead(bool start)
        {
            if (m_disposed)
                throw new ObjectDisposedException("BarcodeReader");
            m_reading = start;
        }

        public void Dispose()
        {
            m_reading = false;
            m_disposed = true;
            m_port.Detach(Read);
        }

        private void Read(byte[] barcode)
        {
            if (!m_reading)
                return;
            var args = new BarcodeReadEventArgs(Encoding.UTF8.GetString(barcode));
            LoopbackScanPort.Raise(m_context, () =>
            {
                BarcodeReadEventHandler barcodeRead = BarcodeRead;
                if (m_reading && barcodeRead != null)
                    barcodeRead(this, args);
            });
        }
    }
}
