/*
 * Two scroll axes; HorizontalScroll is zero, so it is the default value.
 */
namespace Renvaren.Controls.AdvancedComboBox
{
	internal enum ScrollOrientation
    {
        HorizontalScroll,

        VerticalScroll,
    }
}
