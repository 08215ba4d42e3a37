using System;
using System.Device.Location;

namespace Renvaren.Location.GPS
{
    /// <summary>
    /// Class for simplify GPS track logging.
    /// </summary>
    public partial class GpsTracking
    {
        /// <summary>
        /// Occurs after the <see cref="TrackList"/> is changed.
        /// </summary>
        public event EventHandler TrackListChanged;

        protected void OnTrackListChanged()
        {
            if (TrackListChanged != null) TrackListChanged(this, EventArgs.Empty);
        }

        private void OnPositionChanged(object sender, PositionChangedEventArgs e)
        {
            GeoPosition current = e.Position;


            // Add point to collection
            int count;
            lock (_Points)
            {
                count = _Points.Count;

                // Set last recorded point for the last point update.
                if (count >= 1)
                {
                    _LastPoint = _Points[count - 1];

                    // Time is checked before distance, and failing either test drops the point.
                    if (current.TimeStamp - _LastPoint.TimeStamp < _MinimalTimeDifference)
                    {
                        ThrownPoints++;
                        return;
                    }

                    if (current.GetDistanceInMeters(_LastPoint) < MinimalDistance.Meters)
                    {
                        ThrownPoints++;
                        return;
                    }

                    /*
                     * Pn-1, Pn : last recorded points
                     * Pn+1     : current point
                     * P0       : last thrown away points
                     * P0'      : last recorded point
                     */
                    if (count >= 2)
                    {
                        GeoPosition prev = _Points[count - 2];

                        // Squared distance, in degrees, from the second-to-last recorded point to
                        // the current one. Only its ratio to dAndP0 is used.
                        double dAndStoP = SquareDistance(current.Latitude - prev.Latitude, current.Longitude - prev.Longitude);

                        // Square of the path through the last recorded point, compared with the
                        // squared tolerance
                        double dAndP0 = Math.Pow(Math.Sqrt(SquareDistance(_LastPoint.Latitude - prev.Latitude, _LastPoint.Longitude - prev.Longitude))
                                            + Math.Sqrt(SquareDistance(_LastPoint.Latitude - current.Latitude, _LastPoint.Longitude - current.Longitude)), 2.0);

                        // The ratio is 1 when the three points lie on a straight line and grows as
                        // the turn at the last recorded point sharpens. The current point is
                        // dropped when the ratio lies in [1, tolerance). E.g. prev (0,0), last
                        // (0,1), current (0,2) give 4 / 4 = 1, which is dropped under the default
                        // 1.1025, while current (1,1) gives 4 / 2 = 2 and is kept. The zero check
                        // avoids dividing when current equals prev.
                        if (dAndStoP != 0 && dAndP0 >= dAndStoP && dAndP0 / dAndStoP < _SquareTolerance)
                        {
                            ThrownPoints++;
                            return;
                        }
                    }
                }

                _Points.Add(current);
            }

            OnTrackListChanged();
        }

        /// <summary>
        /// Returns the squared length of the vector (x, y).
        /// </summary>
        private double SquareDistance(double x, double y)
        {
            return x * x + y * y;
        }
    }
}
