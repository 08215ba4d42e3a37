/*
 * Models a latitude/longitude point in degrees that can also be empty (NaN), and can be built from
 * numbers, another point, a GeoCoordinate or text such as "12°30'N, 5°15'W". The private Convert
 * parser turns text into signed decimal degrees and reports where it stopped, so the single-string
 * constructor can read latitude and then longitude from the same string. Distances come from the
 * haversine formula and are wrapped in GeoDistance, while Move shifts a point by meters. ToString
 * renders the point in a URL form, decimal degrees or several degree/minute/second layouts.
 */
using System;
using System.Globalization;
using Renvaren.Location.Services;

namespace Renvaren.Location
{
    public class GeoPoint : IEquatable<GeoPoint>
    {
        /// <summary>
        /// Only the parameterless constructor leaves these as NaN; NaN marks a point with no
        /// position, which IsValid reports.
        /// </summary>
        private double _Latitude;
        private double _Longitude;
        public double Latitude
        {
            get { return _Latitude; }
            set
            {
                // A NaN value passes this check, because every comparison with NaN is false.
                if (value > 90.0 || value < -90.0) throw new ArgumentOutOfRangeException("Latitude", "The value of the parameter must be from -90.0 to 90.0.");
                _Latitude = value;
            }
        }
        public double Longitude
        {
            get { return _Longitude; }
            set
            {
                if (value > 180.0 || value < -180.0) throw new ArgumentOutOfRangeException("Longitude", "The value of the parameter must be from -180.0 to 180.0.");
                _Longitude = value;
            }
        }
        public bool IsValid
        {
            get
            {
                return !Double.IsNaN(_Latitude) && !Double.IsNaN(_Longitude);
            }
        }

        /// <summary>
        /// A latitude of exactly 0 makes both NorthernHemisphere and SouthernHemisphere true;
        /// likewise longitude 0 for east and west.
        /// </summary>
        public bool NorthernHemisphere
        {
            get { return IsValid && _Latitude >= 0; }
        }
        public bool SouthernHemisphere
        {
            get { return IsValid && _Latitude <= 0; }
        }
        public bool EasternHemisphere
        {
            get { return IsValid && _Longitude >= 0; }
        }
        public bool WesternHemisphere
        {
            get { return IsValid && _Longitude <= 0; }
        }

        public GeoPoint()
        {
            _Latitude = Double.NaN;
            _Longitude = Double.NaN;
        }

        /// <summary>
        /// Goes through the setters, so the range checks run again; an empty source point copies
        /// its NaN values unchanged.
        /// </summary>
        public GeoPoint(GeoPoint p)
        {
            Latitude = p.Latitude;
            Longitude = p.Longitude;
        }

        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Each string is parsed on its own from index 0, and the end position Convert reports is
        /// ignored.
        /// </summary>
        public GeoPoint(string latitude, string longitude)
        {
            int iEnd;
            Latitude = Convert(latitude, 0, out iEnd);
            Longitude = Convert(longitude, 0, out iEnd);
        }

        /// <summary>
        /// Latitude is read first; a positive end index is where the longitude text begins. If the
        /// final parse found neither a delimiter nor any number, both coordinates are set to 0, so
        /// a string holding only "12.5" yields (0, 0).
        /// </summary>
        public GeoPoint(string str)
        {
            int iEnd;
            Latitude = Convert(str, 0, out iEnd);
            if (iEnd > 0)
            {
                Longitude = Convert(str, iEnd, out iEnd);
            }
            if (iEnd < 0)
            {
                Latitude = Longitude = 0;
            }
        }

        public GeoPoint(System.Device.Location.GeoCoordinate loc)
        {
            Latitude = loc.Latitude;
            Longitude = loc.Longitude;
        }

        #region IEquatable<GeoPoint> Members

