/*
 * XmlSerializer maps one itinerary detail element to plain properties. Unlike Itinerary,
 * ManeuverType stays raw text with no enum translation.
 */
using System.Windows;
using System.Xml.Serialization;

namespace Renvaren.Location.Services.Internals.Bing.DirectionRequest
{
    public class ItineraryDetail
    {
        [XmlElement]
        public int StartPathIndex { get; set; }

        [XmlElement]
        public int EndPathIndex { get; set; }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string ManeuverType { get; set; }

        [XmlElement]
        public int CompassDegrees { get; set; }
    }
}
