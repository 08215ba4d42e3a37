/*
 * Reads colours and sizes from the platform's base Theme and TextAppearance styles and falls back
 * to given or computed defaults. Each one-argument overload supplies a default and calls its
 * two-argument form, which goes through GetThemeColor or GetThemeDimensionPixelSize. Density and
 * ScaledDensity are static and shared by all callers. They are filled from the device the first
 * time a default size needs them, unless they were set earlier. Theme dimensions are multiplied by
 * the ratio of the configured ScaledDensity to the device's, so text can be scaled for the whole
 * app by setting ScaledDensity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Runtime;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Provider;
using Android.Hardware;
using Java.Lang;
using Java.IO;


namespace Renvaren.Controls.Tools
{
	public static class ThemeHelper
	{
		static float _scaledDensity;
		/// <summary>
		/// Cached scale ratio. Zero means it still has to be computed.
		/// </summary>
		static float _scaleCoeficient;

		public static float Density
		{
			get;
			set;
		}

		public static float ScaledDensity
		{
			get
			{
				return _scaledDensity;
			}
			set
			{
				_scaledDensity = value;
				// Resetting the cache makes the next dimension lookup recompute the ratio with the
				// new value.
				_scaleCoeficient = 0;
			}
		}

		/// <summary>
		/// Unset ScaledDensity gives a ratio of 1. Otherwise the ratio is configured over device.
		/// For example, 2.0 over 1.5 gives about 1.333.
		/// </summary>
		private static float GetScaleCoeficient(Context context)
		{
			if (_scaleCoeficient == 0)
			{
				if (ScaledDensity == 0)
				{
					_scaleCoeficient = 1;
				}
				else
				{
					_scaleCoeficient = ScaledDensity / context.Resources.DisplayMetrics.ScaledDensity;
				}
			}
			return _scaleCoeficient;
		}

		public static int GetThemeForegroundColor(Context context)
		{
			return GetThemeForegroundColor(context, Color.White.ToArgb());
		}

		public static int GetThemeForegroundColor(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.ColorForeground, defValue);
		}

		public static int GetThemeForegroundColorInverse(Context context)
		{
			return GetThemeForegroundColorInverse(context, Color.Black.ToArgb());
		}

		public static int GetThemeForegroundColorInverse(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.ColorForegroundInverse, defValue);
		}

		public static int GetThemeBackgroundColor(Context context)
		{
			return GetThemeBackgroundColor(context, Color.Black.ToArgb());
		}

		public static int GetThemeBackgroundColor(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.ColorBackground, defValue);
		}

		public static int GetThemeBackgroundColorCacheHint(Context context)
		{
			return GetThemeBackgroundColorCacheHint(context, Color.Black.ToArgb());
		}

		public static int GetThemeBackgroundColorCacheHint(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.ColorBackgroundCacheHint, defValue);
		}

		public static int GetThemeTextColorPrimary(Context context)
		{
			return GetThemeTextColorPrimary(context, Color.White.ToArgb());
		}

		public static int GetThemeTextColorPrimary(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorPrimary, defValue);
		}

		public static int GetThemeTextColorPrimaryInverse(Context context)
		{
			return GetThemeTextColorPrimaryInverse(context, Color.Black.ToArgb());
		}

		public static int GetThemeTextColorPrimaryInverse(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorPrimaryInverse, defValue);
		}

		public static int GetThemeTextColorSecondary(Context context)
		{
			return GetThemeTextColorSecondary(context, 0xBEBEBE);
		}

		public static int GetThemeTextColorSecondary(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorSecondary, defValue);
		}

		public static int GetThemeTextColorSecondaryInverse(Context context)
		{
			return GetThemeTextColorSecondaryInverse(context, 0x323232);
		}

		public static int GetThemeTextColorSecondaryInverse(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorSecondaryInverse, defValue);
		}

		public static int GetThemeTextColorTertiary(Context context)
		{
			return GetThemeTextColorTertiary(context, 0x808080);
		}

		public static int GetThemeTextColorTertiary(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorTertiary, defValue);
		}

		public static int GetThemeTextColorTertiaryInverse(Context context)
		{
			return GetThemeTextColorTertiaryInverse(context, 0x808080);
		}

		public static int GetThemeTextColorTertiaryInverse(Context context, int defValue)
		{
			return GetThemeColor(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.TextColorTertiaryInverse, defValue);
		}

		public static int GetThemeTextSize(Context context)
		{
			// The default is computed first, so this call fills ScaledDensity from the device when
			// it is unset. A ratio computed after that is device over device, which is 1.
			return GetThemeTextSize(context, ScaledFontSize(context, 16));
		}

		public static int GetThemeTextSize(Context context, int defValue)
		{
			return GetThemeDimensionPixelSize(context, global::Android.Resource.Style.TextAppearance /* android.R.style.TextAppearance */, global::Android.Resource.Attribute.TextSize, defValue);
		}

		public static int GetThemeTextSizeSmall(Context context)
		{
			return GetThemeTextSizeSmall(context, ScaledFontSize(context, 14));
		}

		public static int GetThemeTextSizeSmall(Context context, int defValue)
		{
			return GetThemeDimensionPixelSize(context, global::Android.Resource.Style.TextAppearanceSmall /* android.R.style.TextAppearance_Small */, global::Android.Resource.Attribute.TextSize, defValue);
		}

		public static int GetThemeTextSizeMedium(Context context)
		{
			return GetThemeTextSizeMedium(context, ScaledFontSize(context, 18));
		}

		public static int GetThemeTextSizeMedium(Context context, int defValue)
		{
			return GetThemeDimensionPixelSize(context, global::Android.Resource.Style.TextAppearanceMedium /* android.R.style.TextAppearance_Medium */, global::Android.Resource.Attribute.TextSize, defValue);
		}

		public static int GetThemeTextSizeLarge(Context context)
		{
			return GetThemeTextSizeLarge(context, ScaledFontSize(context, 22));
		}

		public static int GetThemeTextSizeLarge(Context context, int defValue)
		{
			return GetThemeDimensionPixelSize(context, global::Android.Resource.Style.TextAppearanceLarge /* android.R.style.TextAppearance_Large */, global::Android.Resource.Attribute.TextSize, defValue);
		}

		/// <summary>
		/// 64 density-independent pixels at density 2.0 give a 128-pixel default.
		/// </summary>
		public static int GetThemeListPreferredItemHeight(Context context)
		{
			return GetThemeListPreferredItemHeight(context, ScaledUISize(context, 64));
		}

		public static int GetThemeListPreferredItemHeight(Context context, int defValue)
		{
			return GetThemeDimensionPixelSize(context, global::Android.Resource.Style.Theme /* android.R.style.Theme */, global::Android.Resource.Attribute.ListPreferredItemHeight, defValue);
		}

		public static int GetThemeDimensionPixelSize(Context context, int style, int attribute, int defValue)
		{
			try
			{
				// Values come from the named style resource, not from the theme the activity
				// applies.
				TypedArray td = context.Theme.ObtainStyledAttributes(style, new int[] { attribute });
				if (td != null)
				{
					// -1 marks a missing attribute. Recycle is called only after reading, because
					// the array returns to a shared pool.
					int val = td.GetDimensionPixelSize(0, -1);
					td.Recycle();
					if (val != -1)
					{
						// Rounds to the nearest pixel. For example, 24 pixels with a ratio of
						// 1.333 gives (int)(32.0 + 0.5) = 32.
						return (int)(val * GetScaleCoeficient(context) + 0.5f);
					}
				}
			}
			catch
			{
			}
			// Reached when the attribute is missing or a lookup threw. The default is returned
			// without the scale ratio applied.
			return defValue;
		}

		public static int GetThemeColor(Context context, int style, int attribute, int defValue)
		{
			try
			{
				TypedArray td = context.Theme.ObtainStyledAttributes(style, new int[] { attribute });
				if (td != null)
				{
					// A missing attribute yields defValue through GetColor's own default.
					int val = (int)td.GetColor(0, defValue);
					td.Recycle();
					return val;
				}
				return defValue;
			}
			catch
			{
				return defValue;
			}
		}

		private static int ScaledUISize(Context context, int size)
		{
			// The device density is stored only when none is set, so a positive value set earlier
			// is kept.
			if (Density <= 0)
			{
				Density = context.Resources.DisplayMetrics.Density;
			}
			return (int)(size * Density);
		}

		private static int ScaledFontSize(Context context, int size)
		{
			// Setting ScaledDensity here also resets the cached scale ratio. For example, size 16
			// at 1.5 gives 24 pixels.
			if (ScaledDensity <= 0)
			{
				ScaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
			}
			return (int)(size * ScaledDensity);
		}
	}
}
