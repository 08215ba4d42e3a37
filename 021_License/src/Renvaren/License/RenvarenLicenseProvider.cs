using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Renvaren.License
{
	/// <summary>
	/// Renvaren Toolkit License Provider - default validation.
	/// </summary>
	internal partial class RenvarenEvaluationLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Saved license keys by type.
		/// </summary>
		private static readonly Hashtable SavedLicenseKeys = new Hashtable();

		/// <summary>
		/// Length of the evaluation period in days.
		/// </summary>
		private static int EVALUATION_PEDRIOD = 30;

		/// <summary>
		/// Set by the constructors: true here, false in the derived RenvarenLicenseProvider until
		/// the assembly configuration is "eval".
		/// </summary>
		protected bool IsEvaluation;

		#region Assembly and Property Information
		/// <summary>
		/// Gets saved license key for given type.
		/// </summary>
		/// <param name="type">Type of control that requests the licensing key.</param>
		/// <returns>License key used for validation.</returns>
		protected string GetSavedLicenseKey(Type type)
		{
			// The cache is static, so keys are shared by all provider instances and kept for the
			// life of the AppDomain.
			object result = null;

			result = SavedLicenseKeys[type];
			return (result == null) ? null : Convert.ToString(result);
		}

		/// <summary>
		/// Sets saved license key for given type.
		/// </summary>
		/// <param name="type">Type of control that requests the licensing key.</param>
		/// <param name="key">Licensing key.</param>
		protected void SetSavedLicenseKey(Type type, string key)
		{
			SavedLicenseKeys[type] = key;
		}

		/// <summary>
		/// Gathers assembly product information.
		/// </summary>
		/// <param name="type">Type of the control that is being licensed.</param>
		/// <param name="productName">Returns assembly product name.</param>
		/// <param name="produpelvoTec">Returns assembly product configuration, as set by separate attribute.
		/// If the configuration is not set, the value stays unchanged.</param>
		protected bool GetAssemblySettings(Type type, ref string productName,
			ref string produpelvoTec)
		{
			Type mainType = null;
			AssemblyConfigurationAttribute SetSavedLicenseKeyAssembly;
			AssemblyProductAttribute ProductAttribute;
			object scanAttribute;
			object[] assemlyAttributes;
			object[] attributeArray;
			bool processAttributes = false;
			Assembly mainAssembly = null;

			assemlyAttributes = null;
			attributeArray = null;
			scanAttribute = null;
			ProductAttribute = null;
			SetSavedLicenseKeyAssembly = null;
			mainType = null;
			while (type != null) 
			{
				// Walks the whole inheritance chain and keeps the last match, so the most basic
				// type under "Renvaren." decides which assembly is read.
				if (type.FullName.StartsWith("Renvaren.", StringComparison.OrdinalIgnoreCase)) mainType = type;
				type = type.BaseType;
			}
			if (mainType != null)
			{
				mainAssembly = mainType.Assembly;
				assemlyAttributes = mainAssembly.GetCustomAttributes(true);
				attributeArray = assemlyAttributes;
				foreach (object attributeItem in attributeArray) 
				{
					scanAttribute = attributeItem;
					ProductAttribute = scanAttribute as AssemblyProductAttribute;
					if (ProductAttribute != null) 
					{
						// If several product attributes are present, the last one read wins.
						productName = ProductAttribute.Product;
					}
					SetSavedLicenseKeyAssembly = scanAttribute as AssemblyConfigurationAttribute;
					if (SetSavedLicenseKeyAssembly != null) 
					{
						produpelvoTec = SetSavedLicenseKeyAssembly.Configuration;
					}
				}			
				// True only when an "Renvaren." type was found, even if it carried no product or
				// configuration attribute.
				processAttributes = true;
			}
			return processAttributes;
		}

		#endregion
		#region Constructor, Destructor

		/// <summary>
		/// Renvaren.License instance creation constructor.
		/// </summary>
		public RenvarenEvaluationLicenseProvider() 
		{
			IsEvaluation = true;
		}
		#endregion
		#region LicenseProvider Overrides
		
		/// <summary>
		/// License request method provides license key for the given control type as stored in given component.
		/// If it differs from preloaded value, it is validated again.
		/// </summary>
		/// <param name="context">License context that supports designtime and runtime licensing scenario.</param>
		/// <param name="type">Type of the license type, since the actual instance would result in the 
		/// <code>Microsoft.CompactFramework.Design.UnsafeComponent</code> type being used in C/F.</param>
		/// <param name="instance">Instance of the license type.</param>
		/// <param name="allowExceptions">Indicates legal exceptions and no-license cases.</param>
		/// <returns>The handle to the license.</returns>
		/// <filterpriority>2</filterpriority>
		public override System.ComponentModel.License GetLicense(LicenseContext context,
			Type type, object instance, bool allowExceptions)
		{
			Type mainType;
			RegistryKey key;
			string keyPath;
			byte[] InitValue = null;

			mainType = null;
			System.ComponentModel.License rv;
			string resultKey, savedKey;
			RenvarenLicense result = null;
			mainType = instance.GetType();
			result = null;
			string productName = null;
			string produpelvoTec = null;
			InitValue = null;
			resultKey = null;
			keyPath = null;
			key = null;
			InitValue = null;

			// determine assebly product name
			if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
			{
				if (mainType != null && string.Compare(mainType.FullName, "Microsoft.CompactFramework.Design.UnsafeComponent", true) == 0)
				{
					mainType = type;
				}
				productName = string.Empty;
				produpelvoTec = string.Empty;
				if (GetAssemblySettings(mainType, ref productName, ref produpelvoTec) == false)
				{
					// Types outside "Renvaren." get no license and no exception.
					rv = result;
				}
				else
				{
					// verify savedkey
					savedKey = GetSavedLicenseKey(mainType);
					if ((savedKey != null) && (IsKeyValid(savedKey, false, mainType)))
					{
						rv = new RenvarenLicense(savedKey);
					}
					else
					{
						resultKey = string.Empty;
						// The path is built from the assembly product name, so each product has
						// its own evaluation start date under HKCU.
						keyPath = string.Format("{0}{1}", RenvarenLicenseMessage.MsgKeyName, productName);
						key = Registry.CurrentUser.OpenSubKey(keyPath);
						if (key != null)
						{
							resultKey = System.Convert.ToString(key.GetValue(null));
						}
						// A missing or empty default value means the evaluation has not started
						// yet, so today is recorded as the start.
						if ((key == null) || (resultKey == null) || (resultKey == ""))
						{
							resultKey = string.Empty;
							key = Registry.CurrentUser.CreateSubKey(keyPath);
							if (key != null)
							{
								// Layout is day, month, year high byte, year low byte. For
								// example, 15 March 2010 gives bytes 15, 3, 7, 218, stored as
								// Base64.
								InitValue = new byte[4];
								InitValue[0] = Convert.ToByte(DateTime.Today.Day);
								InitValue[1] = Convert.ToByte(DateTime.Today.Month);
								InitValue[2] = Convert.ToByte(DateTime.Today.Year >> 8);
								InitValue[3] = Convert.ToByte(DateTime.Today.Year & 0xff);
								resultKey = Convert.ToBase64String(InitValue);
								key.SetValue(null, resultKey);
							}
						}
						// Only keys that pass are cached, so a failing evaluation is rechecked on
						// every request.
						if (IsKeyValid(resultKey, true, mainType))
						{
							SetSavedLicenseKey(mainType, resultKey);
							rv = new RenvarenLicense(resultKey);
						}
						else
						{
							if (allowExceptions)
							{
								// Thrown only when the caller allows exceptions; otherwise null is
								// returned.
								throw new RenvarenLicenseException(mainType, IsEvaluation);
							}
							rv = null;
						}
					}
				}
			}
			else
			{
				// Outside design time no check is made and null is returned.
				rv = result;
			}
			return rv;
		}
		#endregion
	}

	/// <summary>
	/// License provider that validates the product license key and falls back to
	/// the evaluation license scheme.
	/// </summary>
	internal class RenvarenLicenseProvider : RenvarenEvaluationLicenseProvider
	{
		/// <summary>
		/// Starts in full-license mode; GetLicense may switch it to evaluation.
		/// </summary>
		public RenvarenLicenseProvider() 
		{
			IsEvaluation = false;
		}

		/// <summary>
		/// License request method provides license key for the given control type as stored in given component.
		/// If it differs from preloaded value, it is validated again.
		/// </summary>
		/// <param name="context">License context that supports designtime and runtime licensing scenario.</param>
		/// <param name="type">Type of the license type, since the actual instance would result in the 
		/// <code>Microsoft.CompactFramework.Design.UnsafeComponent</code> type being used in C/F.</param>
		/// <param name="instance">Instance of the license type.</param>
		/// <param name="allowExceptions">Indicates legal exceptions and no-license cases.</param>
		/// <returns>The handle to the license.</returns>
		/// <filterpriority>2</filterpriority>
		public override System.ComponentModel.License GetLicense(LicenseContext context,
			Type type, object instance, bool allowExceptions)
		{
			Type mainType = null;

			System.ComponentModel.License result;
			string productName, produpelvoTec, savedKey;
			LicenseValidator LicenseValidatorInstance;
			string validatedKey;
			RenvarenLicense rv = null;
			productName = null;
			produpelvoTec = null;
			LicenseValidatorInstance = null;
			savedKey = null;
			mainType = instance.GetType();
			rv = null;

			if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
			{
				if (mainType != null && string.Compare(mainType.FullName, "Microsoft.CompactFramework.Design.UnsafeComponent", true) == 0)
				{
					mainType = type;
				}
				productName = string.Empty;
				produpelvoTec = string.Empty;
				if (GetAssemblySettings(mainType, ref productName, ref produpelvoTec) == false)
				{
					result = rv;
				}
				else
				{
					LicenseValidatorInstance = new LicenseValidator();
					savedKey = GetSavedLicenseKey(mainType);
					// A cached key is revalidated with the native check before it is reused.
					if (savedKey != null && LicenseValidatorInstance.IsKeyValid(productName, savedKey))
					{
						result = new RenvarenLicense(savedKey);
					}
					else
					{
						if (string.Compare(produpelvoTec, "eval", true) == 0)
						{
							// Once set, this flag stays true for the life of this provider
							// instance.
							IsEvaluation = true;
						}
						// In evaluation mode the native check is skipped; on native failure
						// (nonzero) the evaluation date scheme is the fallback.
						if (IsEvaluation || LicenseValidatorInstance.ValidateLicenseKey(productName) != 0)
						{
							result = base.GetLicense(context, type, instance, allowExceptions);
						}
						else
						{
							// Cached per control type, so later requests for that type only need
							// IsKeyValid.
							validatedKey = LicenseValidatorInstance.GetLicenseKey();
							SetSavedLicenseKey(mainType, validatedKey);
							result = new RenvarenLicense(validatedKey);
						}
					}
				}
			}
			else
			{
				// Outside design time this provider returns null and validates nothing.
				result = rv;
			}
			return result;
		}

	}	// RenvarenLicenseProvider

}	// Renvaren.License
