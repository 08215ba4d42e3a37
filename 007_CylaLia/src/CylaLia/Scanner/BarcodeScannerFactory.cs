namespace CylaLia.Scanner
{
    /// <summary>
    /// Creates the scanner of one vendor.
    /// </summary>
    public abstract class BarcodeScannerFactory
    {
        public abstract BarcodeScanner GetBarcodeScanner();
    }
}
