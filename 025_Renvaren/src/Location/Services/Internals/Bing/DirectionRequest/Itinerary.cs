/*
 * Holds one itinerary item of a route read with XmlSerializer. Travel mode, icon type and compass
 * direction arrive as strings. Their public string properties turn known text into GeoRoute enums
 * kept in non-public properties, and give back the enum name when read. Distance, duration,
 * maneuver point and instruction are plain serialized values.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

namespace Renvaren.Location.Services.Internals.Bing.DirectionRequest
{
    public class Itinerary
    {
        /// <summary>
        /// Type of transportation used on this Leg. Valid values include "Driving" and "Walking".
        /// </summary>
	    internal Renvaren.Location.Services.GeoRoute.eTravelModes _TravelMode{ get; set; }

        /// <summary>
        /// Only this public string is serialized; the enum behind it is internal, so XmlSerializer
        /// skips it.
        /// </summary>
        [XmlElement("TravelMode")]
        public string TravelMode
        {
            get
            {
                // Returns the enum member name, so a new object reports the enum's default member
                // rather than an empty string.
                return _TravelMode.ToString();
            }
            set
            {
                // Matching is exact and case-sensitive: "driving" or any other text leaves the
                // previous mode in place.
                switch (value)
                {
                    case "Driving":
                        _TravelMode = Renvaren.Location.Services.GeoRoute.eTravelModes.Driving;
                        break;
                    case "Walking":
                        _TravelMode = Renvaren.Location.Services.GeoRoute.eTravelModes.Walking;
                        break;
                    default:
                        break;
                }
            }
        }


        internal Renvaren.Location.Services.GeoRoute.eIconType _IconType{ get; set; }

        [XmlElement]
        public string IconType
        {
            get
            {
                // Values read back match the accepted inputs, since each case maps to an enum
                // member of the same name.
                return _IconType.ToString();
            }
            set
            {
                // Eight spellings are recognised; unknown or null values are ignored without error
                // and keep the previous icon type.
                switch (value)
                {
                    case "Auto":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Auto;
                        break;
                    case "None":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.None;
                        break;
                    case "Airline":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Airline;
                        break;
                    case "Bus":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Bus;
                        break;
                    case "Ferry":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Ferry;
                        break;
                    case "Train":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Train;
                        break;
                    case "Walk":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Walk;
                        break;
                    case "Other":
                        _IconType = Renvaren.Location.Services.GeoRoute.eIconType.Other;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Total distance in miles or kilometers. (units based off of culture)
        /// </summary>
        [XmlElement]
        public double TravelDistance { get; set; }

        /// <summary>
        /// Total duration in seconds.
        /// </summary>
        [XmlElement]
        public long TravelDuration { get; set; }

        /// <summary>
        /// Coordinate of maneuver tip (the location of the arrow).
        /// </summary>
        [XmlElement]
        public XMLGeoPoint ManeuverPoint { get; set; }

        /// <summary>
        /// Describes what to do at this part of the route.
        /// </summary>
        [XmlElement]
        public string Instruction { get; set; }

        /// <summary>
        /// Private, unlike the other two enum holders, so it can only be reached through
        /// CompassDirection.
        /// </summary>
        private Renvaren.Location.Services.GeoRoute.eCompassDirection _CompassDirection { get; set; }

        /// <summary>
        /// Compass direction of the vector representing this leg. Valid values include 
        /// "north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest". 
        /// </summary>
        [XmlElement]
        public string CompassDirection
        {
            get
            {
                // Reads back the enum name rather than the input, so "northeast" comes back as
                // "NorthEast", and writing the object out produces the capitalised name.
                return _CompassDirection.ToString();
            }
            set
            {
                // Only the eight lower-case spellings match; any other text, capitalised names
                // included, keeps the previous direction.
                switch (value)
                {
                    case "north":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.North;
                        break;
                    case "northeast":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.NorthEast;
                        break;
                    case "east":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.East;
                        break;
                    case "southeast":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.SouthEast;
                        break;
                    case "south":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.South;
                        break;
                    case "west":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.West;
                        break;
                    case "southwest":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.SouthWest;
                        break;
                    case "northwest":
                        _CompassDirection = Renvaren.Location.Services.GeoRoute.eCompassDirection.NorthWest;
                        break;
                    default:
                        break;
                }
            }
        }

    }
}
