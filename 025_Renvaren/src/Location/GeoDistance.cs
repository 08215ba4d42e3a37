using System;
using Renvaren.Location.Services;
namespace Renvaren.Location
{
    /// <summary>
    /// Value type holding a distance in metres as a double. Every other unit is derived from Meters
    /// on each read, so setting any unit property replaces the stored metres.
    /// </summary>
    public struct GeoDistance
    {
        /// <summary>
        /// Number of kilometers per meter
        /// </summary>
        public const double KilometersPerMeter = 0.001;
        /// <summary>
        /// Number of yards per meter
        /// </summary>
        public const double YardsPerMeter = 1.093613298337d;
        /// <summary>
        /// Number of feet per meter
        /// </summary>
        public const double FeetPerMeter = 3.2808399d;
        /// <summary>
        /// Number of miles per meter
        /// </summary>
        public const double MilesPerMeter = 0.000621371192d;
        /// <summary>
        /// Number of nautical miles per meter
        /// </summary>
        public const double NauticalMilesPerMeter = 0.000539956803d;

        private double _Meters;
        
        /// <summary>
        /// Distance (in meters)
        /// </summary>
        public double Meters
        {
            get { return _Meters; }
            set { _Meters = value; }
        }

        /// <summary>
        /// Distance (in kilometers)
        /// </summary>
        public double Kilometers
        {
            get { return _Meters * KilometersPerMeter; }
            // This setter truncates to whole metres, so 1.2345 km stores 1234 m.
            set { _Meters = (long)(value / KilometersPerMeter); }
        }

        /// <summary>
        /// Distance (in feet)
        /// </summary>
        public double Feet
        {
            get { return _Meters * FeetPerMeter; }
            set { _Meters = value / FeetPerMeter; }
        }

        /// <summary>
        /// Distance (in yards)
        /// </summary>
        public double Yards
        {
            get { return _Meters * YardsPerMeter; }
            set { _Meters = value / YardsPerMeter; }
        }

        /// <summary>
        /// Distance (in miles)
        /// </summary>
        public double Miles
        {
            get { return _Meters * MilesPerMeter; }
            set { _Meters = value / MilesPerMeter; }
        }

        /// <summary>
        /// Distance (in nautical miles)
        /// </summary>
        public double NauticalMiles
        {
            get { return _Meters *NauticalMilesPerMeter; }
            set { _Meters = value / NauticalMilesPerMeter; }
        }

        /// <summary>
        /// GeoDistance constructor
        /// </summary>
        /// <param name="meters">The default distance in meters</param>
        public GeoDistance(double meters)
        {
            _Meters = meters;
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        public GeoDistance(GeoDistance src)
        {
            _Meters = src.Meters;
        }
        /// <summary>
        /// Returns the distance of the two points
        /// </summary>
        /// <param name="p1">The first GeoPoint</param>
        /// <param name="p2">The second GeoPoint</param>
        public static GeoDistance PointDistance(GeoPoint p1, GeoPoint p2)
        {
            return p1.GetDistanceTo(p2);
        }
        /// <summary>
        /// The addition operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>Sum of the values of the two distances</returns>
        public static GeoDistance operator +(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._Meters + d2.Meters);
        }
        /// <summary>
        /// The subtraction operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>Difference of the values of the two distances</returns>
        public static GeoDistance operator -(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._Meters - d2.Meters);
        }

        /// <summary>
        /// The multiplication operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>Product of the values of the two distances</returns>
        public static GeoDistance operator *(GeoDistance d1, GeoDistance d2)
        {
            return new GeoDistance(d1._Meters * d2.Meters);
        }

        /// <summary>
        /// The division operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>Quotient of the values of the two distances</returns>
        public static GeoDistance operator /(GeoDistance d1, GeoDistance d2)
        {
            // Dividing by a zero distance follows double arithmetic: infinity, or NaN for 0 / 0,
            // with no exception.
            return new GeoDistance(d1._Meters / d2.Meters);
        }

        /// <summary>
        /// The less-than operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the first distance is less-than the second distance</returns>
        public static bool operator <(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters < d2.Meters;
        }

        /// <summary>
        /// The greater-than operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the first distance is greater-than the second distance</returns>
        public static bool operator >(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters > d2.Meters;
        }

        /// <summary>
        /// The less-than equal operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the first distance is less-than-or-equal to the second distance</returns>
        public static bool operator <=(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters <= d2.Meters;
        }

        /// <summary>
        /// The greater-than-or-equal-to operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the first distance is greater-than-or-equal to the second distance</returns>
        public static bool operator >=(GeoDistance d1, GeoDistance d2)
        {
            return d1.Meters >= d2.Meters;
        }

        /// <summary>
        /// The equal operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the first distance is equal to the second</returns>
        public static bool operator ==(GeoDistance d1, GeoDistance d2)
        {
            // Exact double comparison, so a NaN distance is unequal to every distance, itself
            // included.
            return d1.Meters == d2.Meters;
        }
        /// <summary>
        /// The not-equal operator
        /// </summary>
        /// <param name="d1">first GeoDistance</param>
        /// <param name="d2">second GeoDistance</param>
        /// <returns>If the two distances are not equal</returns>
        public static bool operator !=(GeoDistance d1, GeoDistance d2)
        {
            return !(d1.Meters == d2.Meters);
        }
        /// <summary>
        /// Returns the hash code of the distance
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            return _Meters.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Another GeoDistance equals this one only under the same exact metre test used by ==.
            if (obj is GeoDistance)
                return Meters == ((GeoDistance)obj).Meters;
            return base.Equals(obj);
        }

        /// <summary>
        /// The unit system comes from the shared ServiceSettings instance, so the same distance
        /// prints differently when that setting changes. Numbers are formatted in the current
        /// culture. Metric output switches to km at 1000 m, e.g. 1500 m prints "1.5 km".
        /// </summary>
        public override string ToString()
        {
            if (ServiceSettings.Instance.DefaultUnitSystem == eUnitSystems.Metric)
            {
                if (_Meters < 1000.0)
                    return String.Format("{0} m", Meters);
                else
                    return String.Format("{0} km", Kilometers);
            }
            else
            {
                // Imperial output switches from yards to miles at one mile, about 1609 m. For
                // example, 1000 m prints roughly 1093.61 yards.
                if (_Meters * MilesPerMeter < 1.0)
                    return String.Format("{0} yards", Yards);
                return String.Format("{0} miles", Miles);
            }
        }
    }
}
