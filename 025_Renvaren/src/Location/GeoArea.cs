/*
 * Holds a latitude/longitude box as south-west and north-east corner points, with containment
 * tests, sizes in meters, a centre, growth to take in points or areas, and inflation by distances.
 * The box is valid only when both corners are valid: the size getters return zero for an invalid
 * box, while CenterPoint and InflateArea throw. NormalizeArea swaps coordinates so the south-west
 * corner holds the lower latitude and longitude, which the growth and inflation methods rely on.
 */
using System;
using System.Globalization;

namespace Renvaren.Location
{
	public class GeoArea
	{
		private const string _InvalidLimitsText = "The GeoArea object does not have a valid SouthWest or NorthEast limits.";
		public GeoPoint SouthWest { get; set; }
		public GeoPoint NorthEast { get; set; }

		public GeoArea()
		{
			SouthWest = new GeoPoint();
			NorthEast = new GeoPoint();
		}
		public GeoArea(double SouthLatitude, double WestLongitude, double NorthLatitude, double EastLongitude)
		{
			SouthWest = new GeoPoint(SouthLatitude, WestLongitude);
			NorthEast = new GeoPoint(NorthLatitude, EastLongitude);
		}
		/// <summary>
		/// New corner objects are created, so the later in-place edits of the corners leave the
		/// caller's points untouched.
		/// </summary>
		public GeoArea(GeoPoint southWest, GeoPoint northEast)
		{
			SouthWest = new GeoPoint(southWest);
			NorthEast = new GeoPoint(northEast);
		}
		public GeoArea(GeoArea b)
		{
			SouthWest = new GeoPoint(b.SouthWest);
			NorthEast = new GeoPoint(b.NorthEast);
		}

		public bool IsValid
		{
			get { return SouthWest.IsValid && NorthEast.IsValid; }
		}

		/// <summary>
		/// Bounds are inclusive, and both boxes are assumed to be normalized.
		/// </summary>
		public bool IsEnclosing(GeoArea a)
		{
			return a.SouthWest.Longitude >= this.SouthWest.Longitude && a.NorthEast.Longitude <= this.NorthEast.Longitude && a.SouthWest.Latitude >= this.SouthWest.Latitude && a.NorthEast.Latitude <= this.NorthEast.Latitude;
		}
		public bool IsEnclosing(GeoPoint p)
		{
			return p.Longitude >= this.SouthWest.Longitude && p.Longitude <= this.NorthEast.Longitude && p.Latitude >= this.SouthWest.Latitude && p.Latitude <= this.NorthEast.Latitude;
		}
		public GeoDistance Width
		{
			get
			{
				if (!this.IsValid)
				{
					return new GeoDistance(0);
				}
				else
				{
					// Measured along the middle latitude, since the east-west distance between two
					// longitudes shrinks toward the poles.
					double lat = (this.SouthWest.Latitude + this.NorthEast.Latitude) / 2;
					GeoPoint tmpSW = new GeoPoint(lat, this.SouthWest.Longitude);
					GeoPoint tmpNE = new GeoPoint(lat, this.NorthEast.Longitude);
					return GeoDistance.PointDistance(tmpSW, tmpNE);
				}
			}
		}
		public GeoDistance Height
		{
			get
			{
				if (!this.IsValid)
				{
					return new GeoDistance(0);
				}
				else
				{
					// Measured along the western edge from the south latitude to the north
					// latitude.
					return new GeoDistance(this.SouthWest.GetDistanceInMeters(this.NorthEast.Latitude, this.SouthWest.Longitude));
				}
			}
		}

		/// <summary>
		/// An invalid point is ignored. In an area with an invalid corner, that corner is replaced
		/// by the point, so the first point added to an empty area gives a zero-size box there.
		/// Example: longitudes 10 to 20 and a point at 25 move the east edge to 25.
		/// </summary>
		public void EnlargeArea(GeoPoint p)
		{
			if (!p.IsValid)
			{
				return;
			}

			if (!this.IsValid)
			{
				if (!this.SouthWest.IsValid)
				{
					this.SouthWest = new GeoPoint(p);
				}
				if (!this.NorthEast.IsValid)
				{
					this.NorthEast = new GeoPoint(p);
				}
				// With one corner taken from the point, the two corners may be the wrong way round
				// until normalized.
				this.NormalizeArea();
				return;
			}
			this.NormalizeArea();
			if (p.Longitude > this.NorthEast.Longitude)
				this.NorthEast.Longitude = p.Longitude;
			else
				if (p.Longitude < this.SouthWest.Longitude)
					this.SouthWest.Longitude = p.Longitude;

			if (p.Latitude > this.NorthEast.Latitude)
				this.NorthEast.Latitude = p.Latitude;
			else
				if (p.Latitude < this.SouthWest.Latitude)
					this.SouthWest.Latitude = p.Latitude;
		}

		public void EnlargeArea(GeoArea p)
		{
			if (p.IsValid)
			{
				this.EnlargeArea(p.SouthWest);
				// Taking in both corners covers the whole other box.
				this.EnlargeArea(p.NorthEast);
			}
		}

		public void NormalizeArea()
		{
			if (IsValid)
			{
				// Example: SouthWest latitude 50 and NorthEast latitude 40 are swapped to 40 and
				// 50; an invalid area is left unchanged.
				if (this.NorthEast.Latitude < this.SouthWest.Latitude)
				{
					double latmin = this.SouthWest.Latitude;
					this.SouthWest.Latitude = this.NorthEast.Latitude;
					this.NorthEast.Latitude = latmin;
				}
				if (this.NorthEast.Longitude < this.SouthWest.Longitude)
				{
					double lonmin = this.SouthWest.Longitude;
					this.SouthWest.Longitude = this.NorthEast.Longitude;
					this.NorthEast.Longitude = lonmin;
				}
			}
		}

		public GeoPoint CenterPoint
		{
			get
			{
				if (!IsValid)
				{
					throw new InvalidOperationException(GeoArea._InvalidLimitsText);
				}
				else
				{
					// Example: SouthWest (40, 10) and NorthEast (50, 20) give latitude 50 + (40 -
					// 50) / 2 = 45 and longitude 10 + (20 - 10) / 2 = 15.
					return new GeoPoint(this.NorthEast.Latitude + (this.SouthWest.Latitude - this.NorthEast.Latitude) / 2, this.SouthWest.Longitude + (this.NorthEast.Longitude - this.SouthWest.Longitude) / 2);
				}
			}
		}

		public void InflateArea(GeoDistance left, GeoDistance top, GeoDistance right, GeoDistance bottom)
		{
			if (!IsValid)
			{
				throw new InvalidOperationException(GeoArea._InvalidLimitsText);
			}
			else
			{
				// Normalizing first ensures each edge is pushed outward: NorthEast is moved by top
				// and right, SouthWest by the negated bottom and left.
				this.NormalizeArea();
				this.NorthEast = this.NorthEast.Move(top.Meters, right.Meters);
				this.SouthWest = this.SouthWest.Move(-bottom.Meters, -left.Meters);
			}
		}

		/// <summary>
		/// x is used for left and right, y for top and bottom.
		/// </summary>
		public void InflateArea(GeoDistance x, GeoDistance y)
		{
			InflateArea(x, y, x, y);
		}

		public void InflateArea(GeoDistance d)
		{
			InflateArea(d, d, d, d);
		}

		public override string ToString()
		{
			// Uses the invariant culture so the four numbers are always separated by commas,
			// south-west corner first.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0},{1}",SouthWest.ToString(eGPSFormat.URL,","), NorthEast.ToString(eGPSFormat.URL,","));		
		}

	}
}
