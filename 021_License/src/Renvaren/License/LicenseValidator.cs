using Renvaren.License;
using Native = Module1;


namespace Renvaren.License
{
	/// <summary>
	/// Summary description for LicenseValidator.
	/// </summary>
	internal class LicenseValidator
	{
		#region Private members

		/// <summary>
		/// Filled once per AppDomain from native code, when the class is first used, and shared by
		/// every instance.
		/// </summary>
		private static string m_productCode = Native.GetProductKey();


		private string m_licenseKey;
		#endregion
		
		#region Constructors
		/// <summary>
		/// constructor.
		/// </summary>
		public LicenseValidator()
		{
			// Stays null until ValidateLicenseKey succeeds and fills it.
			this.m_licenseKey = null;
		}
		#endregion
		
		#region Public member functions
		/// <summary>
		/// Produces a license key for the given product.
		/// </summary>
		/// <param name="productName">Product name, such as "Renvaren MobileForms Toolkit"</param>
		/// <returns>0 : license key was sucessfully produced</returns>
		public int ValidateLicenseKey(string productName)
		{
			// The native call may write the produced key into m_licenseKey through the ref
			// argument; 0 means success.
			return (int)Native.ValidateLicenseKey(productName, ref m_licenseKey);
		}
		/// <summary>
		/// Verifies that the given license key is valid.
		/// This function is expected to be called at runtime.
		/// </summary>
		/// <param name="productName">Product name, such as "Renvaren MobileForms Toolkit"</param>
		/// <param name="licenseKey">Verified license key</param>
		/// <returns>true: license key is verified</returns>
		/// <returns>false: license key is not valid</returns>
		public bool IsKeyValid(string productName, string licenseKey)
		{
			// Checks a key obtained earlier, such as one cached by the provider, without producing
			// a new one.
			return Native.IsKeyValid(productName,licenseKey);
		}
		/// <summary>
		/// Returns produced license key.
		/// </summary>
		/// <returns></returns>
		public string GetLicenseKey()
		{
			// Returns null if ValidateLicenseKey has not yet produced a key on this instance.
			return m_licenseKey;
		}

		/// <summary>
		/// Return current product key.
		/// </summary>
		/// <returns></returns>
		public static string GetProductKey()
		{
			// Used in the no-license message so the user can quote this value when requesting a
			// key.
			return m_productCode;
		}

		#endregion

	}
}
