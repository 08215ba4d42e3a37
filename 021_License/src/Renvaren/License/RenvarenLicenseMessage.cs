/*
 * Holds the strings used by the licensing classes and builds the two messages they show.
 * RenvarenLicenseException.Message calls GetNoLicense and then appends MsgEvalExpired. The
 * evaluation provider joins MsgKeyName with the assembly product name to get its per-user registry
 * key path.
 */
using System;
using System.Windows.Forms;

namespace Renvaren.License
{
	/// <summary>
	/// Holds no instance state, since every member is static.
	/// </summary>
	internal class RenvarenLicenseMessage
	{
		public RenvarenLicenseMessage()
		{
		}
		internal static string MsgPublicKey = "<RSAKeyValue><Modulus>6z93CGd8a+WuhPEbC8yGQc6bpfHc1kqEd3WxFlKlZ7AEWm922CfEvw7fMXXJSqVM+YgiFNhOIC8SeOVNrLplxSCt/wf9nxE5aZ3PlLyDDAX9neJmz1xi6/zO1XUouMAz+h00mMt4b8oJE2ToTSpVIi9Jy2Gl9fIl366sQWsdvyA1XOazE4gvnABi7Y0WWjwucXSrgfSnYfcvQJjcyDAm4973AZsmsjVNkEzimDpkK3TP9Ei084n6sGyFcYtYrgGEtGcufBgkolYDvtzIotY7mP7kOHp52LgN9QEF2WF7OARz8OhFUymvSdpRn29xHWVbH5xepiS7HiPY+gDgg9/nCEMJkiZ8XtLzk63p9xvWYZvG1uu8xAu2NFCUfEje479C8kM7Ae7W/cMlZevrfO8snltDpCMlhfrM4aZ6OOj3QO6MzDR/OB8gS7i7mddiFwFae6l6KIGxOxVU1ytGCStdnByCGMVC25WSKPVKLNdK3rghkNCynNim60stUe10Y2GQXiO1rz5jDqFZrWOzxuxRwhL7lyDyOzXoDq9DM7eY7acZ4TQ4JVYvaXu1QB+dn0e25XoGeeAV2gi44sbydMxR9GMl+evZZy0lu8sRNc7zfxh+gVTroj0mhh2+iRUGwGo+mUT+EHvX1Adk9lEuNXrd+iXQCPFrmpeVZ5d3rjhbIF8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		/// <summary>
		/// Location of the registry for development keys.
		/// </summary>
		internal static string MsgKeyName = @"Software\Renvaren\";
		internal static string MsgKeyNameMFT2010 = @"Renvaren MobileForms Toolkit 2010";

		/// <summary>
		/// Returns no-license message.
		/// </summary>
		/// <param name="evaluation">Indicates whether not finding license is caused by evaluation license expiration.</param>
		/// <returns></returns>
		public static string GetNoLicense(bool evaluation)
		{
			// In the evaluation case this returns an empty string, so the exception text is just
			// the base message plus MsgEvalExpired. Otherwise {0} takes the product key that
			// LicenseValidator reads from the native module when its type is first used.
			return evaluation ? "" : String.Format(MsgNoLicense, LicenseValidator.GetProductKey());
		}
		/// <summary>
		/// Shows evaluation message.
		/// </summary>
		/// <param name="type">Type of licensed object.</param>
		/// <param name="text">Message to show after the termsand conditions.</param>
		public static void ShowEvaluationMessage(Type type, string text)
		{
			// {0} gets the short type name without the namespace, {1} gets the given text, and
			// MsgEvalVersion becomes the dialog caption.
			MessageBox.Show(String.Format(MsgEval, type.Name, text), MsgEvalVersion);
		}

		/// <summary>
		/// {0} is filled with the product key. The trailing blank lines separate this text from the
		/// expiry text appended after it.
		/// </summary>
		internal static string MsgNoLicense = "License key is invalid or not found.\n\nProduct Key: {0}\nYou can get license key from https://portal.vendor.example\n\n";
		internal static string MsgEvalExpired = "Evaluation version has expired. Designer will be disabled. Go to http://www.vendor.example/developer for more information about pricing and license policy.\n";
		/// <summary>
		/// {0} takes a count of days.
		/// </summary>
		internal static string MsgEvalExpiration = "Evaluation version will expire in {0} days. After this period, desginer will be disabled.\n";
		internal static string MsgEvalVersion = "Evaluation version";
		internal static string MsgEval = "This is the evaluation version of the Renvaren {0} control.\n\nUse of this product is limited to evaluation purposes.\n\nMore info at\nhttp://www.vendor.example/developer\n\n{1}\nCopyright (c) 2009-2010 Renvaren";
		internal static string MsgLicense = "Invalid License.";
		internal static string MsgRegistryNotFound = "Registry not found. Please reinstall {0}.";
		/// <summary>
		/// File names, unlike the product names below, which are used as display or registry names.
		/// </summary>
		internal static string MsgLicenseFile = @"Renvaren.lic";
		internal static string MsgLicenseFileMFTOld = @"RenvarenMFT.lic";
		internal static string MsgLicenseFileMapNavigation = @"RenvarenMapNav.lic";
		internal static string MsgProductMFT = "Renvaren MobileForms Toolkit - Windows Mobile";
		internal static string MsgProductMFT2010 = "MobileForms Toolkit";
		internal static string MsgProductMapNavigation = "Renvaren MapNavigation";
	}
}
