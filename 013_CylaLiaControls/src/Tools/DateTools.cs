/*
 * Builds one clone of the invariant culture on the first call and returns it from then on, so only
 * the first call's twoDigitYearMax counts; 0 keeps the default. With 2049, "49" reads as 2049 and
 * "50" as 1950.
 */
using System.Globalization;

namespace CylaLia.Controls.Tools
{
    public static class DateTools
    {
        private static CultureInfo _cultureInfo;

        public static CultureInfo GetCultureInfo(int twoDigitYearMax)
        {
            if (_cultureInfo != null)
                return _cultureInfo;
            _cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            if (twoDigitYearMax != 0)
                _cultureInfo.DateTimeFormat.Calendar.TwoDigitYearMax = twoDigitYearMax;
            return _cultureInfo;
        }
    }
}
