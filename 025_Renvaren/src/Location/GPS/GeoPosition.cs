/*
 * Extends a GeoPoint with a timestamp, altitude, accuracies, speed and course for a single
 * position fix, and can be built from a System.Device.Location reading. Setters reject negative
 * speed and accuracy and a course outside 0 to 360, while NaN passes every check because
 * comparisons with NaN are false; the constructors use NaN to mark values as unknown. Equality and
 * hashing use only the base point, Altitude and TimeStamp.
 */
using System;
using System.Linq;

namespace Renvaren.Location.GPS
{
	public class GeoPosition : GeoPoint, IEquatable<GeoPosition>
	{
		private double course;
		private double speed;
		private double horizontalAccuracy;
		private double verticalAccuracy;

		public DateTime TimeStamp { get; set; }
		public double Altitude { get; set; }
		public double Course
		{
			get { return course; }
			set
			{
				if (value < 0 || value > 360)
				{
					throw new ArgumentOutOfRangeException("Course", "The value of the parameter must be from 0.0 to 360.0.");
				}
				course = value;
			}
		}
		public double Speed
		{
			get { return speed; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Speed", "The value of the parameter must be greater than or equal to zero.");
				}
				speed = value;
			}
		}
		public double HorizontalAccuracy
		{
			get { return horizontalAccuracy; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("HorizontalAccuracy", "The value of the property must be greater than or equal to zero.");
				}
				// A zero accuracy is stored as NaN, the same marker the constructors use for an
				// unknown value.
				horizontalAccuracy = value == 0 ? Double.NaN : value;
			}
		}
		public double VerticalAccuracy
		{
			get { return verticalAccuracy; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("VerticalAccuracy", "The value of the parameter must be greater than or equal to zero.");
				}
				verticalAccuracy = value == 0 ? Double.NaN : value;
			}
		}
		public GeoPosition()
		{
			// Without arguments the timestamp is the local current time and every coordinate and
			// measurement is NaN.
			TimeStamp = DateTime.Now;
			Latitude = Double.NaN;
			Longitude = Double.NaN;
			Altitude = Double.NaN;
			HorizontalAccuracy = Double.NaN;
			VerticalAccuracy = Double.NaN;
			Speed = Double.NaN;
			Course = Double.NaN;
		}
		public GeoPosition(DateTime timeStamp, double latitude, double longitude)
		{
			TimeStamp = timeStamp;
			Latitude = latitude;
			Longitude = longitude;
			Altitude = Double.NaN;
			HorizontalAccuracy = Double.NaN;
			VerticalAccuracy = Double.NaN;
			Speed = Double.NaN;
			Course = Double.NaN;
		}
		public GeoPosition(DateTime timeStamp, GeoPoint p)
		{
			TimeStamp = timeStamp;
			Latitude = p.Latitude;
			Longitude = p.Longitude;
			Altitude = Double.NaN;
			HorizontalAccuracy = Double.NaN;
			VerticalAccuracy = Double.NaN;
			Speed = Double.NaN;
			Course = Double.NaN;
		}
		public GeoPosition(DateTime timeStamp, double latitude, double longitude, double altitude)
		{
			TimeStamp = timeStamp;
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
			HorizontalAccuracy = Double.NaN;
			VerticalAccuracy = Double.NaN;
			Speed = Double.NaN;
			Course = Double.NaN;
		}
		public GeoPosition(DateTime timeStamp, double latitude, double longitude, double altitude, double horizontalAccuracy, double verticalAccuracy, double speed, double course)
		{
			TimeStamp = timeStamp;
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
			HorizontalAccuracy = horizontalAccuracy;
			VerticalAccuracy = verticalAccuracy;
			Speed = speed;
			Course = course;
		}
		/// <summary>
		/// Values go through the same setters, so the range checks apply and a zero accuracy
		/// becomes NaN.
		/// </summary>
		public GeoPosition(System.Device.Location.GeoPosition<System.Device.Location.GeoCoordinate> pos)
		{
			var c = pos.Location;
			TimeStamp = pos.Timestamp.DateTime;
			Latitude = c.Latitude;
			Longitude = c.Longitude;
			Altitude = c.Altitude;
			HorizontalAccuracy = c.HorizontalAccuracy;
			VerticalAccuracy = c.VerticalAccuracy;
			Speed = c.Speed;
			Course = c.Course;
		}

		/// <summary>
		/// Course, speed and accuracies do not take part in the comparison.
		/// </summary>
		public bool Equals(GeoPosition other)
		{
			if (!base.Equals((GeoPoint)other) || this.Altitude != other.Altitude)
				return false;

			return this.TimeStamp.Equals(other.TimeStamp);
		}

		public override bool Equals(Object obj)
		{
			// Objects that are not positions fall back to GeoPoint's comparison.
			if (obj is GeoPosition)
				return this.Equals(obj as GeoPosition);
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Mixes the same three parts that Equals compares, with a factor of 23 between them.
			return ((base.GetHashCode() * 23 + this.Altitude.GetHashCode()) * 23 + this.TimeStamp.GetHashCode());
		}
	}
}
