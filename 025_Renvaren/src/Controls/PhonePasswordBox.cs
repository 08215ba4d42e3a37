using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FontSource = System.Windows.Media.FontFamily;

namespace Renvaren.Controls
{
	/// <summary>
	/// Represents a control that allows users to enter a password. 
	/// </summary>
	[TemplatePart(Name = "DisabledBorder", Type = typeof(Border))]
	[TemplatePart(Name = "EnabledBorder", Type = typeof(Border))]
	[TemplatePart(Name = "ContentElement", Type = typeof(FrameworkElement))]
	public class PhonePasswordBox : Control
	{
		PasswordBox m_passwordBox;
		/// <summary>
		/// Holds a FontSource assigned before the template is applied. OnApplyTemplate moves it to
		/// the inner box and then clears it.
		/// </summary>
		FontSource m_delayedFontSource;

		public PhonePasswordBox()
		{
			this.DefaultStyleKey = typeof(PhonePasswordBox);
		}

		#region Public Interface

		/// <summary>
		/// CaretBrush Dependency Property
		/// </summary>
		public static readonly DependencyProperty CaretBrushProperty =
			DependencyProperty.Register("CaretBrush", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		///  Gets or sets the draw brush of the caret. Invalid in SL4 and Phone 8
		/// </summary>
		public Brush CaretBrush { get { return (Brush)GetValue(CaretBrushProperty); } set { SetValue(CaretBrushProperty, value); } }

		/// <summary>
		///  Gets or sets a native font that is used to display text in the control.  
		/// </summary>
		public FontSource FontSource
        {
            // Until the template is applied, this returns null even when a value is waiting in
            // m_delayedFontSource.
            get { return m_passwordBox == null ? null : m_passwordBox.FontFamily; }
            set
            {
                if (m_passwordBox != null)
                    m_passwordBox.FontFamily = value;
				else
					m_delayedFontSource = value;
            }
		}

		
		/// <summary>
		/// MaxLength Dependency Property
		/// </summary>
		public static readonly DependencyProperty MaxLengthProperty =
			DependencyProperty.Register("MaxLength", typeof(int), typeof(PhonePasswordBox), new PropertyMetadata(0));

		/// <summary>
		/// Gets or sets the maximum number of characters of text that the user can type into the text editor case
		/// </summary>
		public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }

				/// <summary>
		/// Password Dependency Property
		/// </summary>
		public static readonly DependencyProperty PasswordProperty =
			DependencyProperty.Register("Password", typeof(string), typeof(PhonePasswordBox), new PropertyMetadata(string.Empty, OnPasswordPropertyChanged));

		private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PhonePasswordBox box = (PhonePasswordBox)d;
			string value = (string)e.NewValue ?? string.Empty;
			if (box.m_passwordBox != null && box.m_passwordBox.Password != value)
				box.m_passwordBox.Password = value;
		}

