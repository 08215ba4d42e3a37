/*
 * Returns a new, uninitialized SymbolBarcodeScanner on every GetBarcodeScanner call.
 */
using CylaLia.Scanner;

namespace CylaLia.Symbol
{
    public class SymbolBarcodeScannerFactory : BarcodeScannerFactory
    {
        public override BarcodeScanner GetBarcodeScanner()
        {
            return new SymbolBarcodeScanner();
        }
    }
}
