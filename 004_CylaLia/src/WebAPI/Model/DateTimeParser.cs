/*
 * Formats and parses dates with a separator the caller chooses: format strings are written with
 * '-', which is swapped for the separator on output and swapped back on input. Both parse
 * overloads swallow failures and return the OLE Automation base date instead.
 */
using System;
using System.Globalization;

namespace CylaLia.WebAPI.Model
{
    public static class DateTimeParser
    {
        public static string CTToString(this DateTime dateTime, string dateFormat, string dateSeparator, string timeFormat)
        {
            // Only the first character of dateSeparator is used, and every '-' in the output is
            // replaced, including one from a literal in the format.
            return dateTime.ToString(dateFormat + " " + timeFormat).Replace('-', dateSeparator.ToCharArray()[0]);
        }

        public static string CTToShortDateString(this DateTime dateTime, string dateFormat, string dateSeparator)
        {
            return dateTime.ToString(dateFormat).Replace('-', dateSeparator.ToCharArray()[0]);
        }

        public static DateTime CTParse(string s, string dateFormat, string dateSeparator, CultureInfo cultureinfo)
        {
            // This base date is returned for null, empty or unparsable input.
            DateTime dt = DateTime.FromOADate(0);
            try
            {
                if (!String.IsNullOrEmpty(s))
                {
                    dt = DateTime.ParseExact(s.Replace(dateSeparator, "-"), dateFormat, cultureinfo);
                }
            }
            catch (Exception)
            {
            }

            return dt;
        }

        public static DateTime CTParse(string s)
        {
            DateTime dt = DateTime.FromOADate(0);
            try
            {
                if (!String.IsNullOrEmpty(s))
                    dt = DateTime.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            return dt;
        }
    }
}
