/*
 * Shows a list of DetailItem rows with a label column, a spacer and grouped, optionally rounded
 * borders. Initialize scales the default sizes to screen density and subscribes to the item
 * collection, whose add and remove notifications hook and unhook each item's events so they are
 * re-raised by the view with the item and its index. Selecting an item finishes editing of the
 * previous one and scrolls to the new one. FinishEditing(true) walks forward to the next enabled,
 * visible item, and _keepKeyboardOn is true only for the duration of that selection change. Row
 * drawing uses DrawItemSeparatorAndBorder and lazily built ShapeDrawables, which Dispose releases.
 */
using System;
using System.Collections;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.DetailView
{
	public class DetailViewItemChangedArgs : EventArgs
	{
		public DetailItem Item { get; internal set; }
	}

	public partial class DetailView : BaseListView
	{
		internal static int DefaultHorizontalSpacer = 4;
		internal static int DefaultLabelWidth = 118;
		internal static int DefaultGroupDividerHeight = 10;

		public DetailView(Context context) : base(context)
		{
			Initialize();
		}

		void Initialize()
		{
			IsEnabled = true;

			Context ctx = Context;
			int densityDpi = (int)ctx.Resources.DisplayMetrics.DensityDpi;
			// Converts density-independent units to pixels with integer math, value * dpi / 160;
			// at 240 dpi the default 10 becomes 2400 / 160 = 15 pixels.
			this._groupDividerHeight = DefaultGroupDividerHeight * densityDpi / 160;
			this._cornerRadius = 10 * densityDpi / 160;

			VisibilityChanged = null;
			
			_itemCollection = new DetailViewItems();
			_itemCollection.Parent = this;
			// OnItemsChanged attaches per-item handlers on add and detaches them on remove, so
			// items added later are wired too.
			_itemCollection.Changed += new DetailViewEventHandler(OnItemsChanged);

			ItemStyle = new DetailViewItemStyle();
			ItemStyle.SetDefaults(ctx);

			_separatorColor = new Color(ThemeHelper.GetThemeColor(
				ctx, 16973829, 16843272, unchecked((int)0x80ffffff)));

			// At 320 dpi the default 118 becomes 236 pixels, and the spacer of 4 becomes 8.
			_labelWidth = DefaultLabelWidth * densityDpi / 160;
			_separatorWidth = DefaultHorizontalSpacer * densityDpi / 160;

			this.SelectedItem = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Must run before the collection is nulled: clearing the data source unhooks its
				// PropertyChanged handler and clears bound items by iterating _itemCollection.
				this.DataSource = null;
				if (_itemCollection != null)
				{
					// A freshly created delegate still removes the earlier one because delegates
					// compare equal by target and method.
					_itemCollection.Changed -= new DetailViewEventHandler(OnItemsChanged);
					_itemCollection.Clear();
					_itemCollection.Parent = null;
					_itemCollection = null;
				}
				// Nulling the cached drawables makes the lazy getters rebuild them if they are
				// read again.
				if (_topBgRect != null) { _topBgRect.Dispose(); _topBgRect = null; }
				if (_topBottomBgRect != null) { _topBottomBgRect.Dispose(); _topBottomBgRect = null; }
				if (_bottomBgRect != null) { _bottomBgRect.Dispose(); _bottomBgRect = null; }
				if (_middleBgRect != null) { _middleBgRect.Dispose(); _middleBgRect = null; }
			}
			base.Dispose(disposing);
		}

		public String Name
		{
			get;
			set;
		}

#region Events
		public event EventHandler VisibilityChanged;
#endregion

		DetailViewItems _itemCollection;

		public virtual DetailViewItems Items
		{
			get { return _itemCollection; }
		}

		#region Width

		int _labelWidth;
		/// <summary>
		///	Determines the width of the label part of a detail view item.
		/// </summary>
		public virtual int LabelWidth
		{
			get
			{
				return _labelWidth;
			}
			set
			{
				// Negative widths are clamped, so -5 is stored as 0.
				if (value > 0)
					_labelWidth = value;
				else
					_labelWidth = 0;
				this.Invalidate();
			}
		}


		int _separatorWidth;
		/// <summary>
		///	Determines the width of the the spacer between the label and edit part of the detail view.
		/// </summary>
		public virtual int SeparatorWidth
		{
			get
			{
				return _separatorWidth;
			}
			set
			{
				// Unlike the other size setters, any value is accepted and the view is invalidated
				// even if nothing changed.
				_separatorWidth = value;
				this.Invalidate();
			}
		}
		#endregion Width

		#region GroupSeparator
		int _groupDividerHeight;
		///  <summary>
		///  Height of separator between groups of items (or empty area at the top of the first item of group).
		///  </summary>
		public virtual int GroupDividerHeight
		{
			get
			{
				return _groupDividerHeight;
			}
			set
			{
				// Repaints only when the height actually changes.
				if(_groupDividerHeight != value)
				{
					_groupDividerHeight = value;
					this.Invalidate();
				}
			}
		}
		#endregion GroupSeparator

		#region Separator line
		Color _separatorColor;
		/// <summary>
		/// Color of the separator line between detail items.
		/// </summary>
		public Color SeparatorColor
		{
			get
			{
				return _separatorColor;
			}
			set
			{
				if (value != _separatorColor)
				{
					_separatorColor = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Both insets are 0 here, so separators between items in the middle of a group span the
		/// full row width unless a subclass overrides them.
		/// </summary>
		protected virtual int SeparatorLeftInset { get { return 0; } }
		protected virtual int SeparatorRightInset { get { return 0; } }

		#endregion Separator line

		#region Errors

		/// <summary>
		/// Gets collection of invalid items (valid only after validation).
		/// </summary>
		public IList ErrorItems
		{
			get
			{
				// Builds a new list on every read, so it is a snapshot and is empty when no item
				// has HasError set.
				ArrayList list = new ArrayList();
				if (this.Items != null)
				{
					foreach (DetailItem item in Items)
					{
						if (item.HasError)
						{
							list.Add(item);
						}
					}
				}
				return list;
			}
		}
		#endregion 

		#region Selection
		internal DetailItem _selectedItem;
		bool _keepKeyboardOn;
		
		/// <summary>
		/// Gets or sets selected item of the view. Setting new value to this property equals to execution
		/// of <see cref="FinishEditing"/> method.
		/// </summary>
		public DetailItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (_selectedItem != value)
				{
					// The outgoing item finishes editing with the current _keepKeyboardOn value,
					// which callers set just before assigning and reset just after.
					if (_selectedItem != null)
						_selectedItem.SafeFinishEdit(_keepKeyboardOn);

					_selectedItem = value;

					// A null selection is ignored by _EnsureVisible, so clearing does not scroll.
					this._EnsureVisible(_selectedItem);
				}
			}
		}
		internal override object _SelectedItem
		{
			get { return this.SelectedItem; }
			// Anything that is not a DetailItem becomes null and so clears the selection.
			set { this.SelectedItem = value as DetailItem; }
		}

		/// <summary>
		/// Finishes editing of the active item.
		/// </summary>
		public void FinishEditing()
		{
			this.SelectedItem = null;
		}

		internal override void _FinishEditing(bool moveToNext)
		{
			this.FinishEditing(moveToNext);
		}

		/// <summary>
		/// Finishes editing of the active item and moves the focus to the next editable item.
		/// </summary>
		/// <param name="moveToNext">Determines whether to lock and move the focus to the next item.</param>
		public void FinishEditing(bool moveToNext)
		{
			DetailItem item = SelectedItem;
			DetailItem next = null;

			if (moveToNext)
			{
				// The search starts just after the selected item; with the selection at 2, item 3
				// disabled and item 4 enabled and visible, item 4 starts editing.
				for (int i = _itemCollection.IndexOf(item) + 1; i < _itemCollection.Count; i++)
				{
					DetailItem n = _itemCollection[i];
					if (n.IsEnabled && n.Visible)
					{
						// The next item starts editing before the selection changes, so it is
						// already editing when the previous item finishes.
						n.StartEdit();
						next = n;
						break;
					}
				}
			}
			// True only when moving on to an item with keyboard input; this value reaches the
			// previous item's SafeFinishEdit through the setter.
			this._keepKeyboardOn = moveToNext && next != null && next.HasKeyboardInput;

			this.SelectedItem = next;

			// Reset so later selection changes do not pass a stale true.
			this._keepKeyboardOn = false;
		}
		#endregion Selection

		#region ClearError
		/// <summary>
		/// Clears all item errors.
		/// </summary>
		public void ClearItemErrors()
		{
			foreach (DetailItem item in this.Items)
				item.HasError = false;

			// Repaints so that error indications disappear; ClearContents below does not
			// invalidate.
			this.Invalidate();
		}
		#endregion

		#region ClearInputs
		/// <summary>
		/// Clears contents of all items.
		/// </summary>
		public void ClearContents()
		{
			foreach (DetailItem item in _itemCollection)
				item.ClearContents();
		}

		void ClearDatabindItems()
		{
			// Only items bound to a data member are cleared, which the DataSource setter does when
			// the source becomes null.
			foreach (DetailItem item in _itemCollection)
				if (!String.IsNullOrEmpty(item.DataMember))
					item.ClearContents();
		}
		#endregion

		#region Utils
		internal int GetGroupTopOffset(DetailItem item)
		{ 
			// A group start gets the divider gap above it unless it is the first visible item;
			// with a divider of 15, it adds 0 at visible position 0 and 15 anywhere else.
			return (item.IsGroupStart && this._itemCollection.VisibleItemAt(0) != item) ? GroupDividerHeight : 0; 
		}

		internal override void _EnsureVisible(object item)
		{
			DetailItem detailItem = item as DetailItem;
			if (detailItem != null)
			{
				// Uses the position among visible items, which matches the row positions served
				// through VisibleItemAt.
				int pos = this._itemCollection.IndexOfVisibleItem(detailItem);
				this.EnsureVisible(pos);
			}
		}

		internal void DrawItemSeparatorAndBorder(Canvas canvas, System.Drawing.RectangleF rect, bool groupStart, bool groupEnd, Paint paint)
		{
			paint.Color = this.SeparatorColor;
			paint.SetStyle(Paint.Style.Stroke);
			// A zero stroke width draws one-pixel hairlines regardless of canvas scaling.
			paint.StrokeWidth = 0;
			paint.AntiAlias = false;

			float cornerRadius = this.ContentCornerRadius;
			// Each corner arc is drawn in a square twice the radius; with radius 15 the boxes are
			// 30 by 30 and the top line runs from Left + 15 to Right - 15.
			float cornerSize = 2 * cornerRadius;
			using (RectF rectangleF = new RectF())
			{
				if (groupStart)
				{
					if (cornerRadius > 0)
					{
						rectangleF.Left = rect.Left;
						rectangleF.Top = rect.Top;
						rectangleF.Right = rect.Left + cornerSize;
						rectangleF.Bottom = rect.Top + cornerSize;
						// The arc starts at 180° and sweeps 90°, giving the top-left corner; the
						// next one starts at 270° for the top-right.
						canvas.DrawArc(rectangleF, 180, 90, false, paint);
						rectangleF.Left = rect.Right - cornerSize;
						rectangleF.Top = rect.Top;
						rectangleF.Right = rect.Right;
						rectangleF.Bottom = rect.Top + cornerSize;
						canvas.DrawArc(rectangleF, 270, 90, false, paint);
					}
					canvas.DrawLine(rect.Left + cornerRadius, rect.Top, rect.Right - cornerRadius, rect.Top, paint);
				}

				// Side borders are skipped only when the row fills the view width and corners are
				// square.
				if (rect.Width != this.Width || cornerRadius > 0)
				{
					// The sides are shortened by the radius at whichever ends have arcs, so they
					// meet the arcs instead of crossing them.
					float top = rect.Top + (groupStart ? cornerRadius : 0);
					float bottom = rect.Bottom - (groupEnd ? cornerRadius : 0);
					canvas.DrawLine(rect.Left, top, rect.Left, bottom, paint);
					// Right - 1 keeps the line inside the rectangle; the same offset is applied to
					// Bottom for the bottom lines.
					canvas.DrawLine(rect.Right - 1, top, rect.Right - 1, bottom, paint);
				}

				if (groupEnd)
				{
					if (cornerRadius > 0)
					{
						rectangleF.Left = rect.Left;
						rectangleF.Top = rect.Bottom - cornerSize;
						rectangleF.Right = rect.Left + cornerSize;
						rectangleF.Bottom = rect.Bottom;
						// 90° starts the bottom-left corner; 0° below starts the bottom-right.
						canvas.DrawArc(rectangleF, 90, 90, false, paint);
						rectangleF.Left = rect.Right - cornerSize;
						rectangleF.Top = rect.Bottom - cornerSize;
						rectangleF.Right = rect.Right;
						rectangleF.Bottom = rect.Bottom;
						canvas.DrawArc(rectangleF, 0, 90, false, paint);
					}
					canvas.DrawLine(rect.Left + cornerRadius, rect.Bottom - 1, rect.Right - cornerRadius, rect.Bottom - 1, paint);
				}
				else
				{
					// A row that does not end a group gets only an inset separator line instead of
					// a border.
					canvas.DrawLine(rect.Left + SeparatorLeftInset, rect.Bottom - 1, rect.Right - SeparatorRightInset, rect.Bottom - 1, paint);
				}
			}
		}
		#endregion

		#region Events
		protected virtual void OnItemsChanged(object sender, DetailViewEventArgsType e)
		{
			// Notifications whose sender is not a DetailItem are ignored.
			DetailItem item = sender as DetailItem;
			if (item == null)
				return;
				
			switch (e)
			{
				case DetailViewEventArgsType.ItemAdd:
					item.Clicked += OnItemClick;
					item.LabelClicked += OnItemLabelClick;
					item.LongPressed += OnItemLongPressed;
					item.LabelLongPressed += OnItemLabelLongPressed;
					item.Changed += OnItemChanged;
					item.Validating += OnItemValidating;
					break;
				case DetailViewEventArgsType.ItemRemove:
					// Mirrors the add case exactly so removed items no longer raise events through
					// this view.
					item.Clicked -= OnItemClick;
					item.LabelClicked -= OnItemLabelClick;
					item.LongPressed -= OnItemLongPressed;
					item.LabelLongPressed -= OnItemLabelLongPressed;
					item.Changed -= OnItemChanged;
					item.Validating -= OnItemValidating;
					break;
			}
		}

		protected virtual void OnItemChanged(object sender, EventArgs e)
		{
			// Marked dirty even while change events are ignored; the DataSource setter resets
			// IsDirty afterwards.
			this.IsDirty = true;
			
			if (IgnoreChangeEvents)
				return;

			EventHandler<DetailViewItemChangedArgs> itemChanged = ItemChanged;
			// ItemChanged is raised only while a data source is set.
			if (_dataSource != null && itemChanged != null)
			{
				DetailViewItemChangedArgs itemEventArgs = new DetailViewItemChangedArgs();
				itemEventArgs.Item = (DetailItem)sender;
				itemChanged(this, itemEventArgs);
			}
		}

		protected virtual void OnItemClick(Object sender, EventArgs e)
		{
			DetailItem item = sender as DetailItem;
			ItemEventHandler itemClick = ItemClick;
			if (item != null && itemClick != null)
			{
				ItemEventArgs itemEventArgs = new ItemEventArgs();
				itemEventArgs.Item = item;
				// Index is the position in the full Items collection, not the visible row
				// position.
				itemEventArgs.Index = Items.IndexOf(item);
				itemClick(this, itemEventArgs);
			}
		}

		protected virtual void OnItemLabelClick(Object sender, EventArgs e)
		{
			DetailItem item = sender as DetailItem;
			ItemEventHandler itemLabelClick = ItemLabelClick;
			if (item != null && itemLabelClick != null)
			{
				ItemEventArgs itemEventArgs = new ItemEventArgs();
				itemEventArgs.Item = item;
				itemEventArgs.Index = Items.IndexOf(item);
				itemLabelClick(this, itemEventArgs);
			}
		}

		protected virtual void OnItemLongPressed(Object sender, EventArgs e)
		{
			DetailItem item = sender as DetailItem;
			ItemEventHandler itemLongPressed = ItemLongPressed;
			if (item != null && itemLongPressed != null)
			{
				ItemEventArgs itemEventArgs = new ItemEventArgs();
				itemEventArgs.Item = item;
				itemEventArgs.Index = Items.IndexOf(item);
				itemLongPressed(this, itemEventArgs);
			}
		}

		protected virtual void OnItemLabelLongPressed(Object sender, EventArgs e)
		{
			DetailItem item = sender as DetailItem;
			ItemEventHandler itemLabelLongPressed = ItemLabelLongPressed;
			if (item != null && itemLabelLongPressed != null)
			{
				ItemEventArgs itemEventArgs = new ItemEventArgs();
				itemEventArgs.Item = item;
				itemEventArgs.Index = Items.IndexOf(item);
				itemLabelLongPressed(this, itemEventArgs);
			}
		}


		protected virtual void OnItemValidating(Object sender, ValidatingEventArgs e)
		{
			ItemValidatingEventHandler itemValidating = ItemValidating;
			// The same event args object is passed on to the view's subscribers.
			if (itemValidating != null)
				itemValidating(this, e);
		}
#endregion

		public override ViewStates Visibility
		{
			get
			{
				return base.Visibility;
			}
			set
			{
				if (base.Visibility != value)
				{
					base.Visibility = value;

					// Hiding the view clears the selection, which finishes the active edit;
					// VisibilityChanged fires only on a real change.
					if (value != ViewStates.Visible)
						SelectedItem = null;

					if (VisibilityChanged != null)
						VisibilityChanged(this, EventArgs.Empty);
				}
			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			// Re-scrolls so the selected item remains visible after a resize.
			this._EnsureVisible(this.SelectedItem);
		}

#region DrawConstants

		float _cornerRadius;
		/// <summary>
		/// Gets radius of the rectangle's rounded corners.
		/// </summary>
		protected virtual float ContentCornerRadius
		{
			get
			{
				return _cornerRadius;
			}
		}

		internal float ItemLeftRightInset
		{
			get
			{
				float cornerRadius = ContentCornerRadius;
				// If a subclass returns 0 or less from ContentCornerRadius, the density-scaled
				// default radius is still used as the inset.
				if (cornerRadius <= 0)
					cornerRadius = this._cornerRadius;
				return cornerRadius;
			}
		}


		ShapeDrawable _topBgRect = null;
		internal ShapeDrawable TopBgRect
		{
			get
			{
				if (_topBgRect == null)
				{
					float cornerRadius = this.ContentCornerRadius;
					// RoundRectShape takes eight outer radii as pairs for top-left, top-right,
					// bottom-right and bottom-left; only the first two pairs are set, so only the
					// top corners are rounded. The radius is read once, on first access.
					_topBgRect = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RoundRectShape(
						new float[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, 0, 0, 0, 0 }, null, null));
				}
				return _topBgRect;
			}
		}

		ShapeDrawable _bottomBgRect = null;
		internal ShapeDrawable BottomBgRect
		{
			get
			{
				if (_bottomBgRect == null)
				{
					float cornerRadius = this.ContentCornerRadius;
					// Only the last two pairs are set, so only the bottom corners are rounded.
					_bottomBgRect = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RoundRectShape(
						new float[] { 0, 0, 0, 0, cornerRadius, cornerRadius, cornerRadius, cornerRadius }, null, null));
				}
				return _bottomBgRect;
			}
		}

		ShapeDrawable _topBottomBgRect = null;
		internal ShapeDrawable TopBottomBgRect
		{
			get
			{
				if (_topBottomBgRect == null)
				{
					float cornerRadius = this.ContentCornerRadius;
					// All four corners are rounded, for a group with a single row.
					_topBottomBgRect = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RoundRectShape(
						new float[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius }, null, null));
				}
				return _topBottomBgRect;
			}
		}

		ShapeDrawable _middleBgRect = null;
		internal ShapeDrawable MiddleBgRect
		{
			get
			{
				if (_middleBgRect == null)
				{
					// Square corners for rows in the middle of a group.
					_middleBgRect = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
				}
				return _middleBgRect;
			}
		}
#endregion

	}
}
