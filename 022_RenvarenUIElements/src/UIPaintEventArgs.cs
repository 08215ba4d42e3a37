using System.Windows.Forms;
using System.Security.Permissions;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Occurs when a part of the element must be redrawn.
	/// </summary>
	public delegate void UIPaintEventArgsHandler(object sender, UIPaintEventArgs e);


}
