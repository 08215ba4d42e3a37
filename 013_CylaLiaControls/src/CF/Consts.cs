/*
 * Constant string keys naming the stored settings: server address, built-in scanner and scanner
 * port, scale serial-port parameters and type, printer address, UI language and default
 * warehouses. Each constant is only a key name, so changing a value stops lookups from finding
 * data saved under the old key.
 */
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;

namespace CylaLia.Controls.CF
{
    /// <summary>
    /// Klucze służące do przechowywania informacji o ustawieniach oraz o wybranym provider
    /// </summary>
    public class Consts
    {
        public const string ServerAddressKey = "serverAddress";
        public const string BuiltInScannerKey = "builtinScanner";
        public const string ScaleComPort = "scaleComPort";
        public const string ScaleBaundRate = "scaleBaundRate";
        public const string ScaleParity = "scaleParity";
        public const string ScaleStopBits = "scaleStopBits";
        public const string ScaleDataBits = "scaleDataBits";
        public const string PrinterAddress = "printerAddress";
        public const string ScaleType = "scaleType";
        public const string UILanguage = "uiLanguage";
        public const string DefaultLplWhs = "defaultLplWhs";
        public const string DefaultContainersWhs = "defaultContainersWhs";
        /// <summary>
        /// The key text is "scale", not a form of the constant's name, so search for the value
        /// itself when tracing where it is used.
        /// </summary>
        public const string ScaleConnected = "scale";
        public const string ScannerPort = "scannerPort";
    }
}
