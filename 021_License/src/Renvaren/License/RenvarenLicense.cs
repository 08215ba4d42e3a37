using System;
using System.ComponentModel;

namespace Renvaren.License
{
	/// <summary>
	/// License validation information.
	/// </summary>
	internal class RenvarenLicense : System.ComponentModel.License 
	{
		/// <summary>
		/// Key value.
		/// </summary>
		private string m_key;

		/// <summary>
		/// Key dependent construction.
		/// </summary>
		/// <param name="key">Validator key.</param>
		public RenvarenLicense(string key) 
		{
			m_key = key;
		}

		/// <summary>
		/// There are no resources to release; this exists for the Dispose(bool) pattern.
		/// </summary>
		private void ReleaseResources()
		{
		}

		/// <summary>
		/// Returns the key given at construction: a validated product key or the Base64 evaluation
		/// start date.
		/// </summary>
		public override string LicenseKey 
		{
			get 
			{
				return m_key;
			}
		}

		/// <summary>
		/// Dispose override Nothing to dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			// Releases only when called from Dispose(), not from a finalizer.
			if (disposing) 
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// Public form of disposal.
		/// </summary>
		public sealed override void Dispose() 
		{
			Dispose(true);
			// Nothing is left for a finalizer to do after an explicit dispose.
			GC.SuppressFinalize(this);
		}

	}	// RenvarenLicense

}	// Renvaren.License
