/*
 * A Grid carrying an extra double dependency property, AutoHeight, which defaults to 0.0. Its
 * change callback is empty, so a new value is stored and can be bound, but nothing here reacts to
 * it.
 */
using System.Windows;
using System.Windows.Controls;

using Renvaren.Controls.Internal;

namespace Renvaren.Controls.Internal
{
	public class AutoHeightGrid : Grid
    {
        public double AutoHeight
        {
            get
            {
                return (double)GetValue(AutoHeightProperty);
            }
            set
            {
                SetValue(AutoHeightProperty, value);
            }
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty AutoHeightProperty =
            DependencyProperty.Register("AutoHeight", typeof(double), typeof(AutoHeightGrid), new PropertyMetadata(0.0d, PropertyChanged));
    }
}
