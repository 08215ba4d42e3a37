using System.Xml.Serialization;

namespace Renvaren.Location.Services.Internals.Google
{
	/// <summary>
	/// Represents a single geographical point at a given latitude and longitude.
	/// </summary>
	public class XMLGeoPoint
	{
        /// <summary>
        /// Underlying value for latitude.
        /// </summary>
        [XmlElement]
        public double lat { get; set; }

        /// <summary>
        /// Underlying value for longitude.
        /// </summary>
        [XmlElement]
        public double lng { get; set; }

        /// <summary>
        /// Returns the GeoPoint corresponding to this object.
        /// </summary>
        public GeoPoint GeoPoint
        {
            // A new GeoPoint is made on every read, so changes to it do not flow back into lat or
            // lng.
            get { return new GeoPoint(lat, lng); }
        }
    }

    /// <summary>
    /// Represents a latitude/longitude rectangle that defines a geographical area.
    /// </summary>
    public class XMLGeoArea
    {
        /// <summary>
        /// Gets the coordinate of the bottom left point of this <see cref="GeoArea"/>.
        /// </summary>
        [XmlElement]
        public XMLGeoPoint southwest { get; set; }

        /// <summary>
        /// Gets the coordinate of the top right point of this <see cref="GeoArea"/>.
        /// </summary>
        [XmlElement]
        public XMLGeoPoint northeast { get; set; }

        /// <summary>
        /// Returns the GeoArea coorespoing to this object.
        /// </summary>
        public GeoArea GeoArea
        {
            // Both corners must have been deserialized, otherwise this throws a
            // NullReferenceException.
            get { return new GeoArea(southwest.GeoPoint, northeast.GeoPoint); }
        }
    }
}
