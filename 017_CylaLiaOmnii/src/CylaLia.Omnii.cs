/*
 * Adapts a PsionTeklogix scanner to the CylaLia BarcodeScanner base class, and the factory hands
 * out a fresh instance on each call. Initialize must run before Start or Stop, because both do
 * nothing while the reader field is null. Initialize configures a scanner services driver,
 * attaches it to a new reader and subscribes to its scan-complete event. Each completed scan is
 * decoded and raised through OnBarcodeScan.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PsionTeklogix.Barcode;
using CylaLia.Scanner;

namespace CylaLia.Omnii
{
    class OmniiBarcodeScannerFactory : BarcodeScannerFactory
    {
        #region BarcodeScannerFactory Members

        public override BarcodeScanner GetBarcodeScanner()
        {
            return new OmniiBarcodeScanner();
        }
        #endregion
    }
    public class OmniiBarcodeScanner : BarcodeScanner
    {
        private PsionTeklogix.Barcode.Scanner reader;
        PsionTeklogix.Barcode.ScannerServices.ScannerServicesDriver scannerServicesDriver1;
        #region BarcodeScanner Members

        public override bool Initialize()
        {
            // A second call returns false and leaves the existing driver and reader in place.
            if (reader != null)
                return false;
            scannerServicesDriver1 = new PsionTeklogix.Barcode.ScannerServices.ScannerServicesDriver();
            // Convert.ToInt32 turns true into 1 and false into 0, so the good-read beep is
            // switched on and the other two settings off.
            scannerServicesDriver1.SetProperty("Scs\\Scan Good Beep", System.Convert.ToInt32(true));
            scannerServicesDriver1.SetProperty("Scs\\Scan Indic", System.Convert.ToInt32(false));
            scannerServicesDriver1.SetProperty("Scs\\Scan Result", System.Convert.ToInt32(false));
            scannerServicesDriver1.ApplySettingChanges();

            reader = new PsionTeklogix.Barcode.Scanner();
            reader.Driver = scannerServicesDriver1;
            reader.ScanCompleteEvent += new ScanCompleteEventHandler(reader_ScanCompleteEvent);

            return true;
        }

        void reader_ScanCompleteEvent(object sender, ScanCompleteEventArgs e)
        {
            // A scan with empty Text is dropped. Otherwise the payload comes from RawData decoded
            // as UTF-8, not from Text.
            if (!String.IsNullOrEmpty(e.Text))
                OnBarcodeScan(new BarcodeScannerEventArgs(Encoding.UTF8.GetString(e.RawData, 0, e.RawData.Length).ToCharArray()));
        }

        public override void Start()
        {
            if (reader != null)
                reader.Enabled = true;
        }

        public override void Stop()
        {
            if (reader != null)
                reader.Enabled = false;
        }

        public override void Terminate()
        {
            // Terminate disposes the reader and clears the field, so later Start or Stop calls
            // do nothing and Initialize can set the scanner up again.
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        public override void Dispose(bool disposing)
        {
            // Dispose(false) releases nothing.
            if (disposing)
                Terminate();
        }
        /// <summary>
        /// Both properties return a new, empty dictionary on every read.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> AvailableDevices
        {
            get
            {
                return new Dictionary<string, string>();
            }
        }
        public override Dictionary<string, bool> SupportedDecoders
        {
            get
            {
                return new Dictionary<string, bool>();
            }
        }
        #endregion
    }
}
