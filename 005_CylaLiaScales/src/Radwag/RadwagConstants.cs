using System.Text;

namespace CylaLia.Scales.Radwag
{
    /// <summary>
    /// Commands of the scale's text protocol; each is ASCII ended by CR LF.
    /// </summary>
    public static class RadwagConstants
    {
        /// <summary>
        /// Asks for the current mass; the reply is one "SI" frame.
        /// </summary>
        public static readonly byte[] GetStableWeightCommand = Encoding.ASCII.GetBytes("SI\r\n");

        /// <summary>
        /// Tares the scale; the reply is "T A" and then "T D", or an error line.
        /// </summary>
        public static readonly byte[] TareCommand = Encoding.ASCII.GetBytes("T\r\n");

        /// <summary>
        /// Asks for the stored tare; the reply is one "OT" frame.
        /// </summary>
        public static readonly byte[] TareValueCommand = Encoding.ASCII.GetBytes("OT\r\n");

        /// <summary>
        /// Zeroes the scale; the reply is "Z A" and then "Z D", or an error line.
        /// </summary>
        public static readonly byte[] ZeroingCommand = Encoding.ASCII.GetBytes("Z\r\n");

        /// <summary>
        /// Starts sending "SI" frames continuously; the reply is "C1 A".
        /// </summary>
        public static readonly byte[] ContinouesReading = Encoding.ASCII.GetBytes("C1\r\n");

        /// <summary>
        /// Stops the continuous frames; the reply is "C0 A".
        /// </summary>
        public static readonly byte[] DisableContinouesReading = Encoding.ASCII.GetBytes("C0\r\n");
    }
}
