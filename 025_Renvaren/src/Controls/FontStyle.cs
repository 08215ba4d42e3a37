/*
 * Font style choices, each a distinct integer from zero to four.
 */
namespace Renvaren.Controls
{
	public enum FontStyle
	{
		Regular = 0,
		Bold = 1,
		Italic = 2,
		Underline = 3,
		Strikeout = 4,
	}
}
