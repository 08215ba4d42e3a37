using System;
using System.ComponentModel;

namespace Renvaren.Location.Services.GeoCode
{
	/// <summary>
	/// Provides a simple Intellisense-friendly API you can use to obtain an address from a location
    /// or a location from an address.
	/// </summary>
	public class GeoCode
	{
		static GeoCode()
		{
			// The static constructor shows the evaluation message once per app domain, the first
			// time GeoCode is used.
			RenvarenLicenseMessage.ShowEvaluationMessage("GeoCode", null);
		}

		private eServiceProvider _Provider;
		/// <summary>
		/// The service provider.
		/// </summary>
        public eServiceProvider ServiceProvider
        {
			// ServiceDefault is worked out again on every read, so a later change to
			// ServiceSettings.DefaultProvider applies to existing instances too.
			get { return ((_Provider == eServiceProvider.ServiceDefault) ? ServiceSettings.Instance.DefaultProvider : _Provider); }
            set { _Provider = value; }
        }

        /// <summary>
        /// Starts an asynchronous operation to obtain an address from the specified location.
        /// </summary>
        /// <param name="location">Specifies a geographical location.</param>
        /// <param name="userState">User state which is passed to the result event.</param>
        public IAsyncServiceRequest GetAddressAsync(GeoPoint location, object userState)
        {
            Internals.GeoRequest request;
			switch (ServiceProvider)
			{
				case eServiceProvider.Google:
                request = new Internals.Google.Geocode(location, userState);
					break;
				case eServiceProvider.Bing:
                request = new Internals.Bing.Geocode(location, userState);
					break;
				default:
					throw new NotSupportedException("Specified ServiceProvider is not supported.");
			}
            
            // A handler is added for each request. Results from all requests come through the same
            // GetAddressCompleted event.
            request.Completed += OnGetAddressCompleted;
            return request.BeginGetResponse();
        }

        public event EventHandler<GetAddressCompletedEventArgs> GetAddressCompleted;
        protected void OnGetAddressCompleted(object sender, AsyncCompletedEventArgs args)
        {
            // The cast assumes the provider request raises GetAddressCompletedEventArgs. Any other
            // type throws an InvalidCastException here.
            if (GetAddressCompleted != null) GetAddressCompleted(this, (GetAddressCompletedEventArgs)args);
        }

        /// <summary>
        /// Starts an asynchronous operation to obtain a location from the specified address.
        /// </summary>
        /// <param name="address">Specifies a geographical address.</param>
        /// <param name="userState">User state which is passed to the result event.</param>
        public IAsyncServiceRequest GetLocationAsync(Address address, object userState)
        {
            Internals.GeoRequest request;
			switch (ServiceProvider)
			{
				case eServiceProvider.Google:
                request = new Internals.Google.Geocode(address, userState);
					break;
				case eServiceProvider.Bing:
                request = new Internals.Bing.Geocode(address, userState);
					break;
				default:
					throw new NotSupportedException("Specified ServiceProvider is not supported.");
			}
            request.Completed += OnGetLocationCompleted;
            return request.BeginGetResponse();
        }

        public event EventHandler<GetLocationCompletedEventArgs> GetLocationCompleted;
        protected void OnGetLocationCompleted(object sender, AsyncCompletedEventArgs args)
        {
            // The cast assumes the provider request raises GetLocationCompletedEventArgs.
            if (GetLocationCompleted != null) GetLocationCompleted(this, (GetLocationCompletedEventArgs)args);
        }
    }

    /// <summary>
    /// Provides data for the GetLocationCompleted event.
    /// </summary>
    public class GetLocationCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets location precision value of the geocoding result object.
        /// </summary>
        public eGeoPrecision LocationPrecision
        {
            get
            {
                // Reading a result after a failed request throws the stored error, wrapped in a
                // TargetInvocationException.
                base.RaiseExceptionIfNecessary();
                return _LocationPrecision;
            }
            internal set
            {
                _LocationPrecision = value;
            }
        }
        /// <summary>
        /// Unknown is the default until a provider fills in the precision.
        /// </summary>
        private eGeoPrecision _LocationPrecision = eGeoPrecision.Unknown;

        /// <summary>
        /// Gets view port of the geocoding result object.
        /// </summary>
        public GeoArea ViewPoint
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _ViewPoint;
            }
            internal set
            {
                _ViewPoint = value;
            }
        }
        private GeoArea _ViewPoint;

        /// <summary>
        /// Gets geographical location of the geocoding result object.
        /// </summary>
        public GeoPoint Location
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _Location;
            }
            internal set
            {
                _Location = value;
            }
        }
        private GeoPoint _Location;

        internal GetLocationCompletedEventArgs(GeoPoint location, Exception error, object userState)
			: base(error, false, userState)
			{
            // Only the location is set here. The precision and the viewport are filled in
            // afterwards through the internal setters.
            _Location = location;
		}
    }

    /// <summary>
    /// Provides data for the GetAddressCompleted event.
    /// </summary>
    public class GetAddressCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Gets location precision value of the geocoding result object.
        /// </summary>
        public eGeoPrecision LocationPrecision
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _LocationPrecision;
            }
            internal set
            {
                _LocationPrecision = value;
            }
        }
        private eGeoPrecision _LocationPrecision = eGeoPrecision.Unknown;

        /// <summary>
        /// Gets view port of the geocoding result object.
        /// </summary>
        public GeoArea ViewPoint
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _ViewPoint;
            }
            internal set
            {
                _ViewPoint = value;
            }
        }
        private GeoArea _ViewPoint;

        /// <summary>
        /// Gets formatted address of the geocoding result object.
        /// </summary>
        public string FormattedAddress
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _FormattedAddress;
            }
            internal set
            {
                _FormattedAddress = value;
            }
        }
        private string _FormattedAddress;

        /// <summary>
        /// Gets entity type associated with the geocoding result object.
        /// </summary>
        public string EntityType
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _EntityType;
            }
            internal set
            {
                _EntityType = value;
            }
        }
        private string _EntityType;

        /// <summary>
        /// Gets the address object of the geocoding result.
        /// </summary>
        public Address Address
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return _Address;
            }
            internal set
            {
                _Address = value;
            }
        }
        private Address _Address;

        internal GetAddressCompletedEventArgs(Address address, Exception error, object userState)
			: base(error, false, userState)
        {
            // Only the address is set here. The formatted address, entity type, precision and
            // viewport are filled in through the internal setters.
            _Address = address;
        }
    }
}
