using System;

namespace CylaLia.Scanner
{
    public class BarcodeScannerEventArgs : EventArgs
    {
        public BarcodeScannerEventArgs(char[] data)
        {
            Data = new string(data);
        }

        /// <summary>
        /// The barcode that was read.
        /// </summary>
        public string Data { get; private set; }
    }
}
