namespace CylaLia.Model.Scanner
{
    /// <summary>
    /// klasa z danymi ze skanera (CTScanner)
    /// </summary>
    public class ScannerData
    {
        /// <summary>
        /// konstruktor
        /// </summary>
        public ScannerData()
        {
            // ScannerValue starts empty rather than null, so readers can use it before any scan
            // arrives.
            ScannerValue = "";
        }

        /// <summary>
        /// ustawienie przez skaner
        /// </summary>
        public string ScannerValue { get; set; }
        /// <summary>
        /// b. raw
        /// </summary>
        public char[] RawData { get; set; }
        /// <summary>
        /// raw as string (valid/filled)
        /// </summary>
        public string RawDataString { get { if (RawData != null && RawData.Length > 0) return new string(RawData); else return ""; } }
        /// <summary>
        /// WMS transaction wp
        /// </summary>
        public int WMSTransaction { get; set; }
        /// <summary>
        /// WMS id forma
        /// </summary>
        public string WMSFormId { get; set; }
    }
}
