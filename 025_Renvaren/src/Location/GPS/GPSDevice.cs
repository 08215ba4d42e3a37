/*
 * Defines the common shape of a location source: callers start and stop it, read the last Position
 * and Status, subscribe to change events, or block until a location is reported. Concrete classes
 * call OnPositionChanged and OnStatusChanged to record new values and notify listeners. The static
 * Create methods build a WPGpsDevice over a GeoCoordinateWatcher. Disposal, whether explicit or
 * from the finalizer, stops the device at most once.
 */
using System;
using System.Device.Location;
using System.Threading;


namespace Renvaren.Location.GPS
{
    public abstract class GpsDevice : IDisposable
    {
        public GeoPosition Position { get; protected set; }
        public GeoPositionStatus Status { get; protected set; }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Stores the new value before raising the event, so handlers that read Position already
        /// see it.
        /// </summary>
        protected void OnPositionChanged(GeoPosition pos)
        {
            Position = pos;
            if (PositionChanged != null)
                PositionChanged(this, new PositionChangedEventArgs(pos));
        }
        protected void OnStatusChanged(GeoPositionStatus status)
        {
            Status = status;
            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(status));
        }

        protected bool Disposed = false;

        ~GpsDevice()
        {
            if (!Disposed)
                Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposed flag makes repeated calls no-ops, so Stop runs at most once per object.
        /// </summary>
        internal virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                Stop();
                Disposed = true;
            }
        }

        public abstract bool Start();
        public abstract void Stop();

        internal ManualResetEvent _LocationFoundEvent;

        /// <summary>
        /// Lazily creates an unsignaled event and waits up to timeout milliseconds. It returns true
        /// only if code in this assembly signals _LocationFoundEvent; Timeout.Infinite (-1) waits
        /// without limit.
        /// </summary>
        public bool WaitForLocation(int timeout)
        {
            if (_LocationFoundEvent == null)
                _LocationFoundEvent = new ManualResetEvent(false);
            return _LocationFoundEvent.WaitOne(timeout);
        }

        public static GpsDevice Create()
        {
            return new WPGpsDevice(new GeoCoordinateWatcher(), true);
        }

        public static GpsDevice Create(GeoPositionAccuracy accuracy, double movementTreshold)
        {
            GeoCoordinateWatcher watcher = new GeoCoordinateWatcher(accuracy);
            // NaN leaves the watcher's own default movement threshold in place.
            if(!Double.IsNaN(movementTreshold))
                watcher.MovementThreshold = movementTreshold;

            return new WPGpsDevice(watcher, true);
        }

        public static GpsDevice Create(GeoCoordinateWatcher watcher, bool dispose)
        {
            return new WPGpsDevice(watcher, dispose);
        }

    }

    public class PositionChangedEventArgs : EventArgs
    {
        public GeoPosition Position { get; private set; }


        internal PositionChangedEventArgs(GeoPosition position)
        {
            this.Position = position;
        }
    }

    public class StatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatus Status { get; private set; }

        internal StatusChangedEventArgs(GeoPositionStatus status)
        {
            this.Status = status;
        }
    }
}
