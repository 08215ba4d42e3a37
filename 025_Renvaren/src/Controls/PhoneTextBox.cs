using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace Renvaren.Controls
{
    /// <summary>
    /// a TextBox that allow the Colors to be changed when the control is disabled
    /// </summary>
    public class PhoneTextBox : TextBox
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PhoneTextBox()
        {
            // The template is found by this type. The Focused and Disabled brushes are never read
            // in this class, so they only take effect where that template binds them.
            DefaultStyleKey = typeof(PhoneTextBox);
        }

        /// <summary>
        /// Called before the GotFocus event occurs.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Runs after base handling so the focus work is done first. Typing then replaces the
            // whole text.
            base.SelectAll();
        }

		/// <summary>
		/// Gets or sets the Brush used to draw the background when the control has focus
		/// </summary>
		public Brush FocusedBackground { get { return (Brush)GetValue(FocusedBackgroundProperty); } set { SetValue(FocusedBackgroundProperty, value); } }
		/// <summary>
		/// FocusedBackground DependencyProperty
		/// </summary>
		public static readonly DependencyProperty FocusedBackgroundProperty =
			DependencyProperty.Register("FocusedBackground", typeof(Brush), typeof(PhoneTextBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the Border when the control has focus
		/// </summary>
		public Brush FocusedBorderBrush { get { return (Brush)GetValue(FocusedBorderBrushProperty); } set { SetValue(FocusedBorderBrushProperty, value); } }
		/// <summary>
		/// FocusedBorderBrush DependencyProperty
		/// </summary>
		public static readonly DependencyProperty FocusedBorderBrushProperty =
			DependencyProperty.Register("FocusedBorderBrush", typeof(Brush), typeof(PhoneTextBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the background when the control is disabled
		/// </summary>
		public Brush DisabledBackground { get { return (Brush)GetValue(DisabledBackgroundProperty); } set { SetValue(DisabledBackgroundProperty, value); } }
		/// <summary>
		/// DisabledBackground DependencyProperty
		/// </summary>
		public static readonly DependencyProperty DisabledBackgroundProperty =
			DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(PhoneTextBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the foreground when the control is disabled
		/// </summary>
		public Brush DisabledForeground { get { return (Brush)GetValue(DisabledForegroundProperty); } set { SetValue(DisabledForegroundProperty, value); } }
		/// <summary>
		/// DisabledForeground DependencyProperty
		/// </summary>
		public static readonly DependencyProperty DisabledForegroundProperty =
			DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(PhoneTextBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the Border when the control is disabled
		/// </summary>
		public Brush DisabledBorderBrush { get { return (Brush)GetValue(DisabledBorderBrushProperty); } set { SetValue(DisabledBorderBrushProperty, value); } }
		/// <summary>
		/// DisabledBorderBrush DependencyProperty
		/// </summary>
		public static readonly DependencyProperty DisabledBorderBrushProperty =
			DependencyProperty.Register("DisabledBorderBrush", typeof(Brush), typeof(PhoneTextBox), null);
    }
}
