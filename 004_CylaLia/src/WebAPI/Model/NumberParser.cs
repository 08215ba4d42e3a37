using System;
using System.Globalization;

namespace CylaLia.WebAPI.Model
{
    /// <summary>
    /// Reads numbers typed on the terminal, sent by a scale or stored as text in business data.
    /// </summary>
    public static class NumberParser
    {
        /// <summary>
        /// Both ',' and '.' are taken as the decimal separator, so "12,5" and "12.5" give 12.5
        /// whatever the current culture. Text that is not a number throws FormatException.
        /// </summary>
        public static double ParseToDouble(string value)
        {
            return Double.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
