using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Renvaren.Controls
{
	/// <summary>
	/// implements a button that takes on the Theme color.
	/// </summary>
	[TemplatePart(Name = "ThemeButtonBackground", Type = typeof(Border))]
	public class ThemedButton : PhoneImageButton
	{
		/// <summary> Default constructor </summary>
		public ThemedButton()
		{
			DefaultStyleKey = typeof(ThemedButton);
	}

		/// <summary> 
		/// Apply or reapply style to the control 
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Needs the ThemeButtonBackground part, which only exists once the template is
			// applied.
			SetupOpacityMasks();
		}


		/// <summary>
		/// Provides the behavior for the Measure pass of Silverlight layout. Classes can override this method to define their own Measure pass behavior.
		/// </summary>
		/// <param name="availableSize">The amount of space that this object can give to child objects. A child can request a larger amount of space, 
		/// but how much space the object actually receives should be limited by this value. 
		/// Can contain Infinity if the parent can size itself to fit its content.
		/// </param>
		/// <returns>
		/// The size that this object determines it needs during layout, based on its calculations of the allocated sizes for child objects; 
		/// or based on other considerations, such as a fixed container size and the sizes of the children.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
			{
			// Size comes from the bitmap's pixel size only for a BitmapSource; any other source
			// uses the base measure.
			if (Source != null)
			{
				BitmapSource bitmap = Source as BitmapSource;
				if (bitmap != null)
				{
					// Uniform with finite width only: height follows the picture's ratio. Example:
					// width 200, picture 100x50 gives 200x100.
					if (Double.IsInfinity(availableSize.Height))
					{
						if (Double.IsInfinity(availableSize.Width) || Stretch == Stretch.None)
						{
							// (IsInfinity(W) or None) and IsInfinity(H): use image native size
							return new Size(bitmap.PixelWidth, bitmap.PixelHeight);
						}
						else
						{
							// !IsInfinity(W) and IsInfinity(H)
							if (Stretch == Stretch.Uniform && bitmap.PixelWidth > 0)
				{
								// Uniform and IsInfinity(H): stretch W using uniform factor
								return new Size(availableSize.Width, availableSize.Width / bitmap.PixelWidth * bitmap.PixelHeight);
					}
						}
					}
					else if (Double.IsInfinity(availableSize.Width))
					{
						// IsInfinity(W) and !IsInfinity(H)
						if (Stretch == Stretch.Uniform && bitmap.PixelHeight > 0)
				{
							// Uniform and IsInfinity(W): stretch H using uniform factor
							return new Size(availableSize.Height / bitmap.PixelHeight * bitmap.PixelWidth, availableSize.Height);
				}
					}
					else
					{
						// !IsInfinity(W) and !IsInfinity(H)
						if (Stretch == Stretch.Uniform || Stretch == Stretch.UniformToFill)
				{
							// Compute uniform factor and use it to scale available size
							int width = bitmap.PixelWidth;
							int height = bitmap.PixelHeight;
							// Before the bitmap loads its pixel size is 0; skipping avoids
							// dividing by zero.
							if (width > 0 && height > 0)
				{
								bool uniform = (Stretch == Stretch.Uniform);
								double fx = availableSize.Width / width;
								double fy = availableSize.Height / height;
								// Uniform keeps the smaller factor, UniformToFill the larger.
								// Example: 300x100 available, picture 100x50: fx=3, fy=2. Uniform
								// gives 200x100, UniformToFill gives 300x150.
								if ((fx < fy) != uniform)
									fx = fy;

								return new Size(width * fx, height * fx);
							}
						}
					}

					// Fill, None with finite bounds, or a zero dimension all measure as the native
					// pixel size.
					return new Size(bitmap.PixelWidth, bitmap.PixelHeight);
				}
			}

			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// Change the Foreground color based on the current state
		/// </summary>
		protected override void UpdateForeground()
		{
			// The border's fill is the button colour, seen only through the picture's opacity
			// mask.
			Border background = (Border)this.GetTemplateChild("ThemeButtonBackground");

			if (background != null)
			{
				Brush foreground = Foreground;

				switch (State)
				{
					case ButtonState.Pressed:
						foreground = PressedForeground;
						break;

					case ButtonState.Disabled:
						// Disabled is always gray; no configured brush is used.
						foreground = new SolidColorBrush(Colors.Gray);
						break;
				}

				background.Background = foreground;
			}
		}

		private void SetOpacityMask(FrameworkElement element)
		{
			ImageBrush brush = null;

			if (this.Source != null)
		{
				brush = new ImageBrush();
				brush.ImageSource = Source;
				brush.Stretch = this.Stretch;

				// PixelWidth and PixelHeight stay 0 until the picture loads, so measure runs again
				// once it has.
				brush.ImageOpened += new EventHandler<RoutedEventArgs>(brush_ImageOpened);
			}

			// A null Source clears the mask, so the border shows as a plain filled area.
			element.OpacityMask = brush;
		}

		void brush_ImageOpened(object sender, RoutedEventArgs e)
				{
			InvalidateMeasure();
					}


		private void SetupOpacityMasks()
					{
			FrameworkElement customBackground = (FrameworkElement)GetTemplateChild("ThemeButtonBackground");

			if (customBackground != null)
			{
				SetOpacityMask(customBackground);
			}
		}

		/// <summary>
		/// update the images
		/// </summary>
		protected override void UpdateImage()
		{
			// Replaces the base picture swap. The mask always comes from Source, never from
			// PressedSource or DisabledSource; the state shows only through the colour.
			// UpdateLayout runs layout at once.
			SetupOpacityMasks();
			UpdateLayout();
		}
	}
}
