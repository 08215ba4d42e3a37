// Stand-in for the Psion Teklogix barcode SDK (namespaces PsionTeklogix.Barcode and
// PsionTeklogix.Barcode.ScannerServices), with only the members the program calls. A plain stand-in for
// the terminal's scanner: the scanner services driver keeps its settings, and an enabled Scanner raises
// ScanCompleteEvent for each barcode. Each barcode is one line sent to 127.0.0.1 on the port of the
// app.config key "psionScanPort" (default 9103):
//   printf 'CODE\n' | nc 127.0.0.1 9103
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ScannerStandIns;

namespace PsionTeklogix.Barcode
{
    public class ScanCompleteEventArgs : EventArgs
    {
        internal ScanCompleteEventArgs(byte[] rawData)
        {
            RawData = rawData;
            // The driver decodes the bytes with the terminal's single-byte code page.
            Text = Encoding.GetEncoding(28591).GetString(rawData);
        }

        public string Text { get; private set; }

        public byte[] RawData { get; private set; }
    }

    public delegate void ScanCompleteEventHandler(object sender, ScanCompleteEventArgs e);

    public class Scanner : IDisposable
    {
        private readonly SynchronizationContext m_context;
        private readonly LoopbackScanPort m_port;
        private volatile bool m_enabled;

        public event ScanCompleteEventHandler ScanCompleteEvent;

        public Scanner()
        {
            m_context = LoopbackScanPort.UiContext();
            m_port = LoopbackScanPort.Open("psionScanPort", 9103);
            m_port.Attach(Read);
        }

        /// <summary>
        /// The driver that reads the barcodes; needed before the scanner is enabled.
        /// </summary>
        public ScannerServices.ScannerServicesDriver Driver { get; set; }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (value && Driver == null)
                    throw new InvalidOperationException("The scanner has no driver.");
                m_enabled = value;
            }
        }

        public void Dispose()
        {
            m_enabled = false;
            m_port.Detach(Read);
        }

        private void Read(byte[] barcode)
        {
            if (!m_enabled)
                return;
            var args = new ScanCompleteEventArgs(barcode);
            LoopbackScanPort.Raise(m_context, () =>
            {
                ScanCompleteEventHandler scanComplete = ScanCompleteEvent;
                if (m_enabled && scanComplete != null)
                    scanComplete(this, args);
            });
        }
    }
}

namespace PsionTeklogix.Barcode.ScannerServices
{
    /// <summary>
    /// The scanner services driver; property changes take effect at ApplySettingChanges and are kept
    /// for the terminal.
    /// </summary>
    public class ScannerServicesDriver
    {
        private static readonly Dictionary<string, int> s_settings = new Dictionary<string, int>();

        private readonly Dictionary<string, int> m_changes = new Dictionary<string, int>();

        public void SetProperty(string name, int value)
        {
            m_changes[name] = value;
        }

        public void ApplySettingChanges()
        {
            lock (s_settings)
            {
                foreach (KeyValuePair<string, int> change in m_changes)
                    s_settings[change.Key] = change.Value;
            }
            m_changes.Clear();
        }
    }
}
