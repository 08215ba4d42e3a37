/*
 * Flag set of four rectangle sides, combinable with bitwise OR.
 */
using System;

namespace Renvaren.Controls
{
	[Flags]
	internal enum ContinuousEdge
	{
		None = 0x0,
		Top = 0x1,
		Right = 0x2,
		Bottom = 0x4,
		Left = 0x8,
	}
}
