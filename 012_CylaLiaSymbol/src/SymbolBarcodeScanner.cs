/*
 * Wraps a Symbol Barcode2 device behind the BarcodeScanner base class. Initialize creates the
 * device once and picks its port from the "scannerPort" app setting. When "scannerDecoders" is
 * set, it disables all decoders and uses reflection to re-enable each semicolon-separated name
 * that matches a supported decoder property. Start configures text output and the imager, enables
 * the device, attaches the scan handler once and arms a read. Each successful read is raised
 * through OnBarcodeScan and arms the next one, until Stop or Terminate disposes the device and
 * clears the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Symbol.Barcode2;
using CylaLia.Scanner;
using PelvoTec;
namespace CylaLia.Symbol
{
    public class SymbolBarcodeScanner : BarcodeScanner
    {
        global::Symbol.Barcode2.Barcode2 _scanner;
        /// <summary>
        /// Keeps repeated Start calls from subscribing the OnScan handler twice; Stop and Terminate
        /// reset it.
        /// </summary>
        bool _scanEventAttached = false;
        public override bool Initialize()
        {
            // Returns false when a device already exists, so a second call keeps the earlier port
            // and decoder settings.
            if (_scanner != null)
                return false;

            ConfigurationManager configManager = new ConfigurationManager();
            string scannerPort;
            scannerPort = configManager.GetAppSetting("scannerPort");
            // A missing or empty setting, or "Default" in any letter case, falls back to the
            // parameterless constructor.
            if (!string.IsNullOrEmpty(scannerPort) && !scannerPort.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                _scanner = new global::Symbol.Barcode2.Barcode2(scannerPort);
            else
                _scanner = new global::Symbol.Barcode2.Barcode2();
            string decodersString;
            /* Turn off all decoders */
            decodersString = configManager.GetAppSetting("scannerDecoders");
            if (!string.IsNullOrEmpty(decodersString))
            {
                string[] decoders = decodersString.Split(';');
                Type decodersType;
                decodersType = _scanner.Config.Decoders.GetType();
                // Disabling everything before the loop means decoders not named in the list stay
                // off.
                _scanner.Config.Decoders.DisableAll();
                foreach (string currentDecoder in decoders)
                {
                    // Names must match a property of the Decoders object exactly; unknown names
                    // are skipped silently.
                    var currentDecoderProperty = decodersType.GetProperty(currentDecoder);
                    if (currentDecoderProperty != null)
                    {
                        object currentDecoderPropertyVal = currentDecoderProperty.GetValue(_scanner.Config.Decoders, null);
                        var currentDecoderType = currentDecoderProperty.PropertyType;
                        if (currentDecoderType != null)
                        {
                            var currentDecoderTypeSupportedProperty = currentDecoderType.GetProperty("IsSupported");
                            if (currentDecoderTypeSupportedProperty != null)
                            {
                                var isSupported = (bool)(currentDecoderTypeSupportedProperty.GetValue(currentDecoderPropertyVal, null));
                                if (isSupported)
                                {
                                    var currentDecoderTypeEnabledProperty = currentDecoderType.GetProperty("Enabled");
                                    if (currentDecoderTypeEnabledProperty != null)
                                        currentDecoderTypeEnabledProperty.SetValue(currentDecoderPropertyVal, true, null);
                                }
                            }
                        }
                    }
                }
                // Commits the whole batch of Enabled changes made in the loop with one call.
                _scanner.Config.Decoders.Set();
            }


            return true;
        }

        public override void Start()
        {
            // Start also works without Initialize, but then the default port is used and the
            // configured decoder list is never applied.
            if (_scanner == null)
                _scanner = new Barcode2();

            if (_scanner != null)
            {
                _scanner.Config.ScanDataSize = 256;
                _scanner.Config.Reader.ReaderSpecific.ImagerSpecific.PicklistMode = PICKLIST_MODE.HARDWARE;
                _scanner.Config.Reader.ReaderSpecific.ImagerSpecific.VFMode = VIEWFINDER_MODE.ON_CONTINUOUS;
                _scanner.Config.ScanDataFormat = ScanDataFormats.TEXT;
                if (!_scanner.IsEnabled)
                    _scanner.Enable();
                if (!_scanEventAttached)
                {
                    _scanner.OnScan += new Barcode2.OnScanHandler(_scanner_OnScan);
                    _scanEventAttached = true;
                }
            }
            // Cancelling first clears any read left pending, so the check below arms one fresh
            // read.
            _scanner.ScanCancel();
            if (!_scanner.IsScanPending)
                _scanner.Scan();

            


        }

        void _scanner_OnScan(ScanDataCollection scancollection)
        {
            // Only the first item of the collection is read; a failed result is dropped without
            // rearming, so scanning stays idle until Start runs again.
            ScanData scanData = scancollection.GetFirst;
            if (scanData.Result == Results.SUCCESS)
            {
                char[] barcode = new char[scanData.Length];
                for (int i = 0; i < scanData.Length; i++)
                    barcode[i] = (char)scanData.RawData[i];
                OnBarcodeScan(new BarcodeScannerEventArgs(barcode));
                // Rearming after the event has been raised gives continuous scanning.
                _scanner.Scan();
            }
        }

        public override void Stop()
        {
            if (_scanner != null)
            {

                _scanner.ScanCancel();
                _scanner.Disable();
                // A new delegate for the same method still removes the earlier subscription,
                // because delegates compare by target and method.
                _scanner.OnScan -= new Barcode2.OnScanHandler(_scanner_OnScan);
                _scanEventAttached = false;
                _scanner.Dispose();
                _scanner = null;
            }

        }

        /// <summary>
        /// Unlike Stop, this disposes the device without cancelling the read, disabling it or
        /// unsubscribing the handler.
        /// </summary>
        public override void Terminate()
        {
            if (_scanner != null)
            {
                _scanEventAttached = false;
                _scanner.Dispose();
                _scanner = null;
            }
        }

        public override Dictionary<string, string> AvailableDevices
        {
            get
            {
                Dictionary<string, string> devices = new Dictionary<string, string>();
                try
                {
                    // Any exception, including one from a duplicate DeviceName, is swallowed, and
                    // the entries added before it are returned.
                    foreach (Device el in Devices.SupportedDevices)
                        devices.Add(el.DeviceName, el.FriendlyName);
                }
                catch
                {

                }
                return devices;
            }
        }

        public override System.Collections.Generic.Dictionary<string, bool> SupportedDecoders
        {
            get
            {
                Dictionary<string, bool> retVal = new Dictionary<string, bool>();
                // Reading this property creates a default-port device when none exists, which
                // makes a later Initialize return false.
                if (_scanner == null)
                    _scanner = new Barcode2();
                var supported = _scanner.Config.Decoders.SupportedDecoders;
                var enabled = _scanner.Config.Decoders.EnabledDecoders.ToArray();
                List<string> enabledStr = new List<string>(enabled.Select(el => el.ToString()));
                foreach (var supportedDedoder in supported)
                {
                    string decoderName = supportedDedoder.ToString();
                    // Maps each supported decoder's name to whether the enabled list holds the
                    // same ToString text.
                    retVal[decoderName] = enabledStr.Contains(decoderName);
                   
                }
                return retVal;
            }
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
              // Only the disposing path releases the device.
              Terminate();
            }
        }
    }
}
