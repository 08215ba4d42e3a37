using System;
using System.Drawing;
using System.Collections;
using Android.Graphics;
using Android.Views;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Row Template used as a layout style of the listview.
	/// </summary>
	public class RowTemplate
	{
		readonly CellCollection _cells;
		int _width;
		int _height;
		int _defaultHeight;
		int _autoheightCells;
		bool _cloned;

		private RowTemplate()
		{
			_cloned = false;
			Name = string.Empty;
			_width = 0;
			_height = 0;
			// -1 marks that no reference height for vertical anchoring has been recorded yet.
			_defaultHeight = -1;
			// Horizontal anchor offsets are computed against this width until Width is set.
			DefaultWidth = 320;
			_autoheightCells = 0;
			_cells = new CellCollection();
			_cells.CellAdded = new Action<Cell>(this.CellAdded);
		}

		/// <summary>
		/// Creates a new RowTemplate instance for given View.
		/// </summary>
		/// <param name="context">ADK context</param>
		public RowTemplate(Android.Content.Context context) : this()
		{
			this.BackColor = new Android.Graphics.Color(ThemeHelper.GetThemeBackgroundColor(context));
			this.ForeColor = new Android.Graphics.Color(ThemeHelper.GetThemeTextColorPrimary(context));
		}

		/// <summary>
		/// Gets or sets the name of this template.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets <see cref="CellCollection"/> that contains all cells for this tempalte
		/// </summary>
		public CellCollection Cells { get { return _cells; } }

		/// <summary>
		/// Gets or sets width of the row, If empty, widths of columns will be used as row's width.
		/// </summary>
		public int Width
		{
			get { return _width; }
			set
			{
				// Anchor offsets are computed only on the first change from zero to a positive
				// width; later changes just stretch or move cells against the offsets already
				// stored.
				bool initial = _width == 0 && value > 0;
				_width = value;
				if (_width > 0)
				{
                    foreach (Cell c in _cells)
					{
						if (initial)
							c.ComputeAnchorOffsets(DefaultWidth, false);
						c.AdjustBounds(_width, false);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets default width for the anchoring.
		/// </summary>
		public int DefaultWidth { get; set; }

		/// <summary>
		/// Gets or sets height of the row, if empty, default height is used.
		/// </summary>
		public int Height
		{
			get { return _height; }
			set
			{
				// A clone recomputes offsets on its first height assignment, because it was built
				// with the private constructor and had no reference height.
				bool initial = _cloned || (_height == 0 && value > 0);
				_height = value;
				// The first height set, or the first one after cloning, becomes the reference
				// height for vertical anchoring.
				if (_defaultHeight == -1 || _cloned)
					_defaultHeight = _height;
				_cloned = false;
				if (_height > 0)
				{
                    foreach (Cell c in _cells)
					{
						if (initial)
							c.ComputeAnchorOffsets(_defaultHeight, true);
						c.AdjustBounds(_height, true);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the default background color of the cells.
		/// </summary>
		public Android.Graphics.Color BackColor { get; set; }

		/// <summary>
		/// Gets or sets the default text color of the cells.
		/// </summary>
		public Android.Graphics.Color ForeColor { get; set; }

		/// <summary>
		/// Creates a copy of this instance
		/// </summary>
		/// <returns>A copy of this instance</returns>
		public virtual RowTemplate Clone()
		{
			RowTemplate copy = new RowTemplate();
            foreach (Cell c in _cells)
				copy.Cells.Add(c.Clone());
			copy.BackColor = this.BackColor;
			copy.ForeColor = this.ForeColor;
			copy.DefaultWidth = this.DefaultWidth;
			// Width is set before Height and after the cells, so the setters adjust the copied
			// cells; _cloned is set last so the next Height assignment resets the reference
			// height.
			copy.Width = this.Width;
			copy.Height = this.Height;
			copy.Name = this.Name;
			copy._cloned = true;
			return copy;
		}

		/// <summary>
		/// Computes actual height of rows, if it contains auto height cells.
		/// </summary>
		/// <param name="data">Data associated with the row</param>
		/// <returns>Computed height of the row</returns>
		public int ComputeHeight(DataSourceItem data)
		{
			int h = Height;
			if (_autoheightCells > 0)
			{
				// A zero or negative Width falls back to DefaultWidth for measuring text.
				int w = Width <= 0 ? DefaultWidth : Width;
                foreach (Cell c in _cells)
				{
					if (c.Style.AutoHeight)
					{
						int ch = c.Bounds.Height;
						int rh = c.RequiredHeight(data, w);
						// The row grows by however much the cell's required height exceeds its
						// template height. Example: Height 40, cell height 20, required 50 gives a
						// row of 70.
						int diff = Height + rh - ch;
						if (diff > h)
							h = diff;
					}
				}
				// -1 records that no auto-height cell grew the row, so the template height
				// applies.
				data.ComputedRowHeight = h == Height ? -1 : h;
			}
			return h;
		}

		void SetHasAutoHeight(bool ah)
		{
			if (ah)
			{
				_autoheightCells++;
			}
			else
			{
				_autoheightCells--;
				// Clamped at zero so extra decrements cannot leave a negative count.
				if (_autoheightCells < 0)
					_autoheightCells = 0;
			}
		}

		void CellAdded(Cell c)
		{
			if (c.Style.AutoHeight)
				SetHasAutoHeight(true);
			// Horizontal offsets always use DefaultWidth; vertical offsets are computed only once
			// a reference height exists.
			c.ComputeAnchorOffsets(DefaultWidth, false);
			if (_width > 0)
				c.AdjustBounds(_width, false);
			if (_defaultHeight != -1)
				c.ComputeAnchorOffsets(_defaultHeight, true);
		}

		/// <summary>
		/// Clears cached data and styles for all cells in this template.
		/// </summary>
		public void ClearCellCache()
		{
			foreach (Cell c in _cells)
				c.ClearCache();
		}

		/// <summary>
		/// Gets the cell at a given position in the row.
		/// </summary>
		/// <param name="x">X coordinate</param>
		/// <param name="y">Y coordinate</param>
		/// <returns>Cell at the position or null</returns>
		public Cell HitTest(int x, int y)
		{
            foreach (Cell c in _cells)
			{
				Rectangle r = c.Bounds;
				// A negative width means the cell stretches to the right edge of the row.
				if (r.Width < 0)
					r.Width = (this.Width - r.Left);
				if (r.Contains(x, y))
					return c;
			}
			return null;
		}

		/// <summary>
		/// Collection of cells for RowTemplate.
		/// </summary>
		public class CellCollection : System.Collections.CollectionBase
		{
			internal Action<Cell> CellAdded { get; set; }

			void OnCellAdded(Cell c) { if (CellAdded != null) CellAdded(c); }


			/// <summary>
			/// Adds <see cref="Cell"/> to this collection.
			/// </summary>
			/// <param name="c">Cell</param>
			public int Add(Cell c)
			{
				int idx = base.List.Add(c);
				this.OnCellAdded(c);
				return idx;
			}

			/// <summary>
			/// Inserts <see cref="Cell"/> at a given position in this collection.
			/// </summary>
			/// <param name="c">Cell</param>
			/// <param name="index">Index where the item is to be inserted</param>
			/// <returns>Index where item was inserted</returns>
			public int Insert(Cell c, int index)
			{
				// A negative index appends, and the insert returns the append index.
				if (index < 0)
					return this.Add(c);
				base.List.Insert(index, c);
				this.OnCellAdded(c);
				return index;
			}

			/// <summary>
			/// Gets or sets <see cref="Cell"/> at a given index.
			/// </summary>
			public Cell this[int i]
			{
				get { return (Cell)List[i]; }
				// Replacing a cell by index or by name skips CellAdded, so its anchors and the
				// auto-height count are not updated.
				set { List[i] = value; }
			}

			/// <summary>
			/// Gets or sets <see cref="Cell"/> with a given name.
			/// </summary>
			public Cell this[string name]
			{
				get
				{
                    foreach (Cell c in base.List)
					{
						// Throws if a cell's Name is null; the first match wins.
						if (c.Name.Equals (name))
							return c;
					}
					return null;
				}
				set
				{
					var l = base.List;
					int cnt = l.Count;
					for (int i = 0; i < cnt; i++)
					{
						Cell c = (Cell)l[i];
						if (c.Name.Equals(name))
						{
							l[i] = value;
							return;
						}
					}
				}
			}
		}
	}
}