		/// <summary>
		/// Gets or sets the current text block in the password box. 
		/// </summary>
		public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value); } }


		/// <summary>
		///  Gets or sets the character which masks the password string.
		/// </summary>
		public string MaskingChar
		{
			// MaskingChar and PasswordChar read and write the same PasswordCharProperty.
			get
			{
				char valueChar = (char)GetValue(PasswordCharProperty);
				return new string(valueChar, 1);
			}

			set
			{
				string str = value;

				// Only one-character strings are accepted; "" or "ab" throw.
				if (str.Length != 1)
				{
					throw new ArgumentException("String of length 1 expected");
				}

				char[] charArray = str.ToCharArray();
				
				char c = charArray[0];
				SetValue(PasswordCharProperty, c);
			}
		}

		/// <summary>
		/// PasswordChar Dependency Property
		/// </summary>
		public static readonly DependencyProperty PasswordCharProperty =
			DependencyProperty.Register("PasswordChar", typeof(char), typeof(PhonePasswordBox), new PropertyMetadata('●'));

		/// <summary>
		/// Gets or sets the character, which masks the password.
		/// </summary>
		public char PasswordChar { get { return (char)GetValue(PasswordCharProperty); } set { SetValue(PasswordCharProperty, value); } }

		/// <summary>
		/// SelectionBackground Dependency Property
		/// </summary>
		public static readonly DependencyProperty SelectionBackgroundProperty =
			DependencyProperty.Register("SelectionBackground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets or sets the drawing brush that is used to paint the background of selected text.
		/// </summary>
		public Brush SelectionBackground { get { return (Brush)GetValue(SelectionBackgroundProperty); } set { SetValue(SelectionBackgroundProperty, value); } }


		/// <summary>
		/// SelectionForeground Dependency Property
		/// </summary>
		public static readonly DependencyProperty SelectionForegroundProperty =
			DependencyProperty.Register("SelectionForeground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		///  Gets or sets the drawing brush that is used to paint the foreground of selected text. 
		/// </summary>
		public Brush SelectionForeground { get { return (Brush)GetValue(SelectionForegroundProperty); } set { SetValue(SelectionForegroundProperty, value); } }


		/// <summary>
		///  Selects all of the password box's text.
		/// </summary>
		public void SelectAll()
		{
			if (m_passwordBox != null)
				m_passwordBox.SelectAll();
		}

		/// <summary>
		/// The outer Password is updated before PasswordChanged is raised, so handlers read the new
		/// value. The event args come from the inner box.
		/// </summary>
		void m_passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			Password = m_passwordBox.Password;
			if (PasswordChanged != null)
			{
				PasswordChanged(this, e);
			}
		}

        /// <summary>
        /// Occurs when the password is changed.
        /// </summary>
		public event RoutedEventHandler PasswordChanged;
	
		#endregion

		#region Focus And States

		#region Focus Properties

		/// <summary>
		/// FocusedBackground Dependency Property
		/// </summary>
		public static readonly DependencyProperty FocusedBackgroundProperty =
			DependencyProperty.Register("FocusedBackground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Background color of the TextBox when it is focused.
		/// </summary>
		public Brush FocusedBackground { get { return (Brush)GetValue(FocusedBackgroundProperty); } set { SetValue(FocusedBackgroundProperty, value); } }

		/// <summary>
		/// FocusedForeground Dependency Property
		/// </summary>
		public static readonly DependencyProperty FocusedForegroundProperty =
			DependencyProperty.Register("FocusedForeground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Foreground color of the TextBox when it is focused.
		/// </summary>
		public Brush FocusedForeground { get { return (Brush)GetValue(FocusedForegroundProperty); } set { SetValue(FocusedForegroundProperty, value); } }

		/// <summary>
		/// FocusedBorderBrush Dependency Property
		/// </summary>
		public static readonly DependencyProperty FocusedBorderBrushProperty =
			DependencyProperty.Register("FocusedBorderBrush", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Border brush of the TextBox when it is focused.
		/// </summary>
		public Brush FocusedBorderBrush { get { return (Brush)GetValue(FocusedBorderBrushProperty); } set { SetValue(FocusedBorderBrushProperty, value); } }

		#endregion

		#region Disbale Properties

		/// <summary>
		/// DisabledBackground Dependency Property
		/// </summary>
		public static readonly DependencyProperty DisabledBackgroundProperty =
			DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Background color of the TextBox when it becomes disabled.
		/// </summary>
		public Brush DisabledBackground { get { return (Brush)GetValue(DisabledBackgroundProperty); } set { SetValue(DisabledBackgroundProperty, value); } }

		/// <summary>
		/// DisabledForeground Dependency Property
		/// </summary>
		public static readonly DependencyProperty DisabledForegroundProperty =
			DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Foreground color of the TextBox when it becomes disabled.
		/// </summary>
		public Brush DisabledForeground { get { return (Brush)GetValue(DisabledForegroundProperty); } set { SetValue(DisabledForegroundProperty, value); } }

		/// <summary>
		/// DisabledBorderBrush Dependency Property
		/// </summary>
		public static readonly DependencyProperty DisabledBorderBrushProperty =
			DependencyProperty.Register("DisabledBorderBrush", typeof(Brush), typeof(PhonePasswordBox), null);

		/// <summary>
		/// Gets and sets Border brush of the TextBox when the focus is removed from it.
		/// </summary>
		public Brush DisabledBorderBrush { get { return (Brush)GetValue(DisabledBorderBrushProperty); } set { SetValue(DisabledBorderBrushProperty, value); } }

		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The template's first visual child must be a PasswordBox, or this cast throws.
			m_passwordBox = (PasswordBox)VisualTreeHelper.GetChild(this, 0);
			m_passwordBox.PasswordChanged += new RoutedEventHandler(m_passwordBox_PasswordChanged);
			m_passwordBox.GotFocus += new RoutedEventHandler(m_passwordBox_GotFocus);
			m_passwordBox.LostFocus += new RoutedEventHandler(m_passwordBox_LostFocus);
			// The outer Password reaches the inner box here and on later changes, and null becomes an empty
			// string.
			m_passwordBox.Password = this.Password ?? string.Empty;
			// State colours are reapplied on every layout pass. This also picks up enabled
			// changes, which raise no focus event.
			this.LayoutUpdated += new EventHandler(PhonePasswordBox_LayoutUpdated);
			
			if (m_delayedFontSource != null)
			{
				m_passwordBox.FontFamily = m_delayedFontSource;
				m_delayedFontSource = null;
			}
			
			// Remove the margins of the borders in the password box template
			m_passwordBox.ApplyTemplate();

			// The inner template was forced above so that its root Grid exists. Only its direct
			// Border children, and one Border nested in each, lose their margins.
			Grid passwordBoxGrid = VisualTreeHelper.GetChild(m_passwordBox, 0) as Grid;

			foreach (UIElement element in passwordBoxGrid.Children)
			{
				Border border = element as Border;

				if (border != null)
				{
					border.Margin = new Thickness(0);
					border = border.Child as Border;

					if (border != null)
					{
						border.Margin = new Thickness(0);
					}
				}
			}
		}

		void PhonePasswordBox_LayoutUpdated(object sender, EventArgs e)
		{
			OnStateChanged();
		}

		private void m_passwordBox_LostFocus(object sender, RoutedEventArgs e)
		{
			m_isFocused = false;
			OnStateChanged();
		}

		private void m_passwordBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focusing selects the whole password, so typing replaces it.
			m_passwordBox.SelectAll();
			m_isFocused = true;
			OnStateChanged();
		}

		/// <summary>
		/// Depth-first search for the first visible Border that descends only into Panels. Hidden
		/// branches and other element types are skipped.
		/// </summary>
		Border GetControlBorder(FrameworkElement root)
		{
			int numChildren = VisualTreeHelper.GetChildrenCount(root);

			for (int childIndex = 0; childIndex < numChildren; ++childIndex)
			{
				FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(root, childIndex);

				if (child.Visibility != Visibility.Visible)
					continue;

				Border border = child as Border;
				if (border != null)
					return border;

				if (child is Panel)
				{
					border = GetControlBorder(child);
					if (border != null)
						return border;
				}
			}

			return null;
		}

		/// <summary>
		/// Depth-first search by Name. A hidden element is never matched, and its subtree is not
		/// searched.
		/// </summary>
		static FrameworkElement FindChild(FrameworkElement parent, string name)
		{
			if (parent.Visibility != Visibility.Visible)
				return null;

			if (parent.Name == name)
				return parent;

			FrameworkElement result = null;
			int numChildren = VisualTreeHelper.GetChildrenCount(parent);

			for (int childIndex = 0; childIndex < numChildren; ++childIndex)
			{
				FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(parent, childIndex);

				if ((result = FindChild(child, name)) != null)
					break;
			}

			return result;
		}


		/// <summary>
		/// Focus wins over disabled. Disabled is inferred from a visible PasswordBox named
		/// DisabledContent under the first visible Border. A null focused or disabled brush falls
		/// back to Foreground, Background or BorderBrush.
		/// </summary>
		private void OnStateChanged()
		{
			if (m_passwordBox != null)
			{
				PasswordBox disabledPasswordBox = null;
				Border border = GetControlBorder(m_passwordBox);
				if (border != null)
					disabledPasswordBox = FindChild(border, "DisabledContent") as PasswordBox;

				Brush foreground = Foreground;
				Brush background = Background;
				Brush borderBrush = BorderBrush;

				if (m_isFocused)
				{
					if (FocusedForeground != null)
						foreground = FocusedForeground;

					if (FocusedBackground != null)
						background = FocusedBackground;

					if (FocusedBorderBrush != null)
						borderBrush = FocusedBorderBrush;
				}
				else if (disabledPasswordBox != null)
				{
					if (DisabledForeground != null)
						foreground = DisabledForeground;

					if (DisabledBackground != null)
						background = DisabledBackground;

					if (DisabledBorderBrush != null)
						borderBrush = DisabledBorderBrush;
				}


				// While the disabled content is shown, it gets the foreground instead of the inner
				// box.
				if (disabledPasswordBox != null)
				{
					disabledPasswordBox.Foreground = foreground;
				}
				else
				{
					m_passwordBox.Foreground = foreground;
				}


				// Background and border brush are applied only when a visible Border was found.
				if (border != null)
				{
					border.Background = background;
					border.BorderBrush = borderBrush;
				}
			}
		}

		/// <summary>
		/// Reflects the inner box's focus, set only by its GotFocus and LostFocus handlers.
		/// </summary>
		bool m_isFocused;
		#endregion
	}
}
