/*
 * Holds the height, colors and font settings of a detail item. Every value stays at its default
 * until SetDefaults fills it from the current theme through ThemeHelper.
 */
using Android.Graphics;
using Android.Content;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.DetailView
{
	public class DetailViewItemStyle
	{
		public DetailViewItemStyle()
		{ }

		public int Height{ get; set; }

		// general text style properties
		public int TextForeColor{ get; set; }
		public int TextFontHeight{ get; set; }
		public FontStyle TextFontStyle{ get; set; }

		// label style properties
		public int LabelForeColor{ get; set; }
		public int LabelFontHeight{ get; set; }
		public FontStyle LabelFontStyle{ get; set; }

		public int BackColor{ get; set; }
		public int DisabledColor{ get; set; }

		public void SetDefaults(Context context)
		{
			Height = ThemeHelper.GetThemeListPreferredItemHeight(context);

			TextForeColor = ThemeHelper.GetThemeTextColorPrimary(context);
			TextFontHeight = ThemeHelper.GetThemeTextSize(context);
			TextFontStyle = FontStyle.Regular;

			LabelForeColor = ThemeHelper.GetThemeTextColorPrimary(context);
			LabelFontHeight = ThemeHelper.GetThemeTextSize(context);
			// Labels share the text color and size and differ only by their bold weight.
			LabelFontStyle = FontStyle.Bold;

			// The background is set to 0 instead of being read from the theme.
			BackColor = 0;
			DisabledColor = ThemeHelper.GetThemeTextColorSecondary(context);
		}
	}
}
