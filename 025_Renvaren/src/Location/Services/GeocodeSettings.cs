namespace Renvaren.Location.Services
{
	/// <summary>Specifies provider to be used.</summary>
	public enum eServiceProvider
	{ 
		/// <summary>Auto</summary>
		Auto,
		/// <summary>Google</summary>
		Google,
		/// <summary>Microsoft®</summary>
		Bing
	}

	/// <summary>Contains name and credentials of default service to be used.</summary>
	public class ServiceSettings
	{
		/// <summary>
		/// Created lazily and without locking, so concurrent first access from several threads can
		/// create more than one instance.
		/// </summary>
		static ServiceSettings _Instance;

		internal ServiceSettings()
		{ }

		/// <summary>Preferred language.</summary>
		public string Language;
		/// <summary>Bing API key.</summary>
		public string BingApiKey;
		/// <summary>Google API key.</summary>
		public string GoogleApiKey;
		/// <summary>Specification of available services.</summary>
		public eServiceProvider DefaultProvider = eServiceProvider.Bing;
		/// <summary>Provided UnitSystem</summary>
		public eUnitSystems DefaultUnitSystem;

		/// <summary>Gets the singleton of default service settings</summary>
		static public ServiceSettings Instance
		{
			get
			{
				if (_Instance == null)
					return _Instance = new ServiceSettings();
				return _Instance;
			}
		}
	}
}
