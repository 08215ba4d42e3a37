using System;
using System.ComponentModel;

namespace Renvaren.License
{
	/// <summary>
	/// Licensing service exception.
	/// </summary>
	internal class RenvarenLicenseException : LicenseException
	{
		/// <summary>
		/// True when the failing provider was in evaluation mode; this decides whether the
		/// no-license text is included.
		/// </summary>
		private bool m_evaluation;

		/// <summary>
		/// Key dependent construction.
		/// </summary>
		/// <param name="type">License type.</param>
		public RenvarenLicenseException(Type type, bool evaluation) : base(type)
		{
			m_evaluation = evaluation;
		}

		public override string Message 
		{
			get 
			{
				// The evaluation-expired text is appended in both modes; the no-license and
				// product-key text appears only in non-evaluation mode.
				return base.Message + "\n" + RenvarenLicenseMessage.GetNoLicense(m_evaluation) + RenvarenLicenseMessage.MsgEvalExpired;
			}
		}
	}	// RenvarenLicenseException

}	// Renvaren.License
