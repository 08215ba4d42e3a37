using System;
using System.Collections.Generic;

namespace CylaLia.Scanner
{
    /// <summary>
    /// A built-in barcode scanner of the terminal; each vendor class drives its own SDK and reports
    /// every barcode through BarcodeScan.
    /// </summary>
    public abstract class BarcodeScanner : IDisposable
    {
        public delegate void BarcodeScanEventHandler(object sender, BarcodeScannerEventArgs e);

        public event BarcodeScanEventHandler BarcodeScan;

        /// <summary>
        /// Opens the reader and applies the scanner settings; false when it was already done.
        /// </summary>
        public abstract bool Initialize();

        public abstract void Start();

        public abstract void Stop();

        public abstract void Terminate();

        /// <summary>
        /// Device name and friendly name of each scanner device.
        /// </summary>
        public abstract Dictionary<string, string> AvailableDevices { get; }

        /// <summary>
        /// Decoder name and whether it is switched on.
        /// </summary>
        public abstract Dictionary<string, bool> SupportedDecoders { get; }

        public abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
        }

        protected void OnBarcodeScan(BarcodeScannerEventArgs e)
        {
            BarcodeScanEventHandler handler = BarcodeScan;
            if (handler != null)
                handler(this, e);
        }
    }
}
