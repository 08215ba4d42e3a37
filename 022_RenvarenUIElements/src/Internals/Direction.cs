/*
 * Scroll axis choices; Both adds Horizontal and Vertical values.
 */
namespace Renvaren.UIElements.Internals
{
	internal enum Direction
	{
		None,
		Horizontal,
		Vertical,
		Both = Horizontal + Vertical,
	}
}
