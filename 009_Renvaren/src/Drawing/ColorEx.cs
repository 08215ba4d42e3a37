using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Colour helpers for blended drawing; alpha and channels out of 0..255 are clamped rather than
	/// rejected.
	/// </summary>
	public static class ColorEx
	{
		public static Color FromArgb(int alpha, int red, int green, int blue)
		{
			return Color.FromArgb(Clamp(alpha), Clamp(red), Clamp(green), Clamp(blue));
		}

		/// <summary>
		/// The given colour with its alpha replaced.
		/// </summary>
		public static Color FromColor(int alpha, Color color)
		{
			return Color.FromArgb(Clamp(alpha), color.R, color.G, color.B);
		}

		private static int Clamp(int value)
		{
			return Math.Max(0, Math.Min(255, value));
		}
	}
}
