using System.Xml.Serialization;

namespace Renvaren.Location.Services.Internals.Bing
{
    /// <summary>
    /// Holds the four edges as separate elements for serialization.
    /// </summary>
    public class XMLGeoArea
    {
		/// <summary>
		/// Southern latitude in degrees.
		/// </summary>
        [XmlElement]
        public double SouthLatitude { get; set; }

		/// <summary>
		/// Western longitude in degrees.
		/// </summary>
        [XmlElement]
        public double WestLongitude { get; set; }

        /// <summary>
		/// Northern latitude in degrees.
		/// </summary>
        [XmlElement]
        public double NorthLatitude { get; set; }

        /// <summary>
        /// Eastern longitude in degrees.
        /// </summary>
        [XmlElement]
        public double EastLongitude { get; set; }

        /// <summary>
        /// Get-only, so XmlSerializer skips it; each read builds a new GeoArea.
        /// </summary>
        public GeoArea GeoArea
        {
            get { return new GeoArea(SouthLatitude, WestLongitude, NorthLatitude, EastLongitude); }
        }
    }
}
