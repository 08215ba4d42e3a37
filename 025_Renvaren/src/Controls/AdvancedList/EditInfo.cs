/*
 * Ties a DetailItem editor to the row being edited. When the editor reports a change, the new
 * value is written through the row's cell in edit and Changed is raised. Dispose calls
 * SafeFinishEdit(false), unhooks the editor and clears the row's CellInEdit.
 */
using System;
using Renvaren.Controls.DetailView;

namespace Renvaren.Controls.AdvancedList
{
	internal class EditInfo : Disposable
	{
        public event EventHandler Changed;

		public EditInfo(DetailItem item)
		{
			if (item != null)
				item.Changed += OnDetailItemChanged;
			DetailItem = item;
		}

		public int RowIndex { get; set; }
		/// <summary>
		/// Must be assigned before the editor raises Changed or this object is disposed, since both
		/// use it directly.
		/// </summary>
		public DataSourceItem DataSource { get; set; }
		public DetailItem DetailItem { get; private set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                DetailItem item = DetailItem;
                if (item != null)
                {
                    item.SafeFinishEdit(false);
                    item.Changed -= OnDetailItemChanged;
                    DetailItem = null;
                }

                DataSource.CellInEdit = null;
                DataSource = null;
			}

			base.Dispose(disposing);
		}

		void OnDetailItemChanged(object sender, EventArgs e)
		{
			DetailItem item = DetailItem;
			// The row's cell in edit is taken as an EditableCell, and its UpdateValue writes the
			// editor value into the bound object.
			EditableCell cell = DataSource.CellInEdit as EditableCell;
			cell.UpdateValue(DataSource, item.Value);

			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}
