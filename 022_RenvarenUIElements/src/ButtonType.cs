using System.Windows.Forms;
using Renvaren.Controls;
using Renvaren.Controls.CommonControls;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Button types.
	/// </summary>
	public enum ButtonType
	{
		/// <summary>
		///  Simple button.
		/// </summary>
		Button,
		/// <summary>
		/// Box with checkmark, such as a checkbox.
		/// </summary>
		CheckBox,
		/// <summary>
		/// Round box, option button.
		/// </summary>
		RadioBox,
		/// <summary>
		/// User defined box.
		/// </summary>
		UserDefined,
	}
}
