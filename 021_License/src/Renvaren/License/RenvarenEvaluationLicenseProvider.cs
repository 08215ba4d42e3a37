using System;

namespace Renvaren.License
{
	/// <summary>
	/// Evaluation check of the license provider: the key is the evaluation start date that
	/// GetLicense records in the registry.
	/// </summary>
	internal partial class RenvarenEvaluationLicenseProvider
	{
		/// <summary>
		/// Checks that the evaluation period that starts on the date held by the key has begun and is not over.
		/// </summary>
		/// <param name="key">Base64 of day, month, year high byte, year low byte.</param>
		/// <param name="showMessage">Shows the evaluation message with the days left.</param>
		/// <param name="type">Type of the control that is being licensed.</param>
		/// <returns>true while the evaluation period lasts.</returns>
		protected bool IsKeyValid(string key, bool showMessage, Type type)
		{
			DateTime start;
			try
			{
				byte[] value = Convert.FromBase64String(key);
				if (value.Length != 4)
					return false;
				start = new DateTime((value[2] << 8) | value[3], value[1], value[0]);
			}
			catch (FormatException)
			{
				return false;
			}
			catch (ArgumentException)
			{
				return false;
			}
			int daysLeft = EVALUATION_PEDRIOD - (DateTime.Today - start).Days;
			if (daysLeft < 0 || start > DateTime.Today)
				return false;
			if (showMessage)
			{
				RenvarenLicenseMessage.ShowEvaluationMessage(type, String.Format(RenvarenLicenseMessage.MsgEvalExpiration, daysLeft));
			}
			return true;
		}
	}
}
