using System;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using System.Windows;
using Renvaren.Location.Services.GeoRoute;
using System.Windows.Media;
using System.Net;
using System.Windows.Media.Imaging;
using Renvaren.Location.Services.Internals;
using System.IO;
using Renvaren.Location.Services.Internals.Bing;
using Renvaren.Location.Services.Internals.Google;

namespace Renvaren.Location.Services.Map
{
    public class GeoMap
    {
        private eServiceProvider _Provider;

        static GeoMap()
        {
            RenvarenLicenseMessage.ShowEvaluationMessage("GeoMap", null);
        }

        /// <summary>
        /// Gets or sets the Provider which should be used for rendering this map or <see cref="eServiceProvider.Unknown"/> if default <see cref="ServiceSettings.DefaultProvider"/> provider should be used.
        /// </summary>
        public eServiceProvider ServiceProvider
        {
            get
            {
                // Unknown is resolved on every read, so maps left on Unknown follow later changes
                // to the default provider.
                if (_Provider == eServiceProvider.Unknown)
                    return ServiceSettings.Instance.DefaultProvider;
                return _Provider;
            }
            set
            {
                _Provider = value;
            }
        }

        /// <summary>
        /// Common map properties & appearance.
        /// </summary>
        public MapOptions Options
        {
            get
            {
                return _Options;
            }
            set
            {
                _Options = value;
            }
        }
        /// <summary>
        /// Field initializers run before the constructor bodies, so the constructors can set
        /// Center, Zoom or ViewPoint on this instance directly.
        /// </summary>
        private MapOptions _Options = new MapOptions(DefaultMapSize, eMapType.Roadmap);
        /// <summary>
        /// Collection of <see cref="GeoMapMarkers"/>
        /// </summary>
        public List<GeoMapMarkers> Markers
        {
            get;
            set;
        }
        private GeoMapPath _Path;

        /// <summary>
        /// Gets or sets <see cref="GeoMapPath"/> attributes
        /// </summary>
        public GeoMapPath Path
        {
            get
            {
                return _Path;
            }
            set
            {
                // The Bing check uses the provider in effect when the path is set. Changing
                // ServiceProvider afterwards does not recheck an existing path.
                if (ServiceProvider == eServiceProvider.Bing && !(value.Route is GeoRouteResult))
                    throw new ArgumentException("Bing service requires the GeoMapPath.Route property of type GeoRouteResult.");
                _Path = value;
            }
        }
        
        /// <summary>
        /// Creates a new map according to the specified center point and zoom level.
        /// </summary>
        /// <param name="center">Map center</param>
        /// <param name="zoom">Zoom level</param>
        public GeoMap(GeoPoint center, int zoom)
        {
            Options.Center = center;
            Options.Zoom = zoom;
        }
        /// <summary>
        /// Creates a new map according to the specified view point.
        /// </summary>
        /// <param name="viewpoint"></param>
        public GeoMap(GeoArea viewpoint)
        {
            Options.ViewPoint = viewpoint;
        }
        /// <summary>
        /// Creates a new map with the specified markers.
        /// </summary>
        /// <param name="m"></param>
        public GeoMap(params GeoMapMarkers[] m)
        {
            AddMarkers(m);
        }

        /// <summary>
        /// Add marker to map
        /// </summary>
        /// <param name="p"></param>
        public void AddMarkers(params GeoMapMarkers[] p)
        {
            // The list is created on first use, so Markers is null for maps built from a center or
            // a view area.
            if (Markers == null)
                Markers = new List<GeoMapMarkers>();
            Markers.AddRange(p);
        }

        /// <summary>
        /// Clear all markers in the map.
        /// </summary>
        public void EmptyMarkers()
        {
            // Markers becomes null rather than an empty list, and stays null until AddMarkers runs
            // again. The URL builders receive null in that case.
            Markers = null;
        }

