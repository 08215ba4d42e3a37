/*
 * Formats a bound value as text for one-way bindings: a string parameter is used as the format,
 * and any other parameter is cast to IFormattingProvider, which supplies both the text for null
 * and the format. A format without a brace is wrapped as one placeholder, so "N2" becomes
 * "{0:N2}"; ConvertBack returns null.
 */
using System;
using System.Windows.Data;

namespace Renvaren.Controls
{
	public class TextFormattingConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string format = parameter as string;
			if (format != null)
			{
				if (format.Length > 0 && format.IndexOf('{') < 0)
					format = "{0:" + format + "}";

				return string.Format(format, value);
			}
			else
			{
				IFormattingProvider provider = (IFormattingProvider)parameter;
				if (value == null)
					return provider.NullText ?? string.Empty;

				format = provider.FormatString;
				if (!string.IsNullOrEmpty(format))
				{
					if (format.Length > 0 && format.IndexOf('{') < 0)
						format = "{0:" + format + "}";

					return string.Format(culture, format, value);
				}
				else
					return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

		#endregion
	}

}
