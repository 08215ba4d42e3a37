using System.Windows.Forms;
using Renvaren.UIElements;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Arranges and displays data in a form of a table.
	/// </summary>
	internal class UITable : UIListView
	{
		public UITable() : base()
		{			
			// Turns off cell width alignment so columns keep their own widths.
			SetFlags(ScrollViewFlags.AlignCellWidth, false);
		}		
	}
}
