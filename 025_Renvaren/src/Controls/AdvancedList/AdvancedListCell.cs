/*
 * Draws one list row as a row template's cells over a single data item, and turns touches on
 * button and editable cells into clicks or in-place editing. Setting Data subscribes to the item's
 * property changes so the row redraws whenever the item changes, while Template supplies the cells
 * and their bounds. When the item's computed row height differs from the template height, drawing,
 * hit testing and editing each stretch a cell's bounds for the moment and then restore them, so
 * the template's own bounds stay unchanged. A down touch records the hit cell, and the matching up
 * touch either raises ButtonClick or starts editing through the parent BaseListView.
 */
namespace Renvaren.Controls.AdvancedList
{
	using Renvaren.Controls.Tools;
	using Renvaren.Controls.CommonControls;
	using Renvaren.Controls.DetailView;

	using System;
	using System.Drawing;
	using System.ComponentModel;

	using Android.Content;
	using Android.Graphics;
	using Android.Views;

	/// <summary>
	/// Represents a single cell in AdvancedList.
	/// </summary>
	public class AdvancedListCell : BaseListCell, IDetailItemView
	{
		private DataSourceItem _data;
		private RowTemplate _template;
		/// <summary>
		/// Cell hit by the current down touch, kept until up or cancel; null when the touch began
		/// outside every button and editable cell.
		/// </summary>
		private Cell _clickedCell;
		/// <summary>
		/// Bounds of _clickedCell as hit-tested, already stretched to the row's height; later moves
		/// and the release are compared against these.
		/// </summary>
		private Rectangle _clickedCellBounds;
		private Renvaren.Controls.DetailView.DetailItem _item;

		/// <summary>
		/// Move, up and cancel act only while this pointer id is still found in the event.
		/// </summary>
		int _actionPointerId = -1; // indicating that the related pointer has been not already down

