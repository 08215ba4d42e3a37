using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Renvaren.Controls
{
	/// <summary>
	/// Detail item whose editor is a PhonePasswordBox; the caret brush, length limit, password text
	/// and mask character are exposed as dependency properties.
	/// </summary>
	public class DetailItemPasswordBox : DetailItem
	{
		public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register("CaretBrush", typeof(Brush), typeof(DetailItemPasswordBox), null);
		public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(DetailItemPasswordBox), new PropertyMetadata(0));
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(DetailItemPasswordBox), new PropertyMetadata(String.Empty));
		public static readonly DependencyProperty PasswordCharProperty = DependencyProperty.Register("PasswordChar", typeof(char), typeof(DetailItemPasswordBox), new PropertyMetadata('●'));

		public DetailItemPasswordBox() : base()
		{
			this.DefaultStyleKey = typeof (DetailItemPasswordBox);
		}

		protected override void OnConstructed()
		{
			// The editor may not be found, so the focus hook is attached only when it is.
			PhonePasswordBox control = EditorControl;
			if (control != null)
				control.GotFocus += new RoutedEventHandler(control_GotFocus);
			base.OnConstructed();
		}
		
		/// <summary>
		/// Focusing the box prepares the edit, calling the base version directly.
		/// </summary>
		private void control_GotFocus(object sender, RoutedEventArgs e)
		{
			base.OnPrepareEdit();
		}

		/// <summary> The control that writes the text. </summary>
		public PhonePasswordBox EditorControl
		{
			get { return (PhonePasswordBox)GetEditControl(typeof(PhonePasswordBox)); }
		}

		#region DependencyProperty setters and getters
		/// <summary> Brush that is used for the caret. </summary>
		public Brush CaretBrush
		{
			get { return (Brush)GetValue(CaretBrushProperty); }
			set { SetValue(CaretBrushProperty, value); }
		}

		/// <summary> The maximum number of characters the user can type in the text box control. </summary>
		public int MaxLength
		{
			get { return (int)GetValue(MaxLengthProperty); }
			set { SetValue(MaxLengthProperty, value); }
		}

		/// <summary> Output text. </summary>
		public string Password
		{
			get { return (string)GetValue(PasswordProperty); }
			set { SetValue(PasswordProperty, value); }
		}

		/// <summary> Masking string. Must contain 1 char string.</summary>
		public string MaskingChar
		{
			get { return PasswordChar.ToString(); }
			set
			{
				// "*" sets PasswordChar to '*'; "" or "ab" throws ArgumentException.
				if (value.Length != 1)
					throw new ArgumentException("String of length 1 expected");
				char[] chs = value.ToCharArray();
				char c = chs[0];
				PasswordChar = c;
			}
		}
		/// <summary> Char that will replace Text chars in EditMode. </summary>
		public char PasswordChar
		{
			get { return (char)GetValue(PasswordCharProperty); }
			set { SetValue(PasswordCharProperty, value); }
		}
		#endregion
	}
}
