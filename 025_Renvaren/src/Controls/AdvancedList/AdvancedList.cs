/*
 * Displays a data-bound list whose rows are drawn by row templates made of text, image and button
 * cells, on top of the base list view's scrolling and row recycling. Assigning DataSource wraps
 * the source in an IDataSource provider. The base view then asks RowCount, GetRowHeight and
 * GetRowView for each position, and GetRowTemplate picks each row's template from the selector,
 * the selected-row index or the default index. Rows load in chunks: showing the last loaded row
 * pulls the next chunk, sized to about one screen. Taps become posted cell, row and button events,
 * and one EditInfo tracks in-place editing of a single row under an optional static header.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;

using Renvaren.Controls.Tools;
using Renvaren.Controls.DetailView;

using Color = Android.Graphics.Color;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Changes to rows, selection or templates end in DataSetChanged so the base view re-queries
	/// rows; pure repaints use Invalidate instead.
	/// </summary>
	public class AdvancedList : BaseListView
	{
		#region Private fields

		private IDataTemplateSelector _templateSelector;
		private TemplateSet _rowTemplates;
		/// <summary>
		/// Default template index; -1 means none was chosen, and GetRowTemplate then falls back to
		/// template 0.
		/// </summary>
		private int _rowTemplateIndex;
		/// <summary>
		/// Template for the selected or highlighted row; when out of range, GetRowTemplate falls
		/// back to _rowTemplateIndex.
		/// </summary>
		private int _selectedRowTemplateIndex;
		/// <summary>
		/// _selectedIndex is the row chosen by a tap or by SelectedIndex. _highlightedIndex is the
		/// row under the finger while PreviewSelection is on, and while it is valid it takes the
		/// selected look instead of _selectedIndex.
		/// </summary>
		private int _selectedIndex, _highlightedIndex;
		/// <summary>
		/// Built once from the platform list selector, then shared by every selected row whose
		/// template background is fully transparent.
		/// </summary>
		private Drawable _selectedBkg;

		/// <summary>
		/// _dataSource is the caller's raw source; _data is the provider wrapping it, rebuilt each
		/// time DataSource is assigned.
		/// </summary>
		private IEnumerable _dataSource;
		private IDataSource _data;
		private bool _delayedLoad;
		/// <summary>
		/// Rows fetched per delayed load; starts at 1 and is recomputed by the TemplateIndex setter
		/// to roughly one screen of rows.
		/// </summary>
		private int _optimalChunkSize;

		private View _staticHeaderView;
		/// <summary>
		/// Template index of a header created by StaticHeaderTemplateIndex; -1 when the header is
		/// absent or is a caller-supplied view.
		/// </summary>
		private int _staticHeaderIndex;
		/// <summary>
		/// Every AdvancedListCell made by GetRowView, kept so DestroyDataSource can detach their
		/// data; cleared only on Dispose.
		/// </summary>
		private List<AdvancedListCell> _rowViews;
		private Paint _paint;

		#endregion

		#region Constructors

		public AdvancedList(Context context)
			: base(context)
		{
			Initialize();
		}

		#endregion

		#region Private and protected methods

		/// <summary>
		/// Non-row children such as the static header: OnMeasure measures them first, and DrawChild
		/// never clips them to the row area.
		/// </summary>
		protected List<View> StaticViews
		{
			get;
			private set;
		}

		void Initialize()
		{
			// Lets children draw into the padding area instead of being cut at it.
			SetClipToPadding(false);

			_dataSource = null;
			_data = null;
			_delayedLoad = true;
			_optimalChunkSize = 1;

			_rowTemplates = new TemplateSet();
			_rowTemplateIndex = -1;
			_selectedRowTemplateIndex = -1;
			_selectedIndex = InvalidIndex;
			_highlightedIndex = InvalidIndex;

			_staticHeaderView = null;
			_staticHeaderIndex = -1;
			_rowViews = new List<AdvancedListCell>();
			StaticViews = new List<View>();
		}

		/// <summary>
		/// The provider is torn down first so a binding list stops calling OnDataChanged. The
		/// header is removed from the view tree before it is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyDataSource();
				_rowViews.Clear();
				StaticViews.Clear();
				if (_staticHeaderView != null)
				{
					RemoveView(_staticHeaderView);
					_staticHeaderView.Dispose();
					_staticHeaderView = null;
				}
				if (_paint != null)
				{
					_paint.Dispose();
					_paint = null;
				}
				_selectedBkg = null;
			}
			base.Dispose(disposing);
		}

		public string Name { get; set; }

		public bool PreviewSelection { get; set; }

		/// <summary>
		/// Turning delayed loading off loads all remaining rows at once, since Int32.MaxValue asks
		/// for everything; the list refreshes only when LoadDataChunk returns true. Turning it back
		/// on has no immediate effect.
		/// </summary>
		public bool UseDelayedLoad
		{
			get
			{
				return _delayedLoad;
			}
			set
			{
				_delayedLoad = value;
				if (!_delayedLoad && _data != null && !_data.AllDataLoaded)
				{
					if (_data.LoadDataChunk(Int32.MaxValue))
					{
						DataSetChanged(false, null);
					}
				}
			}
		}

		public event EventHandler VisibilityChanged;

		public IDataTemplateSelector ItemTemplateSelector
		{
			get
			{
				return _templateSelector;
			}
			set
			{
				// Reassigning the same selector does nothing; a new one re-queries all rows
				// because each row's template may change.
				if (value != _templateSelector)
				{
					_templateSelector = value;
					DataSetChanged(false, null);
				}
			}
		}

		public TemplateSet RowTemplates
		{
			get
			{
				return _rowTemplates;
			}
		}

		/// <summary>
		/// Returns null when there are no templates or no provider. Otherwise the selector is asked
		/// first; if it returns null, the selected-row index (for the selected row), then the
		/// default index, then 0 is used. Example: 3 templates, selected index 5, default -1: for
		/// the selected row 5 is out of range, -1 is out of range, so template 0.
		/// </summary>
		protected RowTemplate GetRowTemplate(int position)
		{
			RowTemplate result = null;
			if (_rowTemplates != null && _rowTemplates.Count > 0 && _data != null)
			{
				// Only one row gets the selected look: the highlighted row during a press,
				// otherwise the selected row.
				bool selected = position == _highlightedIndex || (_highlightedIndex == InvalidIndex && position == _selectedIndex);

				object data = null;
				// Positions outside the loaded rows still get a template; the selector then
				// receives null data.
				if (position >= 0 && position < _data.Count)
				{
					DataSourceItem item = _data[position];
					if (item != null)
					{
						data = item.Data;
					}
				}
				if (_templateSelector != null)
				{
					result = (RowTemplate)_templateSelector.SelectTemplate(_rowTemplates, data, selected);
				}
				if (result == null)
				{
					int templateCount = _rowTemplates.Count;
					int templateIndex = -1;
					if (selected)
					{
						templateIndex = _selectedRowTemplateIndex;
					}
					if (templateIndex < 0 || templateIndex >= templateCount)
					{
						templateIndex = _rowTemplateIndex;
					}
					if (templateIndex < 0 || templateIndex >= templateCount)
					{
						templateIndex = 0;
					}
					result = _rowTemplates[templateIndex];
				}
			}
			return result;
		}

		/// <summary>
		/// Any existing provider is destroyed first so change handlers are not attached twice. Only
		/// BindingListDataSource is subscribed, as it is the one provider here with a Changed
		/// event.
		/// </summary>
		void CreateDataSource()
		{
			if (_data != null)
			{
				DestroyDataSource();
			}
			_data = CreateDataProvider(DataSource);
			BindingListDataSource data = _data as BindingListDataSource;
			if (data != null)
			{
				data.Changed += OnDataChanged;
			}
		}

		/// <summary>
		/// Checks run from most to least specific type: an IBindingList is also an IList, and an
		/// IList is also an IEnumerable. A null source yields a null provider, which RowCount
		/// reports as zero rows.
		/// </summary>
		protected virtual IDataSource CreateDataProvider(object dataSource)
		{
			IDataSource data = null;
			if (dataSource != null)
			{
				if (dataSource is IBindingList)
				{
					data = new BindingListDataSource((IBindingList)dataSource);
				}
				else if (dataSource is IList)
				{
					data = new ListDataSource((IList)dataSource);
				}
				else if (dataSource is IEnumerable)
				{
					data = new EnumerableDataSource((IEnumerable)dataSource);
				}
				else
				{
					throw new NotSupportedException("This type of data source is not supported");
				}
			}
			return data;
		}

		/// <summary>
		/// Unsubscribes from change events, clears Data on every created row view so none keeps an
		/// item of the old source, and disposes the provider when it is disposable.
		/// </summary>
		void DestroyDataSource()
		{
			BindingListDataSource data = _data as BindingListDataSource;
			if (data != null)
			{
				data.Changed -= OnDataChanged;
			}
			foreach (AdvancedListCell view in _rowViews)
			{
				view.Data = null;
			}
			IDisposable it = _data as IDisposable;
			if (it != null)
			{
				it.Dispose();
			}
			_data = null;
		}

		/// <summary>
		/// Short-circuits once all data is loaded. Returns whether a chunk was loaded and does not
		/// refresh the list itself.
		/// </summary>
		private bool LoadDelayedData()
		{
			return _data != null && !_data.AllDataLoaded && _data.LoadDataChunk(_optimalChunkSize);
		}

		public void Refresh()
		{
			Invalidate();
		}

		public void ReloadData()
		{
			DataSetChanged(false, null);
		}

		/// <summary>
		/// Keeps every template's width equal to the list width; OnLayout calls it after each
		/// layout.
		/// </summary>
		private void ResizeTemplates(int width)
		{
			if (_rowTemplates != null)
			{
				foreach (var template in _rowTemplates)
				{
					template.Width = width;
				}
			}
		}

		public override ViewStates Visibility
		{
			get
			{
				return base.Visibility;
			}
			// VisibilityChanged fires only when the visibility actually changes.
			set
			{
				if (base.Visibility != value)
				{
					base.Visibility = value;
					if (VisibilityChanged != null)
					{
						VisibilityChanged(this, EventArgs.Empty);
					}

				}
			}
		}

		/// <summary>
		/// Width is always taken exactly. Static views are measured first against the height still
		/// left. With an AtMost height and rows present, row heights plus separators between rows
		/// are summed until the limit is reached and then capped. Example: limit 500, header 60,
		/// rows 100, separator 2: 160, 262, 364, 466, 568, capped to 500. With only two rows the
		/// result is 262. Other modes use the full given height.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			int usedHeight = 0;
			int useWidthMeasureSpec = MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpecMode.Exactly);

			foreach (View v in StaticViews)
			{
				if (v.Visibility != ViewStates.Gone)
				{
					v.Measure(useWidthMeasureSpec, MeasureSpec.MakeMeasureSpec(height - usedHeight, MeasureSpecMode.AtMost));
					usedHeight += v.MeasuredHeight;
				}
			}

			int rowCount = RowCount;
			int separatorHeight = SeparatorHeight;
			if (heightMode == MeasureSpecMode.AtMost && rowCount > 0)
			{
				int i = 0;
				while (usedHeight < height && i < rowCount)
				{
					usedHeight += GetRowHeight(i) + (i > 0 ? separatorHeight : 0);
					++i;
				}
				usedHeight = Math.Min(usedHeight, height);
			}
			else
			{
				usedHeight = height;
			}

			SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), usedHeight);
		}

		/// <summary>
		/// The header is placed so its bottom meets ClippingListTop, the top of the row area. After
		/// the base lays out rows and templates are resized, the header is brought to the front so
		/// scrolled rows cannot cover it.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (_staticHeaderView != null && _staticHeaderView.Visibility != ViewStates.Gone)
			{
				int fixedBottom = ClippingListTop;
				_staticHeaderView.Layout(0, fixedBottom - _staticHeaderView.MeasuredHeight, r - l, fixedBottom);
			}

			base.OnLayout(changed, l, t, r, b);
			ResizeTemplates(r - l);

			if (_staticHeaderView != null && _staticHeaderView.Visibility == ViewStates.Visible)
				_staticHeaderView.BringToFront();
		}

		/// <summary>
		/// Draws only for an empty list: the text from GetEmptyListText, wrapped to the width,
		/// centered, in navy at the theme text size. The paint is created once and reused.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			if (RowCount == 0)
			{
				// A local copy keeps the delegate from changing between the null check and the
				// call.
				Func<object, string> getEmptyListText = GetEmptyListText;
				if (getEmptyListText != null)
				{
					string text = getEmptyListText(this);
					if (!string.IsNullOrEmpty(text))
					{
						if (_paint == null)
						{
							_paint = new Paint(PaintFlags.AntiAlias | PaintFlags.SubpixelText);
							_paint.Color = Color.Navy;
							_paint.TextSize = ThemeHelper.GetThemeTextSize(Context);
						}
						int actualWidth;
						int textHeight = TextDrawer.GetTextHeight(text, _paint, Width, out actualWidth);
						// Example: height 400 and text height 40 give a top of 180, centering the
						// text vertically.
						Rectangle r = new Rectangle(0, (Height - textHeight) / 2, Width, textHeight);
						TextDrawer.DrawText(canvas, text, r, Paint.Align.Center, _paint, true, 1f);
					}
				}
			}
		}

		/// <summary>
		/// A row crossing the top or bottom of the row area is drawn under a clip to that area so
		/// it cannot paint over the header. Rows fully inside skip the canvas save and restore.
		/// </summary>
		protected override bool DrawChild(Canvas canvas, View child, long drawingTime)
		{
			// clip list items only
			if ((child.Top < ClippingListTop || child.Bottom > ClippingListBottom) && !StaticViews.Contains(child))
			{
				int restoreCount = canvas.Save();
				canvas.ClipRect(0, ClippingListTop, Width, ClippingListBottom);
				bool ret = base.DrawChild(canvas, child, drawingTime);
				canvas.RestoreToCount(restoreCount);
				return ret;
			}
			else
			{
				return base.DrawChild(canvas, child, drawingTime);
			}
		}

		/// <summary>
		/// An empty list consumes every touch and posts EmptyListClick on Up. Otherwise the base
		/// handles scrolling and taps. With PreviewSelection, a Down in click state highlights the
		/// row under the finger, and a Move that leaves click state removes the highlight. Returns
		/// false only when the base did not handle the event.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			MotionEventActions action = e.Action;
			if (RowCount == 0)
			{
				if (action == MotionEventActions.Up)
				{
					EventHandler e2 = EmptyListClick;
					if (e2 != null)
					{
						Post(() => e2(this, EventArgs.Empty));
					}
				}
				return true;
			}
			else if (base.OnTouchEvent(e))
			{
				if (PreviewSelection)
				{
					// The mask drops the pointer-index bits so multi-touch actions match the plain
					// cases.
					switch (action & MotionEventActions.Mask)
					{
						case MotionEventActions.Down:
							if(ListState == TouchState.Click)
							{
								int x = (int)e.GetX();
								int y = (int)e.GetY();

								int index;
								GetContainingChild(x, y, out index);
								_highlightedIndex = index;
								DataSetChanged(false, null);
							}
							break;
						case MotionEventActions.Move:
							if (ListState != TouchState.Click && _highlightedIndex != InvalidIndex)
							{
								_highlightedIndex = InvalidIndex;
								DataSetChanged(false, null);
							}
							break;
						default:
							// Other actions such as Up clear the highlight without a refresh here.
							_highlightedIndex = InvalidIndex;
							break;
					}
				}
				return true;
			}
			return false;
		}

		#endregion

		#region Events / item click

		public event EventHandler<RowClickEventArgs> RowClick;
		public event EventHandler<ButtonClickEventArgs> ButtonClick;
		public event EventHandler<ListCellEventArgs> CellClick;
		public Func<object, string> GetEmptyListText { get; set; }
		public event EventHandler EmptyListClick;

		/// <summary>
		/// Any edit is ended first. RowIndex is filled from the button's row view, and the handler
		/// is posted.
		/// </summary>
		private void OnButtonClick(object sender, ButtonClickEventArgs e)
		{
			if (_editItem != null)
			{
				_FinishEditing(false);
			}
			EventHandler<ButtonClickEventArgs> eh = ButtonClick;
			if (eh != null)
			{
				e.RowIndex = RowViewPosition((View)sender);
				// post the event processing, so we could close any popup
				Post(() => eh(this, e));
			}
		}

		/// <summary>
		/// Either argument may be null. Inside the posted action the handlers are read again, so
		/// changes to subscriptions made in the meantime take effect. The cell handler runs first
		/// and can stop the row event through CancelRowClick.
		/// </summary>
		private void OnCellRowClick(ListCellEventArgs cE, RowClickEventArgs rE)
		{
			EventHandler<ListCellEventArgs> ehC = CellClick;
			EventHandler<RowClickEventArgs> ehR = RowClick;
			// && binds tighter than ||: a cell handler with cell args, or a row handler with row
			// args.
			if (ehC != null && cE != null || ehR != null && rE != null)
			{
				// post the evend processing, so we could close any popup
				Post(() =>
				{
					bool suppressRowClick = false;
					ehC = CellClick;
					ehR = RowClick;
					if (ehC != null && cE != null)
					{
						ehC(this, cE);
						suppressRowClick = cE.CancelRowClick;
					}
					if (!suppressRowClick && ehR != null && rE != null)
					{
						ehR(this, rE);
					}
				});
			}
		}

		/// <summary>
		/// Ends any edit, records the selection and hit-tests the template at the tap point. Button
		/// cells are skipped because their taps go through OnButtonClick. Then the list is
		/// refreshed, the row is scrolled into view and the cell and row events are posted.
		/// </summary>
		protected internal override void OnItemClick(int position, View item, int x, int y)
		{
			if (_editItem != null)
			{
				_FinishEditing(false);
			}
			if (position != InvalidIndex)
			{
				_selectedIndex = position;
				// cell click
				ListCellEventArgs e = null;
				AdvancedListCell i = item as AdvancedListCell;
				if (i != null && i.Template != null)
				{
					Cell c = i.Template.HitTest(x, y);
					if (c != null && !(c is ButtonCell))
					{
						// When the row's computed height differs from the template height, the
						// cell bounds are stretched to it so GetCellClickData sees the bounds as
						// drawn, then restored. Example: template 60, computed 90, so adjust to 90
						// and restore afterwards. An equal height becomes -1 and nothing is
						// adjusted.
						int computedRowHeight = _data == null ? -1 : i.Data.ComputedRowHeight;
						if (computedRowHeight > 0 && computedRowHeight == i.Template.Height)
						{
							computedRowHeight = -1;
						}
						var oldSize = c.Bounds;
						if (computedRowHeight > 0)
						{
							oldSize = c.Bounds;
							c.AdjustBounds(computedRowHeight, true);
						}
						e = new ListCellEventArgs()
						{
							Cell = c,
							RowIndex = position,
							Data = i.Data == null ? null : i.Data.Data,
							CellData = c.GetCellClickData(x, y, c.Bounds, i.Data),
						};
						if (computedRowHeight > 0)
						{
							c.Bounds = oldSize;
						}
					}
				}
				DataSetChanged(false, null);
				EnsureVisible(position);

				// row click
				RowClickEventArgs ev = new RowClickEventArgs()
				{
					RowIndex = position,
					Data = _data == null || _data[position] == null ? null : _data[position].Data
				};

				OnCellRowClick(e, ev);
			}
		}

		/// <summary>
		/// Long presses are not handled here.
		/// </summary>
		protected internal override bool OnItemLongPress(int position, View item, int x, int y)
		{
			return false;
		}

		#endregion

		#region BaseListView implementation

		/// <summary>
		/// A change to a single item only needs a repaint. Other change types re-query rows, and a
		/// Reset is passed on as a full reset.
		/// </summary>
		void OnDataChanged(object sender, ListChangedEventArgs e)
		{
			if(e.ListChangedType == ListChangedType.ItemChanged)
			{
				Invalidate();
			}
			else
			{
				DataSetChanged(e.ListChangedType == ListChangedType.Reset, null);
			}
		}

		/// <summary>
		/// Clears background, selected and pressed state before caching so a reused view shows none
		/// of its previous row's look. Data and template references are dropped.
		/// </summary>
		protected internal override void AddViewToCache(View child)
		{
			child.SetBackgroundDrawable(null);
			child.Selected = false;
			child.Pressed = false;
			base.AddViewToCache(child);

			AdvancedListCell cell = child as AdvancedListCell;
			if (cell != null)
			{
				cell.Data = null;
				cell.Template = null;
			}
		}

		/// <summary>
		/// Zero without templates even when data exists, since no row can be drawn without one.
		/// Counts only rows loaded so far.
		/// </summary>
		protected internal override int RowCount
		{
			get
			{
				int templateCount = _rowTemplates.Count;
				if (templateCount > 0 && _data != null)
				{
					return _data.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// The height comes from the row's template, computed for that row's item.
		/// </summary>
		protected internal override int GetRowHeight(int position)
		{
			var template = GetRowTemplate(position);
			if (template != null)
			{
				return template.ComputeHeight(_data[position]);
			}
			return 0;
		}

		/// <summary>
		/// New cells are wired for button and edit events and recorded in _rowViews. A selected row
		/// with a transparent template background gets the selector drawable, and any other row
		/// gets the template color. The cell receives the row item, its template and, for the row
		/// in edit, the edit item. It is marked pressed when highlighted or selected when selected.
		/// </summary>
		protected internal override View GetRowView(View reuseView, int position, int period)
		{
			bool selected = position == _highlightedIndex || (_highlightedIndex == InvalidIndex && position == _selectedIndex);
			RowTemplate template = GetRowTemplate(position);
			AdvancedListCell cell = reuseView as AdvancedListCell;
			if (cell == null)
			{
				cell = new AdvancedListCell(Context);
				cell.ButtonClick += OnButtonClick;
				cell.StartingEdit += OnStartingEdit;
				_rowViews.Add(cell);
			}

			if (selected && template.BackColor.A == 0)
			{
				if (_selectedBkg == null)
				{
					// The drawable is copied through its constant state and forced into the
					// pressed, enabled and focused state; Current is the drawable for that state,
					// which is kept.
					using (var d = Resources.GetDrawable(Android.Resource.Drawable.ListSelectorBackground))
					using (var d2 = d.GetConstantState().NewDrawable())
					{
						d2.SetState(new int[] { Android.Resource.Attribute.StatePressed, Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StateFocused, Android.Resource.Attribute.StateWindowFocused });
						_selectedBkg = d2.Current;
					}
				}
				cell.SetBackgroundDrawable(_selectedBkg);
			}
			else
			{
				cell.SetBackgroundColor(template.BackColor);
			}

			cell.Data = _data[position];
			// Assigned only on change so the template setter's work is not repeated for an
			// unchanged row.
			if (cell.Template != template)
			{
				cell.Template = template;
			}
			cell.Item = _editItem != null && _editItem.RowIndex == position ? _editItem.DetailItem : null;
			if (position == _highlightedIndex)
			{
				cell.Pressed = true;
			}
			else if (_highlightedIndex == InvalidIndex && position == _selectedIndex)
			{
				cell.Selected = true;
			}

			// Displaying the last loaded row pulls the next chunk.
			if (position == RowCount - 1)
			{
				LoadDelayedData();
			}

			return cell;
		}

		/// <summary>
		/// Returns the template color only when fully opaque (alpha 255), else 0.
		/// </summary>
		protected internal override int GetRowSolidColor(int position)
		{
			RowTemplate t = GetRowTemplate(position);
			if (t != null)
			{
				int color = t.BackColor.A;
				if (color == 255)
				{
					return (int)t.BackColor;
				}
			}
			return 0;
		}

		/// <summary>
		/// The header's height when visible, using its measured height before its first layout
		/// while Height is still 0.
		/// </summary>
		protected override int ClippingListTop
		{
			get
			{
				return _staticHeaderView == null || _staticHeaderView.Visibility != ViewStates.Visible
					? 0
					: _staticHeaderView.Height != 0
						? _staticHeaderView.Height
						: _staticHeaderView.MeasuredHeight;
			}
		}

		#endregion

		#region Data and selection

		/// <summary>
		/// Ends editing, replaces the provider and loads its first chunk, and resets the selection.
		/// Each template's cell cache is cleared because cached cells belong to the old items, then
		/// a full reset follows. Null leaves the list empty.
		/// </summary>
		public IEnumerable DataSource
		{
			get
			{
				return _dataSource;
			}

			set
			{
				_FinishEditing(false);
				DestroyDataSource();
				_dataSource = value;
				if (_dataSource != null)
				{
					CreateDataSource();
					LoadDelayedData();
				}
				_selectedIndex = -1;
				foreach (RowTemplate template in _rowTemplates)
				{
					template.ClearCellCache();
				}
				DataSetChanged(true, null);
			}
		}

		/// <summary>
		/// No range check; any value is stored and the rows refresh.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				_selectedIndex = value;
				DataSetChanged(false, null);
			}
		}

		/// <summary>
		/// Beyond the loaded rows, just enough rows are loaded to reach the index. Example: 20
		/// loaded, index 25 asks for 6 more. It returns null if the source still has too few rows.
		/// </summary>
		public object GetItemValue(int rowIndex)
		{
			if (_data != null)
			{
				if (rowIndex >= _data.Count)
				{
					if (_data.LoadDataChunk(rowIndex - _data.Count + 1))
					{
						DataSetChanged(false, null);
					}
				}
				if (rowIndex < _data.Count)
				{
					DataSourceItem item = _data[rowIndex];
					if (item != null)
					{
						return item.Data;
					}
				}
			}
			return null;
		}

		#endregion

		#region Templates

		/// <summary>
		/// Clones the template at cloneIndex when it is non-negative, otherwise makes a new one.
		/// Sets name, height, ARGB background and current width, and returns the index that Add
		/// gives.
		/// </summary>
		public int AddTemplate(string templateName, int cloneIndex, int height, int backColorArgb)
		{
			RowTemplate template;
			if (cloneIndex >= 0)
			{
				template = _rowTemplates[cloneIndex].Clone();
			}
			else
			{
				template = new RowTemplate(Context);
			}
			template.Name = templateName;
			template.Height = height;
			template.BackColor = new Color(backColorArgb);
			template.Width = Width;
			return _rowTemplates.Add(template);
		}

		/// <summary>
		/// Also resets both template indices and, through StaticHeaderTemplateIndex, removes a
		/// template-based header.
		/// </summary>
		public void ClearTemplates()
		{
			_rowTemplates.Clear();
			_rowTemplateIndex = -1;
			_selectedRowTemplateIndex = -1;
			StaticHeaderTemplateIndex = -1;
		}

		/// <summary>
		/// An unknown kind adds nothing and returns -1. Data is either a constant or a column
		/// reference: a string starting with a digit is parsed as a column index, as "3" gives
		/// index 3, and any other string is a column name. Bounds are x, y, width, height. Button
		/// cells are always centered both ways.
		/// </summary>
		public int AddCell(int templateIndex, ListCellKind kind, string name, bool isDataConstant, object data, int[] bounds, ListCellAnchor anchor, ListCellStyle style)
		{
			Cell cell = null;
			switch (kind)
			{
				case ListCellKind.Text:
					cell = new TextCell(Context);
					break;
				case ListCellKind.Image:
					cell = new ImageCell(Context);
					break;
				case ListCellKind.Button:
					cell = new ButtonCell(Context);
					break;
			}
			if (cell != null)
			{
				if (isDataConstant)
				{
					cell.CellSource.ConstantData = data;
				}
				else
				{
					if (data == null)
					{
						cell.CellSource.ColumnName = null;
					}
					else
					{
						string s = (string)data;
						if (s != null && s.Length > 0 && s[0] >= '0' && s[0] <= '9')
						{
							cell.CellSource.ColumnIndex = int.Parse(s);
						}
						else
						{
							cell.CellSource.ColumnName = s;
						}
					}
				}
				cell.Name = name;
				cell.Bounds = new Rectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
				cell.Anchor = anchor;
				cell.Style = style;
				if (kind == ListCellKind.Button)
				{
					cell.Style.HorizontalAlignment = ContentAlignment.Center;
					cell.Style.VerticalAlignment = ContentAlignment.Center;
				}
				return _rowTemplates[templateIndex].Cells.Add(cell);
			}
			return -1;
		}

		/// <summary>
		/// Sets the list background: no template or a transparent one uses the theme background, an
		/// opaque one uses the template color, and a semitransparent one leaves the list
		/// transparent. The chunk size becomes the longer screen side divided by the row height,
		/// rounded up.
		/// </summary>
		public int TemplateIndex
		{
			get
			{
				return _rowTemplateIndex;
			}
			set
			{
				if (_rowTemplateIndex != value)
				{
					_rowTemplateIndex = value;
					RowTemplate template = (value < 0 || value >= _rowTemplates.Count) ? null : _rowTemplates[value];

					if (template == null)
					{
						SetBackgroundColor(new Color(ThemeHelper.GetThemeBackgroundColor(Context)));
					}
					else
					{
						var color = template.BackColor;
						if (color.A == 0)
						{
							SetBackgroundColor(new Color(ThemeHelper.GetThemeBackgroundColor(Context)));
						}
						else if (color.A == 255)
						{
							SetBackgroundColor(color);
						}
						else
						{
							// semitransparent color merges with the list background
							SetBackgroundColor(Color.Transparent);
						}
					}

					int optimalRowHeight = template == null ? 0 : template.Height;
					if (optimalRowHeight <= 0)
					{
						// use 1/2 of the preferred item height
						optimalRowHeight = ThemeHelper.GetThemeListPreferredItemHeight(Context) / 2;
					}
					DisplayMetrics dm = Context.Resources.DisplayMetrics;
					// Example: 1920 pixels and row height 100 give (1920 + 99) / 100 = 20 rows per
					// chunk.
					_optimalChunkSize = (Math.Max(dm.WidthPixels, dm.HeightPixels) + optimalRowHeight - 1) / optimalRowHeight;

					DataSetChanged(false, null);
				}
			}
		}

		public int SelectedTemplateIndex
		{
			get
			{
				return _selectedRowTemplateIndex;
			}
			set
			{
				if (_selectedRowTemplateIndex != value)
				{
					_selectedRowTemplateIndex = value;
					DataSetChanged(false, null);
				}
			}
		}

		public void SetSeparatorColors(int topColor,int bottomColor)
		{
			SetupSeparators(topColor, bottomColor);
		}

		/// <summary>
		/// The previous header is removed from the view tree and StaticViews and then disposed, so
		/// the list owns any view assigned here. The template index is reset because this header is
		/// not template-based.
		/// </summary>
		public View StaticHeaderView
		{
			get
			{
				return _staticHeaderView;
			}
			set
			{
				if (_staticHeaderView != value)
				{
					if (_staticHeaderView != null)
					{
						StaticViews.Remove(_staticHeaderView);
						RemoveView(_staticHeaderView);
						_staticHeaderView.Dispose();
						_staticHeaderView = null;
					}
					_staticHeaderIndex = -1;
					_staticHeaderView = value;
					if (_staticHeaderView != null)
					{
						AddView(_staticHeaderView);
						StaticViews.Add(_staticHeaderView);
					}
				}
			}
		}

		/// <summary>
		/// Values above the last template are clamped, so with no templates any value becomes -1.
		/// Switching between a template-based and a caller-supplied header disposes the old one. A
		/// non-negative value creates an AdvancedListCell header when needed and applies the
		/// template and its background. A negative value keeps a caller-supplied header.
		/// </summary>
		public int StaticHeaderTemplateIndex
		{
			get
			{
				return _staticHeaderIndex;
			}
			set
			{
				if (value >= RowTemplates.Count)
				{
					value = RowTemplates.Count - 1;
				}
				if (value < 0 && _staticHeaderView is AdvancedListCell ||
					value >= 0 && _staticHeaderView != null && !(_staticHeaderView is AdvancedListCell))
				{
					StaticViews.Remove(_staticHeaderView);
					RemoveView(_staticHeaderView);
					_staticHeaderView.Dispose();
					_staticHeaderView = null;
				}
				_staticHeaderIndex = value;
				if (_staticHeaderIndex >= 0)
				{
					if (_staticHeaderView == null)
					{
						// The header gets a data item holding null, since it shows no row.
						_staticHeaderView = new AdvancedListCell(Context) { Data = new DataSourceItem(null) };
						_staticHeaderView.SetWillNotCacheDrawing(true);
						// Makes the header's own drawing run.
						_staticHeaderView.SetWillNotDraw(false);
						AddView(_staticHeaderView);
						StaticViews.Add(_staticHeaderView);
					}
					RowTemplate template = RowTemplates[_staticHeaderIndex];
					((AdvancedListCell)_staticHeaderView).Template = template;
					_staticHeaderView.SetBackgroundColor(template.BackColor);
				}
			}
		}

		#endregion


		/// <summary>
		/// Only edit items are handled; the list scrolls to the edited row.
		/// </summary>
		internal override void _EnsureVisible(object item)
		{
			EditInfo detailItem = item as EditInfo;
			if (detailItem != null)
			{
				EnsureVisible(detailItem.RowIndex);
			}
		}

		#region Editing
		/// <summary>
		/// The single row currently in edit, or null.
		/// </summary>
		EditInfo _editItem;
		public event EventHandler<EditChangedEventArgs> EditChanged;
		public event EventHandler<StartingEditEventArgs> StartingEdit;

		/// <summary>
		/// Replacing the edit item finishes the old editor, saving only when the new item's detail
		/// item has keyboard input, then unsubscribes and disposes it. A new item without a detail
		/// item raises EditChanged once and is dropped. Null ends editing.
		/// </summary>
		internal override object _SelectedItem
		{
			get
			{
				return _editItem;
			}
			set
			{
				var newItem = value as EditInfo;
				if (_editItem != null)
				{
					var c = _editItem.DetailItem;
					if (c != null)
					{
						bool needToSave = newItem != null && newItem.DetailItem != null && newItem.DetailItem.HasKeyboardInput;
						c.SafeFinishEdit(needToSave);
					}
					if (_editItem != null)
					{
						_editItem.Changed -= OnEditChanged;
						_editItem.Dispose();
					}
				}
				_editItem = newItem;
				if (_editItem != null)
				{
					if (_editItem.DetailItem == null)
					{
						OnEditChanged(_editItem, EventArgs.Empty);
						_editItem.Dispose();
						_editItem = null;
					}
					else
					{
						_editItem.Changed += OnEditChanged;
					}
				}
			}
		}

		public class EditChangedEventArgs : EventArgs
		{
			public int Row { get; set; }
			public CellSource CellSource { get; set; }
			public object Data { get; set; }
		}

		public class StartingEditEventArgs : CancelEventArgs
		{
			public int Row { get; set; }
			public CellSource CellSource { get; set; }
			public object Data { get; set; }
		}

		/// <summary>
		/// Only editable cells of the row's template qualify, and an out-of-range cell is ignored.
		/// StartingEdit handlers may cancel. The editor starts on the row view if that row is on
		/// screen, and the row is scrolled into view and remembered for a later scroll.
		/// </summary>
		public void StartEditing(int row, int cell)
		{
			var template = GetRowTemplate(row);
			if (template != null && cell >= 0 && cell < template.Cells.Count)
			{
				if (template.Cells[cell] is EditableCell)
				{
					var cellInfo = (EditableCell)template.Cells[cell];
					StartingEditEventArgs e = new StartingEditEventArgs
					{
						Row = row,
						CellSource = cellInfo.CellSource,
						Data = GetItemValue(row)
					};
					OnStartingEdit(this, e);
					if (!e.Cancel)
					{
						var viewAtPosition = (RowViewAtPosition(row)) as AdvancedListCell;
						if (viewAtPosition != null)
						{
							viewAtPosition.StartEditing(cellInfo);
						}
						EnsureVisible(row);
						_delayedEnsureVisiblePosition = row;
					}
				}
			}
		}

		public void FinishEditing()
		{
			_FinishEditing(false);
		}

		/// <summary>
		/// Clears the pending scroll, then passes null to _SelectedItem, which finishes the editor
		/// with SafeFinishEdit(false).
		/// </summary>
		internal override void _FinishEditing(bool moveToNext)
		{
			_delayedEnsureVisiblePosition = InvalidIndex;
			_SelectedItem = null;
		}

		/// <summary>
		/// Reports the edited row, the source of the cell in edit and the row data.
		/// </summary>
		void OnEditChanged(object sender, EventArgs e)
		{
			EditInfo detailItem = sender as EditInfo;
			if (EditChanged != null && detailItem != null)
			{
				EditChanged(this, new EditChangedEventArgs
				{
					Row = detailItem.RowIndex,
					CellSource = detailItem.DataSource.CellInEdit.CellSource,
					Data = detailItem.DataSource.Data
				});
			}
		}

		/// <summary>
		/// Cells created in GetRowView subscribe this too, so edits started from a cell and from
		/// StartEditing reach StartingEdit the same way.
		/// </summary>
		internal void OnStartingEdit(object sender, StartingEditEventArgs e)
		{
			EventHandler<StartingEditEventArgs> eh = StartingEdit;
			if (eh != null)
			{
				eh(this, e);
			}
		}
		#endregion
	}
}
