using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace Renvaren.Controls.CommonControls
{
	/// <summary>
	/// Specifies alignment of toolbar.
	/// </summary>
	public enum ToolbarDockType
	{
		/// <summary>
		/// Specifies horizontal alignment of toolbar.
		/// </summary>
		Horizontal = 0,
		/// <summary>
		/// Specifies vertical alignment of toolbar.
		/// </summary>
		Vertical = 1,
	}



	/// <summary>
	/// Specifies alignment of tabs.
	/// </summary>
	public enum TabsDockType
	{
		/// <summary>
		/// Specifies that tabs shold be placed on left side of control.
		/// </summary>
		Left = 0,
		/// <summary>
		/// Specifies that tabs shold be placed on right side of control.
		/// </summary>
		Right = 1,
		/// <summary>
		/// Specifies that tabs shold be placed on top side of control.
		/// </summary>
		Top = 2,
		/// <summary>
		/// Specifies that tabs shold be placed on bottom side of control.
		/// </summary>
		Bottom = 3,
	}




	/// <summary>
	/// ImageSizeType in ToolbarItem.
	/// </summary>
	public enum ToolbarItemSizeType
	{
		/// <summary>
		/// Size of toolbar item will be scaled to image size.
		/// </summary>
		ByImage = 0,
		/// <summary>
		/// Size of toolbar item will be as image size.
		/// </summary>
		ByImageWithoutScaling = 1,
		/// <summary>
		/// Custom width and height of toolbar item.
		/// </summary>
		ByCustomSize = 2,
		/// <summary>
		/// Custom width and height of toolbar item and image.
		/// </summary>
		ByCustomSizeWithoutScaling = 3,
	}

	/// <summary>
	/// Specifies alignment method of background image 
	/// </summary>
	public enum BackgroundStyle
	{
		/// <summary>
		/// Background - save alignment of original image
		/// </summary>
		ContentSize = 0,
		/// <summary>
		/// Background will be extended
		/// </summary>
		DisplaySize = 1,
	}

	/// <summary>
	/// Values are plain 0 and 1 rather than bit flags, so exactly one direction holds; Horizontal
	/// is also the default of an unset field.
	/// </summary>
	public enum FillDirection
	{
		Horizontal = 0,
		Vertical = 1,
	}

	/// <summary>
	/// Specifies the operational behavior of toolbar item.
	/// </summary>
	public enum ToolbarItemBehaviorType
	{
		/// <summary>
		/// Separator between items.
		/// </summary>
		Separator = 0,
		/// <summary>
		/// Item keeps selected after click.
		/// </summary>
		KeepSelectedAfterClick = 1,
		/// <summary>
		/// Item will be unselected after click.
		/// </summary>
		UnselectAfterClick = 2,
	}

	/// <summary>
	/// Shares its name with the System.Windows.Forms enum imported above; inside this namespace the
	/// local type wins, so other code must qualify which one it means.
	/// </summary>
	public enum ScrollOrientation
	{
		/// <summary>
		/// Zero is both the default of an unset field and the result of clearing both bits.
		/// </summary>
		None = 0,
		VScroll = 1,
		HScroll = 2,
		/// <summary>
		/// Both = 1 | 2 = 3, so test for one direction with a bitwise AND, not equality. Any new
		/// value needs the next free bit (4) to keep combinations distinct.
		/// </summary>
		Both = VScroll | HScroll,
		
	}






	/// <summary>
	/// The enum used by delegate method ScrollEventHandler.
	/// </summary>
	public enum ScrollEventType
	{
		/// <summary>
		/// Each value after None is a single bit (1, 2, 4), the same numbers TouchScrollType uses.
		/// This name also clashes with the System.Windows.Forms type, as ScrollOrientation does.
		/// </summary>
		None =   0x0,
		Start =  0x1,
		Scroll = 0x2,
		End =    0x4,
	}

	/// <summary>
	/// Represent the method that will handle the ToolbarItem's RefreshRequired event.
	/// </summary>
	public delegate void RefreshRequiredEventHandler(object sender, ToolbarItemEventArgs e);




	/// <summary>
	/// Represents the method that will handle the scroll event of certain controls.
	/// </summary>
	public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

	/// <summary>
	/// Represents the method that will handle the selection changing event of certain controls.
	/// </summary>
	public delegate void SelectionChangingEventHandler(object sender, SelectionChaningEventArgs e);

	/// <summary>
	/// Specifies Touch Scroll mode.
	/// </summary>
	public enum TouchScrollMode
	{
		/// <summary>
		/// No scrolling.
		/// </summary>
		None = 0x0,
		/// <summary>
		/// Scrolling in vertical direction.
		/// </summary>
		Vertical = 0x1,
		/// <summary>
		/// Scrolling in horizontal direction.
		/// </summary>
		Horizontal = 0x2,
		/// <summary>
		/// Scrolling in both directions.
		/// </summary>
		Both = Vertical | Horizontal,
		/// <summary>
		/// Scrolling in both directions independently
		/// </summary>
		BothSingle = Vertical | Horizontal | 0x4
	}

	/// <summary>
	/// Specifies the direction of control bouncing.
	/// </summary>
	public enum TouchScrollBounceMode
	{
		/// <summary>
		/// No bounce.
		/// </summary>
		None = 0x0,
		/// <summary>
		/// Bounce in vertical direction while dragging.
		/// </summary>
		Vertical = 0x1,
		/// <summary>
		/// Bounce in horizontal direction while dragging.
		/// </summary>
		Horizontal = 0x2,
		/// <summary>
		/// Bounce in all directions while dragging.
		/// </summary>
		Both = Vertical | Horizontal,
	}

	/// <summary>
	/// Indicates the state of scrolling via touch screen.
	/// </summary>
	public enum TouchScrollType
	{
		/// <summary>
		/// No scrolling is in progress.
		/// </summary>
		None = 0x0,
		/// <summary>
		/// Indicates that scroll operation just started.
		/// </summary>
		Start = 0x1,
		/// <summary>
		/// Sent multiple times during scroll option.
		/// </summary>
		Scroll = 0x2,
		/// <summary>
		/// Indicates that scroll operation just ended.
		/// </summary>
		End = 0x4,
	}

	/// <summary>
	/// Represents the method that will handle the scroll event of certain controls.
	/// </summary>
	public delegate void TouchScrollEventHandler(object sender, TouchScrollEventArgs e);




	/// <summary>
	/// Indicates the visible mode of a TextBox button.
	/// </summary>
	public enum TouchTextBoxButtonVisibleMode
	{
		/// <summary>
		/// Button is never visible.
		/// </summary>
		Never = 0x0,
		/// <summary>
		/// Button is visible only when editing.
		/// </summary>
		WhileEditing = 0x1,
		/// <summary>
		/// Button is visible only when not editing.
		/// </summary>
		UnlessEditing = 0x2,
		/// <summary>
		/// Button is always visible.
		/// </summary>
		Always = WhileEditing | UnlessEditing,
	}

	/// <summary>
	/// Indicates the visible mode of default text.
	/// </summary>
	public enum TouchTextBoxDefaultTextVisibleMode
	{
		/// <summary>
		/// Default text is visible until focused.
		/// </summary>
		UnlessFocused = 0x0,
		/// <summary>
		/// Default text is visible until editing.
		/// </summary>
		UnlessEditing = 0x1,
	}

	/// <summary>
	/// Indicates the Selection mode of TextBox text.
	/// </summary>
	public enum TouchTextBoxSelectionMode
	{
		/// <summary>
		/// No selection of text is possible.
		/// </summary>
		Never = 0x0,
		/// <summary>
		/// Text is always selected if focused.
		/// </summary>
		Always = 0x1,
	}

	/// <summary>
	/// Specifies character casing of TextBox control.
	/// </summary>
	public enum TouchTextBoxCharacterCasing
	{
		/// <summary>
		/// No action on characters casing.
		/// </summary>
		Normal = 0x0,
		/// <summary>
		/// All characters are upper case.
		/// </summary>
		Upper = 0x1,
		/// <summary>
		/// All characters are lower case.
		/// </summary>
		Lower = 0x2,
		/// <summary>
		/// Special case - only numeric characters are allowed.
		/// </summary>
		Numeric = 0x3,
	}

	/// <summary>
	/// Represent the method that will handle the TouchTextBox button events.
	/// </summary>
	public delegate void TouchTextBoxButtonEventHandler(object sender, TouchTextBoxButtonEventArgs e);

	/// <summary>
	/// Represents the button style in the TouchTextBox.
	/// </summary>
	public enum TouchTextBoxButtonStyle
	{
		/// <summary>
		/// Push button
		/// </summary>
		PushButton = 0,
		/// <summary>
		/// Toggle button
		/// </summary>
		ToggleButton = 1,
	}

	/// <summary>
	/// Indicating on which side of TouchTextBox the button icon will be positioned.
	/// </summary>
	public enum TouchTextBoxButtonAlignment
	{
		/// <summary>
		/// Button will be aligned to the left.
		/// </summary>
		Left = 0,
		/// <summary>
		/// Button will be aligned to the right.
		/// </summary>
		Right = 1
	}
}
