using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Renvaren.Controls
{
	/// <summary>
	/// The editor for DetailItem with text content
	/// </summary>
	public class DetailItemTextBox : DetailItem
	{
		/// <summary>
		/// nothing
		/// </summary>
		public DetailItemTextBox()
		{
			DefaultStyleKey = typeof(DetailItemTextBox);
			// TextWrapping follows AcceptsReturn through the converter: true gives Wrap, anything
			// else gives NoWrap. A local TextWrapping value replaces this binding.
			SetBinding(TextWrappingProperty, new Binding("AcceptsReturn") { Source = this, Converter = StaticTextWrappingConverter });
		}

		/// <summary>
		/// One converter instance is shared by every DetailItemTextBox, since it holds no state.
		/// </summary>
		static DetailItemTextBoxTextWrappingConverter StaticTextWrappingConverter = new DetailItemTextBoxTextWrappingConverter();


		/// <summary>
		/// Focus is hooked only when the template supplies a PhoneTextBox editor. Without one,
		/// OnPrepareEdit is not triggered from here.
		/// </summary>
		protected override void OnConstructed()
		{
			TextBox editor = this.EditorControl;
			if (editor != null)
			{
				editor.GotFocus += new RoutedEventHandler(DetailItemTextBox_GotFocus);
			}
			base.OnConstructed();
		}

		/// <summary>
		/// Runs on every focus, not only the first one.
		/// </summary>
		void DetailItemTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			this.OnPrepareEdit();
		}


		/// <summary>
		/// Gets the editor TextBox.
		/// </summary>
		public TextBox EditorControl { get { return (TextBox)GetEditControl(typeof(PhoneTextBox)); } }

		#region DependencyProperties

		/// <summary>
		/// AcceptsReturn Dependency Property
		/// </summary>
		public static readonly DependencyProperty AcceptsReturnProperty =
			DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(DetailItemTextBox), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets a Boolean value indicating whether the System.Windows.Controls.TextBox captures Return key keypress 
		/// AcceptsReturn Dependency Property
		/// </summary>
		public bool AcceptsReturn { get { return (bool)GetValue(AcceptsReturnProperty); } set { SetValue(AcceptsReturnProperty, value); } }


		/// <summary>
		/// TextWrapping Dependency Property
		/// </summary>
		public static readonly DependencyProperty TextWrappingProperty =
			DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(DetailItemTextBox), new PropertyMetadata(TextWrapping.NoWrap));

		/// <summary> 
		///  Gets or sets a value that indicates whether wrapping should occur for a TextBox. 
		/// </summary>
		public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }


		/// <summary>
		/// MaxLength Dependency Property
		/// </summary>
		public static readonly DependencyProperty MaxLengthProperty =
			DependencyProperty.Register("MaxLength", typeof(int), typeof(DetailItemTextBox), new PropertyMetadata(0));

		/// <summary>
		/// Gets or sets the maximum number of characters of text that the user can type or paste into the text editor case. 
		/// MaxLength Dependency Property
		/// </summary>
		public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }



		/// <summary>
		/// InputScope Dependency Property
		/// </summary>
		public static readonly DependencyProperty InputScopeProperty =
			DependencyProperty.Register("InputScope", typeof(InputScope), typeof(DetailItemTextBox), null);

		/// <summary>
		/// Gets or sets the InputScope that determines which Silverlight Input Method Editor (IME) to use when the user enters characters 
		/// InputScope Dependency Property
		/// </summary>
		public InputScope InputScope { get { return (InputScope)GetValue(InputScopeProperty); } set { SetValue(InputScopeProperty, value); } }
		#endregion
	}

	/// <summary>
	/// The value converter for DetailItemTextBox TextWrapping property.
	/// </summary>
	public class DetailItemTextBoxTextWrappingConverter : IValueConverter
	{
		/// <summary>
		/// Converts the boolean value to TextWrapping enumeration.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// true.Equals needs no unboxing cast, so a null or non-Boolean value yields NoWrap
			// instead of throwing.
			return (true.Equals(value)) ? TextWrapping.Wrap : TextWrapping.NoWrap;
		}

		/// <summary>
		/// Conversion back is not supported.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The constructor's binding is one-way by default, so it never calls this.
			throw new NotSupportedException("Conversion back not supported.");
		}
	}

}
