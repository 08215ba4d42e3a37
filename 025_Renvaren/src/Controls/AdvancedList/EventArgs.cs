using System;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Event arguments click on control line.
	/// </summary>
	public class RowClickEventArgs : EventArgs
	{
		/// <summary>
		/// Represents the index line, where the event happened.
		/// </summary>
		public int RowIndex
		{
			get { return rowIndex; }
			set { rowIndex = value; }
		}
		/// <summary>
		/// No range check is made here; the value is whatever the raiser assigns.
		/// </summary>
		private int rowIndex;

		/// <summary>
		/// The data that are represented the row.
		/// </summary>
		public object Data
		{
			get { return data; }
			set { data = value; }
		}

		/// <summary>
		/// Stays null until the raiser sets it; handlers should expect a missing row value.
		/// </summary>
		private object data = null;
	}

	/// <summary>
	/// Event type for clickable cells.
	/// </summary>
	public class ListCellEventArgs : RowClickEventArgs
	{
		/// <summary>
		/// Cell where the event happened.
		/// </summary>
		public Cell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		/// <summary>
		/// Data that the cell displays.
		/// </summary>
		public object CellData
		{
			get { return cellData; }
			set { cellData = value; }
		}

		/// <summary>
		/// True - 
		/// after a event will not be triggered RowClick.
		/// </summary>
		public bool CancelRowClick
		{
			get { return cancelRowClick; }
			set { cancelRowClick = value; }
		}

		/// <summary>
		/// Starts false, so a row tap still follows a cell tap unless a cell handler sets this to
		/// true.
		/// </summary>
		private bool cancelRowClick = false;
		private Cell cell;
		/// <summary>
		/// Can differ from Data, which the base class keeps for the whole row.
		/// </summary>
		private object cellData;
	}

	/// <summary>
	/// Event arguments to button.
	/// </summary>
	public class ButtonClickEventArgs : EventArgs
	{
		/// <summary>
		/// Repressedt index of the row,
		/// where the button is located.
		/// </summary>
		public int RowIndex
		{
			get { return rowIndex; }
			set { rowIndex = value; }
		}
		private int rowIndex;

		/// <summary>
		/// Represented by the button name.
		/// </summary>
		public String Name
		{
			get { return name; }
			set { name = value; }
		}
		private String name;

		/// <summary>  
		/// Link to button.
		/// </summary>
		public ButtonCell Cell
		{
			get { return cell; }
			set { cell = value; }
		}

		/// <summary>
		/// Typed as ButtonCell, unlike the plain Cell in ListCellEventArgs.
		/// </summary>
		private ButtonCell cell;
	}
}