		/// <summary>
		/// Initializes a new instance of the <see cref="AdvancedListCell"/> class.
		/// </summary>
		public AdvancedListCell(Context context)
			: base(context)
		{
			_data = null;
			_template = null;
			_clickedCell = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Renvaren.Controls.AdvancedList.AdvancedListCell"/> class.
		/// </summary>
		/// <param name="handle">Handle to the unmanaged peer-object.</param>
		/// <param name="transfer">Specifies whether the runtime should destroy the peer-object or the peer object destroys itself.</param>
		public AdvancedListCell(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base(handle, transfer)
		{
		}

		/// <summary>
		/// Gets or sets the data represented by the cell.
		/// </summary>
		public DataSourceItem Data
		{
			get
			{
				return _data;
			}
			set
			{
				// The old item is unsubscribed first so the cell stops redrawing for an item it no
				// longer shows.
				var notify = _data as INotifyPropertyChanged;
				if (notify != null)
				{
					notify.PropertyChanged -= OnPropertyChanged;
				}

				_data = value;

				notify = _data as INotifyPropertyChanged;
				if (notify != null)
				{
					notify.PropertyChanged += OnPropertyChanged;
				}

				if (Parent != null)
				{
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Any property change on the item redraws the whole row.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Gets or sets the row template.
		/// </summary>
		public RowTemplate Template
		{
			get
			{
				return _template;
			}
			set
			{
				if (_template != value)
				{
					_template = value;

					if (Parent != null)
					{
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when a button cell was clicked.
		/// </summary>
		public event EventHandler<ButtonClickEventArgs> ButtonClick;

		/// <summary>
		/// Occurs when an embeded detailitem is active.
		/// </summary>
		public event EventHandler<AdvancedList.StartingEditEventArgs> StartingEdit;

		/// <summary>
		/// Gets or sets a detailitem contained into this cell.
		/// </summary>
		public Renvaren.Controls.DetailView.DetailItem Item
		{
			get
			{
				return _item;
			}
			set
			{
				// The outgoing item's ParentView is cleared so it no longer refers to this cell.
				if (_item != null)
				{
					_item.ParentView = null;
				}

				_item = value;

				if (_item != null)
				{
					_item.ParentView = this;
				}

				this.Invalidate();
			}
		}

		/// <summary>
		/// Removes the item.
		/// </summary>
		public void RemoveItem()
		{
			// Unlike the Item setter, this clears the field without resetting the item's
			// ParentView or redrawing.
			_item = null;
		}

		#region Visual part of the cell
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Going through the Data setter unsubscribes from the current item's
				// PropertyChanged.
				Data = null;
			}

			base.Dispose(disposing);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Width always comes from the spec. Height also comes from the spec unless a positive
			// computed row height (e.g. 80 gives 80) or a template overrides it.
			int width = View.MeasureSpec.GetSize(widthMeasureSpec);
			int height = View.MeasureSpec.GetSize(heightMeasureSpec);

			// Without a data item the height comes from the template or the measure spec.
			if (_data != null && _data.ComputedRowHeight > 0)
			{
				height = _data.ComputedRowHeight;
			}
			else if (_template != null)
			{
				height = _template.ComputeHeight(Data == null ? null : Data);
			}

			SetMeasuredDimension(width, height);
		}

		protected override void OnDraw(Canvas canvas)
		{
			bool selected = Selected || Pressed;

			if (_data != null && _template != null)
			{
				Rectangle frame = new Rectangle(0, 0, Width, Height);

				// A computed height equal to the template height needs no stretching and is
				// treated like no custom height; e.g. template 44 and computed 60 stretch every
				// cell and grow each clip by 16.
				int customRowHeight = _data.ComputedRowHeight;
				if (customRowHeight > 0 && customRowHeight == _template.Height)
				{
					customRowHeight = -1;
				}

				Cell cell;
				foreach (Cell templatesCell in _template.Cells)
				{
					cell = templatesCell;
					Paint cellPaint = cell.Paint;

					// Each cell draws under its own clip, which is restored before the next cell.
					int restoreCount = canvas.Save();

					Rectangle drawFrame = cell.Bounds;
					Rectangle orgBounds = cell.Bounds;
					if (customRowHeight > 0)
					{
						cell.AdjustBounds(customRowHeight, true);
						drawFrame.Height += customRowHeight - _template.Height;
						frame.Height = customRowHeight;
					}
					// A cell with negative width is clipped out to the row's right edge.
					canvas.ClipRect(drawFrame.Left, drawFrame.Top,
						drawFrame.Width >= 0 ? drawFrame.Right : frame.Right, drawFrame.Bottom);

					cell.Draw(canvas, frame, this.Data, selected, cellPaint);

					canvas.RestoreToCount(restoreCount);

					if (customRowHeight > 0)
					{
						// Puts back the template bounds changed by AdjustBounds.
						cell.Bounds = orgBounds;
					}
				}

			}
		}

		#region Touch event handling

		/// <summary>
		/// Override on touch event.
		/// </summary>
		/// <param name="e">Motion event.</param>
		/// <returns>Returns true if the event was handled, otherwise false.</returns>
		public override bool OnTouchEvent(MotionEvent e)
		{
			// Masking drops the pointer-index bits so multi-touch events compare as plain actions.
			MotionEventActions action = e.Action & MotionEventActions.Mask;
			if (action == MotionEventActions.Down)
			{
				_actionPointerId = e.GetPointerId(0);
				// Returning false for a down outside button and editable cells tells Android this
				// view takes no further events of that gesture.
				return this.TouchDown((int)e.GetX(), (int)e.GetY());
			}
			int index;
			if (action == MotionEventActions.Move)
			{
				// Move, up and cancel report the event as handled even when the tracked pointer is
				// absent.
				if ((index = e.FindPointerIndex(_actionPointerId)) >= 0)
				{
					this.TouchMoved((int)e.GetX(index), (int)e.GetY(index));
				}
				return true;
			}
			if (action == MotionEventActions.Up)
			{
				if ((index = e.FindPointerIndex(_actionPointerId)) >= 0)
				{
					this.TouchUp((int)e.GetX(index), (int)e.GetY(index));
				}
				return true;
			}
			if (action == MotionEventActions.Cancel)
			{
				if ((index = e.FindPointerIndex(_actionPointerId)) >= 0)
				{
					this.TouchCancelled((int)e.GetX(index), (int)e.GetY(index));
				}
				return true;
			}
			return base.OnTouchEvent(e);
		}

		private bool TouchDown(int x, int y)
		{
			bool result = false;
			_clickedCell = this.GetCellAtPos(out _clickedCellBounds, x, y);
			ButtonCell buttonCell = _clickedCell as ButtonCell;
			if (buttonCell != null)
			{
				buttonCell.Pressed = true;
				this.Invalidate(
                    _clickedCellBounds.Left, 
                    _clickedCellBounds.Top, 
                    _clickedCellBounds.Right, 
                    _clickedCellBounds.Bottom);
			}
			result = (_clickedCell is EditableCell || buttonCell != null);
			return result;
		}

		private void TouchMoved(int x, int y)
		{
			ButtonCell buttonCell = _clickedCell as ButtonCell;
			if (buttonCell != null)
			{
				bool pressed = buttonCell.Pressed;
				// The pressed look follows whether the pointer is still inside the button, and the
				// row redraws only on a change.
				bool pressed2 = _clickedCellBounds.Contains(x, y);
				if (pressed != pressed2)
				{
					buttonCell.Pressed = pressed2;
					this.Invalidate(_clickedCellBounds.Left, _clickedCellBounds.Top, _clickedCellBounds.Right, 
						_clickedCellBounds.Bottom);
				}
			}
		}

		private void TouchUp(int x, int y)
		{
			if (_clickedCell != null)
			{
				ButtonCell buttonCell = _clickedCell as ButtonCell;
				if (buttonCell != null)
				{
					buttonCell.Pressed = false;
					this.Invalidate(
                        _clickedCellBounds.Left, 
                        _clickedCellBounds.Top, 
                        _clickedCellBounds.Right, 
                        _clickedCellBounds.Bottom);
					// A click is raised only when the release lands inside the button's bounds.
					if (_clickedCellBounds.Contains(x, y))
					{
						EventHandler<ButtonClickEventArgs> buttonClick = ButtonClick;
						if (buttonClick != null)
						{
							buttonClick(this, new ButtonClickEventArgs()
							{
								Cell = buttonCell,
								Name = buttonCell.Name
							}
							);
						}
					}
				}
				var ec = _clickedCell as EditableCell;
				// Editing starts only for a release inside an editable cell of an attached row
				// with data, and not when that cell is already in edit.
				if (ec != null && _clickedCellBounds.Contains(x, y) && this.Parent != null && Data != null
					&& Data.CellInEdit != ec)
				{
					this.StartEditing(new System.Drawing.Point(x, y), ec, _clickedCellBounds);
				}
			}
			// Cleared in every case so the next gesture starts fresh.
			_clickedCell = null;
		}

		private void TouchCancelled(int x, int y)
		{
			ButtonCell buttonCell = _clickedCell as ButtonCell;
			if (buttonCell != null)
			{
				buttonCell.Pressed = false;
				this.Invalidate(_clickedCellBounds.Left, _clickedCellBounds.Top, _clickedCellBounds.Right, _clickedCellBounds.Bottom);
			}
			_clickedCell = null;
		}

		/// <summary>
		/// Gets the cell at specified location.
		/// </summary>
		/// <returns>The cell at point.</returns>
		/// <param name="cellBounds">Cell bounds.</param>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		private Cell GetCellAtPos(out Rectangle cellBounds, int x, int y)
		{
			// Cells are scanned from last to first, so the one drawn on top wins overlapping hits.
			// Only button and editable cells can be hit, and the bounds returned are the stretched
			// ones.
			Cell cellAtPos = null;
			cellBounds = new Rectangle();

			if ((this._template != null))
			{
				int customRowHeight = _data == null ? -1 : _data.ComputedRowHeight;
				if (customRowHeight > 0 && customRowHeight == _template.Height)
				{
					customRowHeight = -1;
				}

				for (int num = this._template.Cells.Count - 1; num >= 0; num--)
				{
					Cell cell = this._template.Cells[num] as ButtonCell;
					if (cell == null)
					{
						cell = this._template.Cells[num] as EditableCell;
					}
					if (cell != null)
					{
						Rectangle orgBounds = cell.Bounds;
						if (customRowHeight > 0)
						{
							orgBounds = cell.Bounds;
							cell.AdjustBounds(customRowHeight, true);
						}
						bool hit = cell.Bounds.Contains(x, y);
						if (hit)
						{
							cellAtPos = cell;
							cellBounds = cellAtPos.Bounds;
						}
						if (customRowHeight > 0)
						{
							cell.Bounds = orgBounds;
						}
						if (hit)
						{
							break;	// we found it, end the loop
						}
					}
				}
			}
			return cellAtPos;
		}
		#endregion


		#endregion

		internal void  StartEditing(EditableCell editableCell)
		{
			// Editing without a touch: the cell's bounds are measured at this row's height with
			// the template bounds restored, and (-1, -1) stands for no touch position.
			int customRowHeight = _data == null ? -1 : _data.ComputedRowHeight;
			if (_data != null && _data.ComputedRowHeight > 0 && _data.ComputedRowHeight == _template.Height)
			{
				customRowHeight = -1;
			}
			Rectangle orgBounds = new Rectangle();
			if (customRowHeight > 0)
			{
				orgBounds = editableCell.Bounds;
				editableCell.AdjustBounds(customRowHeight, true);
			}

			Rectangle bounds = editableCell.Bounds;
			if (customRowHeight > 0)
			{
				editableCell.Bounds = orgBounds;
			}

			this.StartEditing(new System.Drawing.Point(-1, -1), editableCell, bounds);
		}

		private void StartEditing(System.Drawing.Point position, EditableCell editableCell, Rectangle bounds)
		{
			var listView = this.Parent as BaseListView;
			// If this row's item already has a cell in edit, the parent list finishes that edit
			// before the new one begins.
			if (Data.CellInEdit != null && listView != null)
			{
				listView._FinishEditing(false);
			}

			int row = listView.RowViewPosition(this);

			AdvancedList.StartingEditEventArgs startingEditEvent = new Renvaren.Controls.AdvancedList.StartingEditEventArgs()
			{
				Row = row,
				CellSource = editableCell.CellSource,
				Data = this.Data.Data
			}
			;

			// A handler can set Cancel, in which case nothing else changes.
			var hndlr = StartingEdit;
			if (hndlr != null)
			{
				hndlr(this, startingEditEvent);
			}
			if (!startingEditEvent.Cancel)
			{
				// The cell may return a detail item to host its editor; that item gets the list as
				// its parent and the cell's height, and becomes Item before StartEdit. When no
				// item comes back, the row only redraws.
				DetailItem item = editableCell.StartEditing(position, Data, Selected);
				if (item != null)
				{
					item.SetParent(listView);
					item.ItemHeight = bounds.Height;
					Item = item;
					item.StartEdit(bounds);
				}
				else
				{
					Invalidate();
				}

				// Marking the cell in edit is what keeps a later release on the same cell from
				// starting editing again.
				Data.CellInEdit = editableCell;
				EditInfo selectedItem = new EditInfo(item)
				{ RowIndex = row, DataSource = Data }
				;
				listView._SelectedItem = selectedItem;
			}
		}

	}

}
