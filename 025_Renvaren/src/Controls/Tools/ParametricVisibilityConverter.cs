/*
 * Shows an element only when the bound value equals the converter parameter. If the plain
 * comparison fails, the parameter is converted to the value's type and compared again, so a string
 * from XAML can match an enum or a number. The conversion only works one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Renvaren.Controls.Tools
{
    public class ParametricVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool equals;
            // A null parameter matches only a null value.
            if (parameter == null)
            {
                equals = (value == null);
            }
            else
            {
                equals = parameter.Equals(value);
                if (!equals && value != null)  // "1".Equals(1) documented to be false
                {
                    try
                    {
                        // An enum value is parsed from its name, and any other type goes through
                        // ChangeType with the invariant culture, so parameter "1" becomes int 1
                        // for value 1. A parse or conversion that throws is swallowed, and equals
                        // stays false, so the element collapses.
                        parameter = (value is Enum && parameter is string)
                            ? Enum.Parse(value.GetType(), (string)parameter)
                            : System.Convert.ChangeType(parameter, value.GetType(), CultureInfo.InvariantCulture);
                        equals = parameter.Equals(value);
                    }
                    catch
                    {
                    }
                }
            }
            return equals ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ParametricVisibilityConverter is one-way only");
        }
    }
}
