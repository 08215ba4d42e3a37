/*
 * Maps a bound boolean to Visibility: Visible when it equals m_value, Collapsed otherwise. The
 * inverted subclass only sets m_value to false, so false shows the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Renvaren.Controls.Tools
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        internal bool m_value = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return m_value.Equals(value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible yields m_value and any other value yields its negation.
            return m_value == Visibility.Visible.Equals(value);
        }
    }

    // wrapped BooleanToVisibilityConverter for IsCollapsed
    public class InvertedBooleanToVisibilityConverter : BooleanToVisibilityConverter
    {
        public InvertedBooleanToVisibilityConverter()
        {
            m_value = false;
        }
    }
}
