using System;using CylaLia.NewWebAPI;namespace CylaLia.Client.Logic.CF
{
    /// <summary>
    /// Class provides mobile application configuration
    /// </summary>
    public class Consts
    {
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ServerAddressKey = "serverAddress";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string BuiltInScannerKey = "builtinScanner";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleComPort = "scaleComPort";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleBaundRate = "scaleBaundRate";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleParity = "scaleParity";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleStopBits = "scaleStopBits";
        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleDataBits = "scaleDataBits";

        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string PrinterAddress = "printerAddress";

        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleType = "scaleType";

        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string UILanguage = "uiLanguage";


        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string DefaultLplWhs = "defaultLplWhs";


        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string DefaultContainersWhs = "defaultContainersWhs";


        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScaleConnected = "scale";


        /// <summary>
        /// Configuration file key
        /// </summary>
        public const string ScannerPort = "scannerPort";
    }
}
