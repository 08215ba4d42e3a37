using System;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Anchoring direction.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <see cref="ListCellAnchor.Left">Left</see>, <see cref="ListCellAnchor.Top">Top</see>, <see cref="ListCellAnchor.Right">Right</see>, and <see cref="ListCellAnchor.Bottom">Bottom</see> constants can be combined with binary OR operator.
	/// For example <c>Anchor = AnchoringSides.Left | AnchoringSides.Right</c> means, that the control is anchored to parents left and right edges and it is resized with parent accordingly.
	/// </para>
	/// </remarks>
	[Flags]
	public enum ListCellAnchor
	{
		/// <summary>Do not anchor to any side.</summary>
		None = 0,

		/// <summary>Anchor to top edge of parent container.</summary>
		Top = 1,

		/// <summary>Anchor to bottom edge of parent container.</summary>
		Bottom = 2,

		/// <summary>Anchor to left edge of parent container.</summary>
		Left = 4,

		/// <summary>Anchor to right edge of parent container.</summary>
		Right = 8,

		/// <summary>Anchor to all edges of parent container.</summary>
		AllSides = 15,
	}
}
