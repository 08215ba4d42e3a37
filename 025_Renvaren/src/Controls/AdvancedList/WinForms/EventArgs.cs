using System;

namespace Renvaren.Controls.AdvancedList
{
    public delegate void CellEventHandler(object sender, CellEventArgs e);

    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public delegate void ValidateDataEventHandler(object sender, ValidateDataArgs e);

    /// <summary>
    /// A cell of a row. CellIndex is the cell's place in the row template, -1 when no cell is at
    /// the point asked for (Cell is then null).
    /// </summary>
    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(Cell cell, int cellIndex, int rowIndex, Row dataRow)
        {
            Cell = cell;
            CellIndex = cellIndex;
            RowIndex = rowIndex;
            DataRow = dataRow;
        }

        public Cell Cell { get; private set; }
        public int CellIndex { get; private set; }
        public int RowIndex { get; private set; }
        public Row DataRow { get; private set; }
    }

    /// <summary>
    /// A row that was selected or deselected; DataRow.Selected tells which.
    /// </summary>
    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(int rowIndex, Row dataRow)
        {
            RowIndex = rowIndex;
            DataRow = dataRow;
        }

        public int RowIndex { get; private set; }
        public Row DataRow { get; private set; }
    }

    /// <summary>
    /// A row read from the data source before it joins the list. Handlers may change its
    /// templates or selection, or set Skip to leave it out.
    /// </summary>
    public class ValidateDataArgs : EventArgs
    {
        public ValidateDataArgs(Row dataRow)
        {
            DataRow = dataRow;
        }

        public Row DataRow { get; private set; }
        public bool Skip { get; set; }
    }
}