        /// <summary>
        /// Sets the path from the specified <see cref="GeoRouteResult"/>.
        /// </summary>
        /// <param name="route">Route information.</param>
        /// <param name="col">Line color</param>
        /// <param name="fill">Fill color</param>
        /// <param name="weight">Line width</param>
        public void SetPath(GeoRouteResult route, Color col, Color fill, int weight)
        {
            Path = new GeoMapPath { Route = route, RouteColor = col, MapFill = fill, RouteWeight = weight };
        }
        /// <summary>
        /// Sets the attributes of the path from a sequence of points.
        /// </summary>
        /// <param name="path">Path control points.</param>
        /// <param name="col">Line color</param>
        /// <param name="fill">Fill color</param>
        /// <param name="weight">Line width</param>
        public void SetPath(GeoPolyline path, Color col, Color fill, int weight)
        {
            Path = new GeoMapPath { Route = path, RouteColor = col, MapFill = fill, RouteWeight = weight };
        }

        /// <summary>
        /// Gets an URL for the respective Static Map API
        /// </summary>
        public string URL
        {
            get
            {
                if (ServiceProvider == eServiceProvider.Bing)
                    return Internals.Bing.Map.GetUrl(Options, Markers, Path);
                else if (ServiceProvider == eServiceProvider.Google)
                    return Internals.Google.Map.GetUrl(Options, Markers, Path);
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Uses the root visual's size at the moment the map is created. Before a root visual
        /// exists, it falls back to 480 x 800.
        /// </summary>
        private static Size DefaultMapSize
        {
            get
            {
                if (Application.Current != null)
                    if (Application.Current.RootVisual != null)
                        return Application.Current.RootVisual.RenderSize;
                return new Size(480, 800);
            }
        }
        /// <summary>
        /// Displays the map using internet browser.
        /// </summary>
        public void ShowInBrowser()
        {
            WebBrowserTask task = new WebBrowserTask();
            task.URL = URL;
            task.Show();
        }

        /// <summary>
        /// Occurs when the download map operation completes.
        /// </summary>
        public event EventHandler<DownloadMapCompletedEventArgs> DownloadMapCompleted;
        /// <summary>
        /// Asynchronously downloads a map.
        /// </summary>
        /// <param name="userState"></param>
        /// <returns>A <see cref="IAsyncServiceRequest"/>  object that represents asynchronous request.</returns>
        public IAsyncServiceRequest DownloadMapAsync(object userState)
        {
            // URL throws NotSupportedException for providers other than Bing and Google, and that
            // reaches the caller before any request is made. A null or empty URL returns null and
            // raises no event.
            string url = this.URL;
            if (!string.IsNullOrEmpty(url))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                MapServiceRequest sr = new MapServiceRequest { Request = request, UserState = userState };
                // The MapServiceRequest is the async state, so the callback can see both the
                // Aborted flag and the caller's user state.
                request.BeginGetResponse(new AsyncCallback(OnGetResponse), sr);
                return sr;
            }
            return null;
        }

        /// <summary>
        /// Event handlers run first. After that, a GeoRequestSyncState passed as user state is
        /// signalled, so a caller waiting on it resumes only after the handlers return.
        /// </summary>
        protected void OnDownloadMapCompleted(DownloadMapCompletedEventArgs args)
        {
            if (DownloadMapCompleted != null)
                DownloadMapCompleted(this, args);
            if (args.UserState is GeoRequestSyncState)
                ((GeoRequestSyncState)args.UserState).SetCompleted(args);
        }

        /// <summary>
        /// Runs on the thread that delivers the web response, which is not the UI thread, so
        /// DownloadMapCompleted handlers must dispatch any UI work themselves.
        /// </summary>
        private void OnGetResponse(IAsyncResult ar)
        {
            MapServiceRequest request = (MapServiceRequest)ar.AsyncState;

            DownloadMapCompletedEventArgs newargs;
            MemoryStream image = null;
            try
            {
                // EndGetResponse throws when the request fails or was aborted; that lands in the
                // catch below, and the Aborted check at the end then suppresses the event.
                using (HttpWebResponse response = (HttpWebResponse)request.Request.EndGetResponse(ar))
                {
                    // If Abort was called after the response arrived, the body is not read and the
                    // args carry a null image.
                    if (!request.Aborted)
                        using (Stream s = response.GetResponseStream())
                        {
                            image = new MemoryStream();
                            // The body is copied into memory in 8 KB chunks so the image outlives
                            // the response, which is disposed when this using block ends.
                            byte[] data = new byte[8192];
                            int read;
                            while ((read = s.Read(data, 0, data.Length)) > 0)
                                image.Write(data, 0, read);
                            image.Position = 0;
                        }
                }
                newargs = new DownloadMapCompletedEventArgs(image, null, request.UserState);
            }
            catch (Exception err)
            {
                // A partly filled buffer is closed and dropped. The error is reported as
                // HTTP_REQUEST_FAILED with the original exception kept as the inner one.
                if (image != null)
                    image.Close();
                newargs = new DownloadMapCompletedEventArgs(null, new ServiceRequestException(err.Message, eServiceStatus.HTTP_REQUEST_FAILED, err), request.UserState);
            }
            // An aborted request never raises DownloadMapCompleted, whether it succeeded or
            // failed.
            if (!request.Aborted)
                OnDownloadMapCompleted(newargs);
        }

        /// <summary>
        /// Provides data to the map during construction of query string
        /// </summary>
        public class MapOptions
        {
            private eImgFormat _Format;
            /// <summary>
            /// Map image size
            /// </summary>
            public Size ImageSize
            {
                get;
                set;
            }
            private eMapType _MapType;
            private object _Center;

            /// <summary>
            /// Format of map image
            /// </summary>
            public eImgFormat Format
            {
                get
                {
                    return _Format;
                }
                set
                {
                    _Format = value;
                }
            }
            /// <summary>
            /// Type of map to be requested
            /// </summary>
            public eMapType MapType
            {
                get
                {
                    return _MapType;
                }
                set
                {
                    _MapType = value;
                }
            }
            /// <summary>
            /// Gets/Sets the center of the map
            /// </summary>
            public object Center
            {
                get
                {
                    return _Center;
                }
                set
                {
                    // Only GeoPoint or Address is accepted. Null is rejected too, because it is
                    // neither type.
                    if (value is GeoPoint || value is Address)
                        _Center = value;
                    else
                        throw new ArgumentException("Unsupported center type.");
                }
            }
            /// <summary>
            /// Gets/Sets the view point of the map. This decides the center of map and viewable land mass and thus eliminate the need for a center and zoom level parameter. 
            /// </summary>
            public GeoArea ViewPoint
            {
                get;
                set;
            }
            /// <summary>
            /// Zoom level of map.
            /// </summary>
            public int Zoom
            {
                get
                {
                    return _Zoom;
                }
                set
                {
                    _Zoom = value;
                }
            }
            /// <summary>
            /// Default zoom of 12 applies to maps built from a view area or from markers.
            /// </summary>
            private int _Zoom = 12;
            public MapOptions(Size img, eMapType type)
            {
                ImageSize = img;
                MapType = type;
            }
        }
        private class MapServiceRequest : IAsyncServiceRequest
        {
            public bool Aborted;
            public WebRequest Request;
            public object UserState;
            /// <summary>
            /// Returns the user state given to DownloadMapAsync.
            /// </summary>
            public object AsyncState
            {
                get
                {
                    return UserState;
                }
            }
            /// <summary>
            /// The flag is set before aborting, so a callback triggered by Abort already sees it
            /// and skips the event.
            /// </summary>
            public void Abort()
            {
                Aborted = true;
                if (Request != null)
                    Request.Abort();
            }
        }
    }

    /// <summary>
    /// Event arguments for <see cref="GeoMap.DownloadMapCompleted"/> event.
    /// </summary>
    public class DownloadMapCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private Stream _ImageStream;

        public Stream ImageStream
        {
            get
            {
                // When the download failed, this throws with the stored error instead of returning
                // a stream. Cancelled is always false here.
                base.RaiseExceptionIfNecessary();
                return _ImageStream;
            }
            internal set
            {
                _ImageStream = value;
            }
        }

        public ImageSource Image
        {
            get
            {
                Stream s = ImageStream;
                if (s == null)
                    return null;
                // BitmapImage is a UI object, so read Image on the UI thread. Each read decodes
                // the stream into a new bitmap.
                BitmapImage ret = new BitmapImage();
                ret.SetSource(s);
                return ret;
            }
        }

        internal DownloadMapCompletedEventArgs(Stream result, Exception error, object userState)
            : base(error, false, userState)
        {
            this._ImageStream = result;
        }
    }
}