        /// <summary>
        /// Two empty points count as equal, and an empty point never equals a valid one; valid
        /// points must match exactly in both coordinates.
        /// </summary>
        public bool Equals(GeoPoint p)
        {
            if (p == null) return false;
            if (!IsValid || !p.IsValid)
            {
                return !IsValid && !p.IsValid;
            }
            return p.Latitude == Latitude && p.Longitude == Longitude;
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Objects that are not GeoPoint fall back to reference equality from the base class.
            return (obj as GeoPoint != null && Equals(obj as GeoPoint)) || base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // magic numbers 391 and 23 - prime number hash
            // values are unimportant - what is IMPORTANT is that they are prime numbers
            int hash = 391;
            hash = (hash + Latitude.GetHashCode()) * 23;
            hash = hash + Longitude.GetHashCode();
            return hash;
        }

        public double GetDistanceInMeters(GeoPoint other)
        {
            return GetDistanceInMeters(other.Latitude, other.Longitude);
        }

        public double GetDistanceInMeters(double latitude, double longitude)
        {
            // Either point being empty makes the distance undefined, so it throws rather than
            // returning NaN.
            if (Double.IsNaN(Latitude) || Double.IsNaN(Longitude) || Double.IsNaN(latitude) || Double.IsNaN(longitude))
                throw new ArgumentException("latitude or longitude is not a number NaN");

            var dLat1Rad = Latitude * Math.PI / 180.0;
            var dLon1Rad = Longitude * Math.PI / 180.0;
            var dLat2Rad = latitude * Math.PI / 180.0;
            var dLon2Rad = longitude * Math.PI / 180.0;

            var dLonDeltaRad = (dLon2Rad - dLon1Rad);

            var dLatDeltaRad = (dLat2Rad - dLat1Rad);

            // Haversine formula on the degree values converted to radians; for two points one
            // degree of latitude apart on one meridian, c is about 0.0174533 radians, giving
            // roughly 111,291 m.
            var a =
                Math.Pow(Math.Sin(dLatDeltaRad / 2.0), 2.0) +
                (Math.Cos(dLat1Rad) * Math.Cos(dLat2Rad) *
                Math.Pow(Math.Sin(dLonDeltaRad / 2.0), 2.0));

            var c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            const double EARTH_RADIUS = 6376500.0;

            return EARTH_RADIUS * c;
        }

        public GeoPoint Move(double latitudeMovement, double longituteMovement)
        {
            // Latitude moves by a fixed meters-per-degree rate: 1000 m adds about 0.0090134
            // degrees; the result is clamped to the poles.
            var lat = Latitude + ((latitudeMovement / 39940652.65274004) * 360); // 39940652.65274004 meters for 360 degrees of latitude
            if (lat < -90)
            {
                lat = -90;
            }
            else if (lat > 90)
            {
                lat = 90;
            }
            // Meters per degree of longitude shrink with the cosine of latitude, so the midpoint
            // of the old and new latitude is used for that scale.
            var avgLat = (Latitude + lat) / 2.0;
            var lon = Longitude + ((longituteMovement / (40075016.68557849 * Math.Cos(avgLat * (Math.PI / 180)))) * 360); // +-40075016.68557849  meters differenece for +-180 (6378137.0 * 2 * Math.PI)
            // IEEERemainder brings the value into -180..180; the loops then keep it within that
            // range.
            lon = Math.IEEERemainder(lon, 360);
            while (lon > 180)
                lon -= 360;
            while (lon < -180)
                lon += 360;
            return new GeoPoint(lat, lon);
        }

        public GeoPoint Move(GeoDistance latitudeMovement, GeoDistance longituteMovement)
        {
            return Move(latitudeMovement.Meters, longituteMovement.Meters);
        }

        public GeoDistance GetDistanceTo(GeoPoint other)
        {
            return new GeoDistance(GetDistanceInMeters(other));
        }

        /// <summary>
        /// Sums each consecutive leg, so fewer than two points gives 0; the total is truncated to
        /// whole meters, e.g. legs of 100.6 m and 200.7 m give 301 m.
        /// </summary>
        public static GeoDistance Distance(params GeoPoint[] p)
        {
            double total = 0;
            for (int i = 0; i < p.Length - 1; i++)
            {
                total += p[i].GetDistanceInMeters(p[i + 1]);
            }
            return new GeoDistance((long)total);
        }

