/*
 * Declares small types for automatic scrolling: a pair of unsigned counters, the scroll mode
 * states and the event delegate.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace Renvaren.UIElements.Internals
{
	internal struct TimeCounter
	{
		public UInt32 X;
		public UInt32 Y;

		public TimeCounter(UInt32 x, UInt32 y)
		{
			X = x;
			Y = y;
		}
		static public TimeCounter Empty = new TimeCounter();
	}

	internal enum AutoScrollMode
	{
		NONE,
		SCROLL_MOVE,
		FINISH_SCROLL
	};

	internal delegate void AutoScrollEventHandler(object sender, AutoScrollEventArgs e);
}
