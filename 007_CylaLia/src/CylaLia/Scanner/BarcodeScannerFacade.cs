using System;
using PelvoTec;

namespace CylaLia.Scanner
{
    /// <summary>
    /// Gives the scanner of the vendor chosen in the settings ("Motorola", "Intermec" or "Omnii").
    /// </summary>
    public static class BarcodeScannerFacade
    {
        /// <summary>
        /// The scanner of the scannerVendor setting, not yet initialized; null when builtinScanner is
        /// off or no vendor is chosen.
        /// </summary>
        public static BarcodeScanner GetBarcodeScanner()
        {
            if (!ConfigurationManager.ScannerEnabled)
                return null;
            return GetBarcodeScanner(new ConfigurationManager().GetAppSetting("scannerVendor"), false);
        }

        /// <summary>
        /// A new scanner of the vendor, initialized when asked; null for "None" or an unknown vendor.
        /// </summary>
        public static BarcodeScanner GetBarcodeScanner(string vendor, bool initialize)
        {
            BarcodeScannerFactory factory;
            if ("Motorola".Equals(vendor, StringComparison.InvariantCultureIgnoreCase))
                factory = new CylaLia.Symbol.SymbolBarcodeScannerFactory();
            else if ("Intermec".Equals(vendor, StringComparison.InvariantCultureIgnoreCase))
                factory = new CylaLia.Intermec.IntermecBarcodeScannerFactory();
            else if ("Omnii".Equals(vendor, StringComparison.InvariantCultureIgnoreCase))
                factory = new CylaLia.Omnii.OmniiBarcodeScannerFactory();
            else
                return null;

            BarcodeScanner scanner = factory.GetBarcodeScanner();
            if (initialize)
                scanner.Initialize();
            return scanner;
        }
    }
}