        public string ToString(eGPSFormat fmt, string delimiter)
        {
            // The URL form keeps the signs and uses the invariant culture, so a period is always
            // the decimal separator.
            if (fmt == eGPSFormat.URL)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
            }

            // Every other format shows absolute values with N/S and E/W letters; for example
            // (-33.9, 18.4) with "," gives "33.9S,18.4E".
            double lat = Latitude;
            double lon = Longitude;
            char latSign = 'N';
            char lonSign = 'E';
            if (lat < 0)
            {
                lat = -lat;
                latSign = 'S';
            }
            if (lon < 0)
            {
                lon = -lon;
                lonSign = 'W';
            }

            if (fmt == eGPSFormat.DecimalDegrees)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}{4}", lat, latSign, delimiter, lon, lonSign);
            }

            // Rounds to whole arc seconds; latitude 12.5 gives 45000 seconds, so 12 degrees,
            // (45000 - 43200) / 60 = 30 minutes and 45000 - 60 * 750 = 0 seconds.
            var lats = (int)(lat * 3600 + 0.5);
            var lons = (int)(lon * 3600 + 0.5);
            var ilatd = lats / 3600;
            var ilond = lons / 3600;

            if (fmt == eGPSFormat.GPS1)
            {
                // GPS1 and GPS2 show degrees plus decimal minutes built from the leftover seconds,
                // differing only in where the hemisphere letter goes.
                return String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}{3}{4} {5} {6}", latSign, ilatd, ((float)(lats - 3600 * ilatd) / 60d), delimiter, lonSign, ilond, (float)(lons - 3600 * ilond) / 60d);
            }
            if (fmt == eGPSFormat.GPS2)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0} {1}{2}{3}{4} {5}{6}", ilatd, ((float)(lats - 3600 * ilatd) / 60d), latSign, delimiter, ilond, ((float)(lons - 3600 * ilond) / 60d), lonSign);
            }
            if (fmt == eGPSFormat.DDMMSS1)
            {
                // The seconds part is the total seconds modulo 60, computed with integer division.
                return String.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}{3}{4}{5}:{6:00}:{7:00}{8}", ilatd, (lats - 3600 * ilatd) / 60, lats - 60 * (lats / 60), latSign, delimiter, ilond, (lons - 3600 * ilond) / 60, lons - 60 * (lons / 60), lonSign);
            }
            if (fmt == eGPSFormat.DDMMSS2)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}°{1:00}'{2:00}\"{3}{4}{5}°{6:00}'{7:00}\"{8}", ilatd, (lats - 3600 * ilatd) / 60, lats - 60 * (lats / 60), latSign, delimiter, ilond, (lons - 3600 * ilond) / 60, lons - 60 * (lons / 60), lonSign);
            }
            if (fmt == eGPSFormat.DDMMSS3)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}d {1:00}' {2:00}\" {3}{4}{5}° {6:00}' {7:00}\" {8}", ilatd, (lats - 3600 * ilatd) / 60, lats - 60 * (lats / 60), latSign, delimiter, ilond, (lons - 3600 * ilond) / 60, lons - 60 * (lons / 60), lonSign);
            }

            // Any format not handled above falls through to letter-first degrees, minutes and
            // seconds separated by spaces.
            return String.Format(CultureInfo.InvariantCulture, "{0}{1} {2:00} {3:00}{4}{5}{6} {7:00} {8:00}", latSign, ilatd, (lats - 3600 * ilatd) / 60, lats - 60 * (lats / 60), delimiter, lonSign, ilond, (lons - 3600 * ilond) / 60, lons - 60 * (lons / 60));
        }

        public override string ToString()
        {
            return ToString(eGPSFormat.DecimalDegrees, ",");
        }

        /// <summary>
        /// Reads one coordinate starting at iIndex and returns signed decimal degrees; iEnd
        /// receives the index just after the delimiter, the string length if the text ended after a
        /// number, or -1 if neither happened. For "12°30'N, 5°15'W" the first call returns 12.5 and
        /// stops after the comma; a second call from there returns -5.25.
        /// </summary>
        private double Convert(string str, int iIndex, out int iEnd)
        {
            // Converts a coordinate value from a string to Double.
            const char chMinusSign = '-';
            const char chPeriod = '.';
            const char chComma = ',';
            const char chSemicolon = ';';
            const char chSpace = ' ';
            const char chSingleQuotes = '\'';
            const char chDoublePrimes = '\"';

            const char charLetterBigW = 'W';
            const char charLetterBigS = 'S';
            const char charLetterBigN = 'N';
            const char charLetterBigE = 'E';

            const char charDegreesSymbol = '°';
            const char charLetterSmallD = 'd';

            int iSign = 1;
            int iCoords = 0;
            // Get the length of the string.
            int iLength = str.Length;
            // The array for the coordinate values.
            double[] dblCoords = new double[3];
            double dbl = 0.0;	// Holds the calculaten value.
            double dblValue = 0.0;	// Holds an entered value.
            char ch;	// handles single characters.
            char chHemisphere = chSpace;
            iEnd = -1;	// the return value.

            dblCoords[0] = dblCoords[1] = dblCoords[2] = 0.0;
            // Stops at the end of the text or as soon as a delimiter has set iEnd.
            while (iIndex < iLength && iEnd < 0)
            {
                ch = str[iIndex++];
                #region What's the character?
                // A number is a run of digits and periods; a minus sign is handled separately as a
                // character.
                if ((ch >= '0') && (ch <= '9'))
                {
                    // This is a number.
                    int iStart = iIndex - 1;

                    dblValue = 0;
                    while (iIndex < iLength)
                    {
                        ch = str[iIndex++];
                        if (((ch < '0') || (ch > '9')) && (ch != chPeriod))
                        {
                            iIndex--;
                            break;
                        }
                    }

                    string sValue = str.Substring(iStart, iIndex - iStart);

                    // A run that does not parse, such as "1.2.3", ends the method at once with 0
                    // and leaves iEnd as it was.
                    if (!double.TryParse(sValue, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out dblValue))
                        return 0;

                    // Numbers fill the degree, minute and second slots in order of appearance.
                    dblCoords[iCoords++] = dblValue;
                    if (iIndex == iLength)
                        iEnd = iLength;
                }
                else
                {
                    #region Handle characters.
                    // Unlisted characters are skipped. The degree, minute and second symbols store
                    // the last number into their own slot, overriding the order of appearance.
                    switch (ch)
                    {
                        default:
                            continue;
                        case chMinusSign:
                            iSign = -1;
                            break;
                        case charDegreesSymbol:
                        case charLetterSmallD:
                            dblCoords[0] = dblValue;
                            break;
                        case chSingleQuotes:
                            dblCoords[1] = dblValue;
                            break;
                        case chDoublePrimes:
                            dblCoords[2] = dblValue;
                            break;
                        // W and S flip the sign, so a minus sign together with S cancels out to a
                        // positive value.
                        case charLetterBigW:
                            chHemisphere = ch;
                            iSign *= -1;
                            break;
                        case charLetterBigS:
                            chHemisphere = ch;
                            iSign *= -1;
                            break;
                        case charLetterBigN:
                            chHemisphere = ch;
                            break;
                        case charLetterBigE:
                            chHemisphere = ch;
                            break;
                        // A space ends the value only after a hemisphere letter; earlier spaces
                        // just separate numbers.
                        case chSpace:
                            if (chHemisphere == chSpace)
                                continue;
                            iEnd = iIndex;
                            break;
                        case chComma:
                        case chSemicolon:
                            iEnd = iIndex;
                            break;
                    } // end of switch
                    #endregion
                }
                #endregion
            } // end of while loop
            // Reaching the end with at least one number also counts as a successful end.
            if (iIndex == iLength && iCoords > 0)
                iEnd = iIndex;

            // A lone number without a hemisphere letter is returned as is, ignoring any symbol
            // that placed it in another slot.
            if (iCoords == 1 && chHemisphere == chSpace)
                return iSign * dblValue;


            // Combines degrees, minutes and seconds: 12, 30, 0 gives 12 + 0.5 = 12.5.
            dbl = dblCoords[0] + (dblCoords[1] / 60) + (dblCoords[2] / 3600);
            dbl = iSign * dbl;
            return dbl;
        }
    }
}
