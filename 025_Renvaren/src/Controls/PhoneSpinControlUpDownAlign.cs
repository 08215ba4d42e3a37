using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows;

namespace Renvaren.Controls
{
	/// <summary>
	/// Determines the PhoneSpinControl alignment settings when the control is placed in different alignment containers.
	/// </summary>
    public enum PhoneSpinControlUpDownAlign
    {
		/// <summary>
		/// No buttons are displayed.
		/// </summary>
        None = 0,
		///<summary><b>123|↓|↑</b></summary>
        Right = 0x1,
		///<summary><b>↓|↑|123</b></summary>
        Left = 0x2,
		///<summary><b>↓|123|↑</b></summary>
        HorizontalSplit = 0x4,
		///<summary><b>__↓__<br/>__↑__<br/>123</b></summary>
        Top = 0x8,
		///<summary><b>123<br/>__↓__<br/>__↑__</b></summary>
        Bottom = 0x10,
		///<summary><b>__↓__<br/>123<br/>__↑__</b></summary>
        VerticalSplit = 0x20 
    }
}
