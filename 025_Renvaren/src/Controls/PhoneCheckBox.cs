using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Renvaren.Controls
{
	/// <summary>
	/// represents a control that can have 3 values ( checked, unchecked, indeterminate) and where the value can
	/// be influenced by the user by clicking on the control
	/// </summary>
	[TemplatePart(Name = "back", Type = typeof(Border))]
	[TemplatePart(Name = "tickInner", Type = typeof(Border))]
	[TemplatePart(Name = "textLabel", Type = typeof(TextBlock))]
	[TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
	[TemplatePart(Name = "tick", Type = typeof(Border))]
	public class PhoneCheckBox : CheckBox
	{
		/// <summary>
		/// Template parts, null until OnStateChanged looks them up. Each stays null if the template
		/// has no part of that name, and every use checks for null.
		/// </summary>
		private Grid m_layoutRoot;
		private TextBlock m_textLabel;
		private Border m_back;
		private Border m_tick;
		private Border m_tickInner;

		/// <summary>
		/// Default constructor
		/// </summary>
		public PhoneCheckBox()
		{
			DefaultStyleKey = typeof(PhoneCheckBox);
			// The disabled brushes only apply while IsEnabled is false, so the colours have to be
			// worked out again on every enable change.
			IsEnabledChanged += new DependencyPropertyChangedEventHandler((e, a) => { OnStateChanged(); });
			// Binds BoolText once at construction. The text callbacks only fire on a change, so a
			// box left at "On"/"Off"/"?" would otherwise never get its text.
			OnLabelChanged();
		}

		/// <summary>
		/// updates the colors of the template parts after the template is applied
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Runs after base.OnApplyTemplate so the template parts can be found, and colours them
			// once for the current state.
			OnStateChanged();
		}

		/// <summary>
		/// Text to display as TrueText which is bound to BoolText
		/// </summary>
		public string TrueText { get { return (string)GetValue(TrueTextProperty); } set { SetValue(TrueTextProperty, value); } }
		/// <summary>
		/// Text to display as TrueText which is bound to BoolText
		/// </summary>
		public static readonly DependencyProperty TrueTextProperty
			 = DependencyProperty.Register("TrueText", typeof(String), typeof(PhoneCheckBox), new PropertyMetadata("On", LabelPropertyChanged));

		/// <summary>
		/// Text to display as FalseText which is bound to BoolText
		/// </summary>
		public string FalseText { get { return (string)GetValue(FalseTextProperty); } set { SetValue(FalseTextProperty, value); } }
		/// <summary>
		/// Text to display as FalseText which is bound to BoolText
		/// </summary>
		public static readonly DependencyProperty FalseTextProperty
			= DependencyProperty.Register("FalseText", typeof(String), typeof(PhoneCheckBox), new PropertyMetadata("Off", LabelPropertyChanged));

		/// <summary>
		/// text to display as IndeterminateText is bound to BoolText
		/// </summary>
		public string IndeterminateText { get { return (string)GetValue(IndeterminateTextProperty); } set { SetValue(IndeterminateTextProperty, value); } }
		/// <summary>
		/// text to display as IndeterminateText is bound to BoolText
		/// </summary>
		public static readonly DependencyProperty IndeterminateTextProperty
			= DependencyProperty.Register("IndeterminateText", typeof(String), typeof(PhoneCheckBox), new PropertyMetadata("?", LabelPropertyChanged));

		/// <summary>
		/// One converter shared by all boxes. It holds no state and gets the owning box through
		/// ConverterParameter.
		/// </summary>
		private static PhoneCheckBoxBoolToTextConverter MyConverter = new PhoneCheckBoxBoolToTextConverter();

		/// <summary>
		/// return text to display as to to the user, bind it to textLabel
		/// </summary>
		public string BoolText { get { return (string)GetValue(BoolTextProperty); } set { SetValue(BoolTextProperty, value); } }
		/// <summary>
		/// return text to display as to to the user, bind it to textLabel
		/// </summary>
		public static readonly DependencyProperty BoolTextProperty =
  DependencyProperty.Register("BoolText", typeof(String), typeof(PhoneCheckBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the background when the control is disabled
		/// </summary>
      public Brush DisabledBackground { get { return (Brush)GetValue(DisabledBackgroundProperty); } set { SetValue(DisabledBackgroundProperty, value); } }
		/// <summary>
		/// DisabledBackground DependencyProperty
		/// </summary>
		public static readonly DependencyProperty DisabledBackgroundProperty =
			DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(PhoneCheckBox), null);

		/// <summary>
		/// Gets or sets the Brush used to draw the foreground when the control is disabled
		/// </summary>
		public Brush DisabledForeground { get { return (Brush)GetValue(DisabledForegroundProperty); } set { SetValue(DisabledForegroundProperty, value); } }
		/// <summary>
		/// DisabledForeground DependencyProperty
		/// </summary>
		public static readonly DependencyProperty DisabledForegroundProperty =
			DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(PhoneCheckBox), null);

		/// <summary>
		/// Shared change callback for TrueText, FalseText and IndeterminateText.
		/// </summary>
		private static void LabelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PhoneCheckBox)d).OnLabelChanged();
		}

		/// <summary>
		/// update the binding
		/// </summary>
		protected void OnLabelChanged()
		{
			// A binding on IsChecked does not re-run when only a text changes, so a new binding is
			// set to run the converter again. Example: unchecked box, FalseText set to "No",
			// BoolText becomes "No".
			this.SetBinding(BoolTextProperty, new Binding("IsChecked") { Source = this, Converter = MyConverter, ConverterParameter = this });
		}


		/// <summary>
		/// Invoked when internal layout state might have changed.
		/// </summary>
		protected virtual void OnStateChanged()
		{
			// Lookup is keyed on m_layoutRoot. Before the template is applied every part is still
			// null, so the lookup runs again on the next call.
			if (m_layoutRoot == null)
			{
				m_layoutRoot = (Grid)GetTemplateChild("LayoutRoot");
				m_textLabel = (TextBlock)GetTemplateChild("textLabel");
				m_back = (Border)GetTemplateChild("back");
				m_tick = (Border)GetTemplateChild("tick");
				m_tickInner = (Border)GetTemplateChild("tickInner");
			}

			Brush foreground = Foreground;
			Brush background = Background;
			// A disabled brush left null keeps the normal Foreground or Background.
			if (!IsEnabled)
			{
				if (DisabledForeground != null)
					foreground = DisabledForeground;

				if (DisabledBackground != null)
					background = DisabledBackground;
			}

			if (m_layoutRoot != null)
				m_layoutRoot.Background = background;

			if (m_back != null)
				m_back.BorderBrush = foreground;

			// The tick border uses the background brush, the opposite of back and tickInner.
			if (m_tick != null)
				m_tick.BorderBrush = background;

			if (m_tickInner != null)
				m_tickInner.BorderBrush = foreground;

			if (m_textLabel != null)
				m_textLabel.Foreground = foreground;
		}

	}

	/// <summary>
	/// Convert a bool to a string
	/// </summary>
	public class PhoneCheckBoxBoolToTextConverter : IValueConverter
	{
		/// <summary>
		/// Modifies the source data before passing it to the target for display in the UI
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The parameter must be a PhoneCheckBox; any other value makes this cast throw.
			PhoneCheckBox pcb = (PhoneCheckBox)parameter;

			// A null IsChecked (indeterminate) shows IndeterminateText.
			bool? b = (bool?)value;

			if (b.HasValue)
			{
				if (!b.Value)
					return pcb.FalseText;

				return pcb.TrueText;
			}

			return pcb.IndeterminateText;
		}

		/// <summary>
		/// Modifies the target data before passing it to the source object. This method is called only in TwoWay bindings
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// BoolText is only ever filled from IsChecked, never written back.
			throw new NotSupportedException();
		}
	}


	/// <summary>
	/// Evaluates a binding and returns the result.
	/// </summary>
	public class BindingEvaluator : FrameworkElement
	{
		/// <summary>
		/// Evaluate a binding
		/// </summary>
		public object Evaluate(object source, string bindingPath)
		{
			// Clears the previous result before the new binding is set.
			SetValue(EvalProperty,DependencyProperty.UnsetValue);
			Binding b = new Binding(bindingPath);
			b.Source = source;
			this.SetBinding(EvalProperty,b); 
			// Read straight after SetBinding, so the result comes from the given Source and needs
			// no DataContext.
			return GetValue(EvalProperty);
		}
	 
		/// <summary>
		/// property to use during bindings
		/// </summary>
		 public static readonly DependencyProperty EvalProperty = DependencyProperty.Register("Eval", typeof (object), typeof (BindingEvaluator), new PropertyMetadata(null));  

	}
}
