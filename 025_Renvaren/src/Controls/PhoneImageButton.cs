using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Renvaren.Controls
{
	/// <summary>
	/// implements a button that supports multiple images. Normal, pressed, disabled.
	/// </summary>
	[TemplatePart(Name = "ButtonImage", Type = typeof(Image))]
	public class PhoneImageButton : PhoneButton
	{
		/// <summary>
		/// Null until a template with ButtonImage is applied; UpdateImage does nothing while it is
		/// null.
		/// </summary>
		private Image m_image;

		/// <summary>
		/// Default constructor
		/// </summary>
		public PhoneImageButton()
		{
            DefaultStyleKey = typeof(PhoneImageButton);
            // Disabling has to swap in DisabledSource, so the image is picked again.
            IsEnabledChanged += new DependencyPropertyChangedEventHandler((e, a) => { OnStateChanged(); });
		}

		/// <summary>
		/// Apply or reapply style
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			m_image = (Image)GetTemplateChild("ButtonImage");

			if (m_image != null)
			{
				// Passes the template image's load events on as this button's own events, so users
				// never have to reach into the template.
				m_image.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(ImageFailedHandler);
				m_image.ImageOpened += new EventHandler<RoutedEventArgs>(ImageOpenedHandler);
			}
		}

		/// <summary>
		/// let sthe user know that the image can't be loaded
		/// </summary>
		public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
		private void ImageFailedHandler(object sender, ExceptionRoutedEventArgs e)
		{
			// Null when nobody has subscribed.
			if (ImageFailed != null)
				ImageFailed(sender, e);
		}

		/// <summary>
		/// informs the user that the image is loaded
		/// </summary>
		public event EventHandler<RoutedEventArgs> ImageOpened;
		private void ImageOpenedHandler(object sender, RoutedEventArgs e)
		{
			if (ImageOpened != null)
				ImageOpened(sender, e);
		}

		/// <summary>
		/// Called when the IsPressed property changes; updates the state of the button.
		/// </summary>
		protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsPressedChanged(e);
			// A press changes State, so the picture is picked again.
			OnStateChanged();
		}

		/// <summary>
		/// Gets or sets a value indicating how the Image should be stretched to fill the destination rectangle.
		/// </summary>
		public Stretch Stretch
		{
			get { return (Stretch)GetValue(StretchProperty); }

			set { SetValue(StretchProperty, value); }
		}

		/// <summary>
		/// Identifies the Stretch dependency property.
		/// </summary>
		public static readonly DependencyProperty StretchProperty =
			DependencyProperty.Register("Stretch", typeof(Stretch), typeof(PhoneImageButton), new PropertyMetadata(Stretch.Uniform));

		/// <summary>
		/// Gets or sets the ImageSource.
		/// </summary>
		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		/// <summary>
		/// Identifies the Source dependency property.
		/// </summary>
		public static readonly DependencyProperty SourceProperty =
		   DependencyProperty.Register("Source", typeof(ImageSource), typeof(PhoneImageButton), new PropertyMetadata(null, UpdateImageSource));

		/// <summary>
		/// Gets or sets the ImageSource to use when the button is pressed
		/// </summary>
		public ImageSource PressedSource
		{
			get { return (ImageSource)GetValue(PressedSourceProperty); }
			set { SetValue(PressedSourceProperty, value); }
		}

		/// <summary>
		/// Identifies the PressedSource dependency property
		/// </summary>
		public static readonly DependencyProperty PressedSourceProperty =
		   DependencyProperty.Register("PressedSource", typeof(ImageSource), typeof(PhoneImageButton), new PropertyMetadata(null, UpdateImageSource));

		/// <summary>
		/// Gets or sets the ImageSource to use when the button is disabled
		/// </summary>
		public ImageSource DisabledSource
		{
			get { return (ImageSource)GetValue(DisabledSourceProperty); }
			set { SetValue(DisabledSourceProperty, value); }
		}

		/// <summary>
		/// Identifies the DisabledSource dependency property
		/// </summary>
		public static readonly DependencyProperty DisabledSourceProperty =
		   DependencyProperty.Register("DisabledSource", typeof(ImageSource), typeof(PhoneImageButton), new PropertyMetadata(null, UpdateImageSource));

		/// <summary>
		/// Shared by all three sources, so changing any of them refreshes the shown picture.
		/// </summary>
		private static void UpdateImageSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PhoneImageButton)d).UpdateImage();
		}

		/// <summary>
		/// Invoked when the state of the button changes; updates the displayed image.
		/// </summary>
		protected override void OnStateChanged()
		{
			base.OnStateChanged();
			UpdateImage();
		}

		/// <summary>
		/// Updates the image to the current state
		/// </summary>
		protected virtual void UpdateImage()
		{
			if (m_image != null)
			{
				// Precedence: Pressed  Disabled  Normal
				ImageSource source = Source;

				// Only Pressed and Disabled have their own picture; every other state keeps
				// Source.
				switch (State)
				{
					case ButtonState.Pressed:
						source = PressedSource;
						break;

					case ButtonState.Disabled:
						source = DisabledSource;
						break;
				}

				// A state picture left null falls back to Source. Example: disabled with no
				// DisabledSource shows the normal picture.
				if (source == null)
					source = Source;

				m_image.Source = source;
			}
		}
	}
}
