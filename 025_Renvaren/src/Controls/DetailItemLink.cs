/*
 * Shows a value as underlined text beside an optional button, and turns taps on the text and
 * clicks on the button into the LinkClick and ButtonClick events. OnConstructed finds the template
 * parts named ValueText and Button inside m_editor, underlines the text and attaches the handlers.
 * Neither event can fire before that override has run.
 */
namespace Renvaren.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	[TemplatePart(Name = "Button", Type = typeof(System.Windows.Controls.Primitives.ButtonBase))]
	[TemplatePart(Name = "ValueText", Type = typeof(FrameworkElement))]
	public class DetailItemLink : DetailItem
	{
		public DetailItemLink()
		{
			DefaultStyleKey = typeof(DetailItemLink);
		}

		public Button ButtonControl
		{
			get { return (Button)GetEditControl(typeof(PhoneButton)); }
		}

		/// <summary>
		/// Returns null until m_editor is set; after that it looks up the ValueText part on every
		/// read.
		/// </summary>
		public PhoneTextControl TextControl
		{
			get
			{
				if (m_editor == null)
					return null;

				return (PhoneTextControl)GetChild(m_editor, "ValueText");
			}
		}

		/// <summary>
		/// The three properties below default to ".." as button content, no wrapping and a
		/// collapsed button.
		/// </summary>
		public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
		"ButtonContent", typeof(object), typeof(DetailItemLink), new PropertyMetadata(".."));

		public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
			"TextWrapping", typeof(TextWrapping), typeof(DetailItemLink), new PropertyMetadata(TextWrapping.NoWrap));

		public static readonly DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register(
			"ButtonVisibility", typeof(Visibility), typeof(DetailItemLink), new PropertyMetadata(Visibility.Collapsed));
		/// <summary>
		/// Retrieves the text displayed in the push of the embedded Button.
		/// </summary>
		public object ButtonContent
		{
			get { return GetValue(ButtonContentProperty); }
			set { SetValue(ButtonContentProperty, value); }
		}

		/// <summary>
		/// Enables automatic text wrapping.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long")]
		public TextWrapping TextWrapping
		{
			get { return (TextWrapping)GetValue(TextWrappingProperty); }
			set { SetValue(TextWrappingProperty, value); }
		}

		/// <summary>
		/// Display the embedded Button.
		/// </summary>
		public Visibility ButtonVisibility
		{
			get { return (Visibility)GetValue(ButtonVisibilityProperty); }
			set { SetValue(ButtonVisibilityProperty, value); }
		}

		protected override void OnConstructed()
		{
			// set inital apearance and events of the controls
			var l = (PhoneTextControl)GetChild(m_editor, "ValueText");
			l.TextDecoration = TextDecorations.Underline;

			// label click event
			l.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(OnLinkManipulationCompleted), true);

			// button clik event
			var b = (Button)GetChild(m_editor, "Button");
			b.Click += new RoutedEventHandler(OnButtonClick);

			base.OnConstructed();
		}

		/// <summary>
		/// Counts as a tap only when the gesture ended without inertia and had zero vertical
		/// translation; a flick or any vertical drag raises nothing.
		/// </summary>
		private void OnLinkManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
		{
			if (!args.IsInertial)
			{
				if (args.TotalManipulation.Translation.Y == 0)
				{
					OnLinkClick();
				}
			}
		}

		public event EventHandler LinkClick;

		/// <summary>
		/// Raises LinkClick with this control, not the inner text element, as sender; subclasses
		/// can override it to intercept the tap.
		/// </summary>
		protected virtual void OnLinkClick()
		{
			if (LinkClick != null)
				LinkClick(this, EventArgs.Empty);
		}

		public event EventHandler ButtonClick;

		/// <summary>
		/// Forwards the inner Button's Click as ButtonClick, with this control as sender and
		/// EventArgs.Empty in place of the routed arguments.
		/// </summary>
		protected virtual void OnButtonClick(object sender, RoutedEventArgs e)
		{
			if (ButtonClick != null)
				ButtonClick(this, EventArgs.Empty);
		}
	}
}
