/*
 * Two touch scroll directions numbered from one, so zero matches neither member.
 */
namespace Renvaren.Controls.AdvancedComboBox
{
	public enum TouchScrollDirection : int
	{
		Normal = 1,
		Inverse = 2,
	}
}
