using System;
using System.Collections.Generic;
using System.Device.Location;

namespace Renvaren.Location.GPS
{
    /// <summary>
    /// Class for simplify GPS track logging.
    /// </summary>
    public partial class GpsTracking : IDisposable
    {
        GpsDevice _GPS;
        bool _DisposeGPS;
        List<GeoPosition> _Points;
        GeoPosition _LastPoint;
        /// <summary>
        /// By default a new point needs at least 10 s and 50 m from the last recorded one.
        /// </summary>
        TimeSpan _MinimalTimeDifference = new TimeSpan(0, 0, 10);
        GeoDistance _MinimalDistance = new GeoDistance(50);
        /// <summary>
        /// Squared ratio limit for the direction test. 1.05 squared is 1.1025, which RouteAccuracy
        /// reports as 0.95.
        /// </summary>
        double _SquareTolerance = Math.Pow(1.05, 2.0);

        /// <summary>
        /// Return the list of positions that form the GPS track.
        /// </summary>
        /// <value>The list of positions that form the GPS track.</value>
        public List<GeoPosition> TrackList
        {
            get { return _Points; }
        }

        /// <summary>
        /// Gets or sets the minimal time span between points in a track.
        /// </summary>
        /// <value>The minimal time difference.</value>
        public TimeSpan MinimalTimeDifference
        {
            get { return _MinimalTimeDifference; }
            set { _MinimalTimeDifference = value; }
        }

        /// <summary>
        /// Gets or sets the minimal distance between consecutive points in a track. 
        /// </summary>
        /// <value>The minimal distance between points.</value>
        /// <exception cref="ArgumentException">Throws when set distance is less than 1m.</exception>
        public GeoDistance MinimalDistance
        {
            get { return _MinimalDistance; }
            set
            {
                if (value.Meters < 1) throw new ArgumentException("MinimalDistance must be more than 1 meter.");
                _MinimalDistance = value;
            }
        }


        /// <summary>
        /// Gets or sets the route accuracy mapping from <see cref="_SquareTolerance"/> from to range 0.0 - 1.0.
        /// <para>Let P1,P2...,Pn are the recorded points, P0 is the last thrown away point, P0' is the last recorded point. 
        /// If the distance between points PnP'0 and P0'Pn+1 is less than <c>TrackingAccuracy</c> times longer than distance 
        /// Pn-1Pn+1 than this point is thrown away.</para>
        /// </summary>
        public double RouteAccuracy
        {
            // Maps accuracy a to the tolerance (2 - a) squared. 1.0 gives 1.0, which the direction
            // test can never fall below, and 0.0 gives 4.0.
            get { return 2.0 - Math.Sqrt(_SquareTolerance); }
            set
            {
                if (value < 0.0 || value > 1.0) throw new ArgumentException("RouteAccuracy must be a double between 0.0 and 1.0");
                _SquareTolerance = Math.Pow(2.0 - value, 2.0);
            }
        }

        /// <summary>
        /// Counts points dropped by the filters. Stop decrements it when it appends the last point.
        /// </summary>
        internal int ThrownPoints { get; private set; }

        /// <summary>
        /// Gets the polyline.
        /// </summary>
        /// <value>The polyline.</value>
        public GeoPolyline Polyline
        {
            // Encodes every recorded point. Before Start or after Dispose the list is null and the
            // polyline is empty.
            get { return new GeoPolyline(_Points != null ? GeoPolyline.EncodePoints(_Points) : string.Empty); }
        }

        /// <summary>
        /// Occurs when the status of the GPS device is changed.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged
        {
            // Forwards to the device; subscribing after Dispose throws because _GPS is null.
            add { _GPS.StatusChanged += value; }
            remove { _GPS.StatusChanged -= value; }
        }

        /// <summary>
        /// Initializing all private paramaters.
        /// </summary>
        public GpsTracking()
        {
            // The device created here is owned and is disposed with this object.
            _DisposeGPS = true;
            _GPS = GpsDevice.Create();
            _GPS.PositionChanged += OnPositionChanged;
        }
        public GpsTracking(GpsDevice device, bool dispose)
        {
            // dispose tells whether this object owns the supplied device.
            _DisposeGPS = dispose;
            _GPS = device;
            _GPS.PositionChanged += OnPositionChanged;
        }

        public GpsTracking(GeoCoordinateWatcher watcher, bool dispose)
        {
            // The wrapper made here is always owned; dispose is passed on to GpsDevice.Create.
            _DisposeGPS = true;
            _GPS = GpsDevice.Create(watcher, dispose);
            _GPS.PositionChanged += OnPositionChanged;
        }

        ~GpsTracking()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_GPS != null)
            {
                // A device that is not owned is only detached, not disposed.
                _GPS.PositionChanged -= OnPositionChanged;
                if (_DisposeGPS) _GPS.Dispose(disposing);
                _GPS = null;
            }

            _Points = null;
        }

        /// <summary>
        /// Starts listening for GPS reports.
        /// </summary>
        public bool Start()
        {
            // Create point storage
            if (_Points == null)
            {
                // The list is created once, so a later Start keeps the existing track and
                // ThrownPoints.
                _Points = new List<GeoPosition>(256);
                ThrownPoints = 0;
            }

            return _GPS.Start();
        }

        /// <summary>
        /// Stops listening for GPS reports.
        /// </summary>
        public void Stop()
        {
            _GPS.Stop();

            // Add the last geo point even if there is not enough time or distance.
            if (_Points != null && _LastPoint != null)
            {
                int count;
                lock (_Points)
                {
                    count = _Points.Count;
                    if (count > 0 && _Points[count - 1] != _LastPoint)
                    {
                        ThrownPoints--;
                        _Points.Add(_LastPoint);
                        OnTrackListChanged();
                    }
                }
            }

            // Cleared so that a later Stop does not append a point from an earlier session.
            _LastPoint = null;
        }

        /// <summary>
        /// Clear GPS track list.
        /// </summary>
        public void Clear()
        {
            _Points.Clear();
        }
    }
}
