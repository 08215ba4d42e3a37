/*
 * Checks that GeoPoint parses "latitude N, longitude E" text, where a W suffix makes the longitude
 * negative. Of its three distance calls, GetDistanceTo(...).Meters equals GetDistanceInMeters, and
 * the static Distance equals that value rounded down to whole meters.
 */
using Renvaren.Location;
using Xunit;

namespace CylaLia.Tests
{
    public class LocationTests
    {
        [Fact]
        public void GeoPointParsesHemispheresAndMeasuresTheDistance()
        {
            var prague = new GeoPoint("50.08N, 14.42E");
            var vienna = new GeoPoint("48.21N, 16.37E");

            Assert.Equal(50.08, prague.Latitude, 6);
            Assert.Equal(14.42, prague.Longitude, 6);
            Assert.Equal(-3.25, new GeoPoint("12.5N 3.25W").Longitude, 6);
            Assert.InRange(prague.GetDistanceInMeters(vienna), 250000, 254000);
            Assert.Equal(prague.GetDistanceInMeters(vienna), prague.GetDistanceTo(vienna).Meters, 6);
            Assert.Equal(System.Math.Floor(prague.GetDistanceInMeters(vienna)), GeoPoint.Distance(prague, vienna).Meters);
        }
    }
}
