/*
 * Receives a latitude and longitude pair from XML and turns it into the library's GeoPoint.
 */
using System.Xml.Serialization;

namespace Renvaren.Location.Services.Internals.Bing
{
    public class XMLGeoPoint
    {
        /// <summary>
        /// Latitude in degrees.
        /// </summary>
        [XmlElement]
        public double Latitude
        {
            get;
            set;
        }

        /// <summary>
        /// Longitude in degrees.
        /// </summary>
        [XmlElement]
        public double Longitude
        {
            get;
            set;
        }

        public GeoPoint GeoPoint
        {
            // Builds a new GeoPoint on every read, so changes made to it don't reach Latitude or
            // Longitude.
            get { return new GeoPoint(Latitude, Longitude); }
        }
    }
}
