/*
 * Holds default look settings for a dropdown window: numeric sizes, a unit type that defaults to
 * scaled pixels, colors as packed ARGB ints, and a background drawable and padding that the
 * constructor leaves unset.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Renvaren.Controls.Tools
{
	public class DropdownWindowStyle
	{
		public DropdownWindowStyle()
		{
			// Colors are ARGB ints; unchecked lets values with the top alpha bit set fit into a
			// signed int.
			const int SemiTransparentBlack = unchecked((int)0x80000000);
			const int White = unchecked((int)0xffffffff);
			const int Black = unchecked((int)0xff000000);

			// Names the dimension unit meant for the numeric sizes set here.
			Units = ComplexUnitType.Sp;
			Width = 300;
			TextSize = 18;
			ButtonsSeparatorSize = 1;

			BackgroundColor = White;
			OuterBackgroundColor = SemiTransparentBlack;
			ButtonTextColor = Black;
			ButtonTextColorSelected = White;
			ButtonBackgroundColor = White;
			ButtonBackgroundColorSelected = Black;
			ButtonsSeparatorColor = Black;
			ButtonHeight = 48;
		}

		public ComplexUnitType Units { get; set; }
		public int Width { get; set; }
		public int BackgroundColor { get; set; }
		public int OuterBackgroundColor { get; set; }
		public int TextSize { get; set; }
		public int ButtonsSeparatorSize { get; set; }
		public int ButtonTextColor { get; set; }
		public int ButtonTextColorSelected { get; set; }
		public int ButtonBackgroundColor { get; set; }
		public int ButtonBackgroundColorSelected { get; set; }
		public int ButtonsSeparatorColor { get; set; }
		public int ButtonHeight { get; set; }
		/// <summary>
		/// Not set by the constructor, so both stay null until assigned.
		/// </summary>
		public virtual Drawable BackgroundDrawable { get; set; }
		public virtual Rect BackgroundPadding { get; set; }
	}
}
