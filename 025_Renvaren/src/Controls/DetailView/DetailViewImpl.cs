using System;
using System.ComponentModel;

namespace Renvaren.Controls.DetailView
{
	// End User interactions
	public partial class DetailView
	{
        /// <summary>
        /// Called when an item of the detailview was clicked.
        /// </summary>
		public event ItemEventHandler ItemClick;

        /// <summary>
        /// Called when a label of the detailview is clicked
        /// </summary>
        public event ItemEventHandler ItemLabelClick;

        /// <summary>
        /// Called when an item of the detailview was long pressed.
        /// </summary>
		public event ItemEventHandler ItemLongPressed;

        /// <summary>
        /// Called when an label of the detailview was long pressed.
        /// </summary>
		public event ItemEventHandler ItemLabelLongPressed;

        /// <summary>
        /// Called when validation of an item of the detailview is performed.
        /// </summary>
		public event ItemValidatingEventHandler ItemValidating;
	}

	// ListView specialization
	public partial class DetailView
	{
		#region IListView Members

		protected internal override int RowCount
		{
			get
			{
				// Rows map to visible items only, so a row position is an index among visible
				// items.
				return _itemCollection.VisibleItemsCount;
			}
		}

		protected internal override int GetRowHeight(int position)
		{
			DetailItem detailItem = _itemCollection.VisibleItemAt(position);
			// Row height includes the group divider gap above the first item of a group.
			return detailItem.ComputedItemHeight + this.GetGroupTopOffset(detailItem);
		}

		protected internal override Android.Views.View GetRowView(Android.Views.View reuseView, int position, int period)
		{
			DetailItem item = _itemCollection.VisibleItemAt(position);
			DetailViewCell detailViewCell = reuseView as DetailViewCell;
			// A recycled cell is reused and only rebound to the item at this position.
			if (detailViewCell == null)
				detailViewCell = new DetailViewCell(this.Context);
				
			detailViewCell.Item = item;
			return detailViewCell;
		}

		protected internal override int GetRowSolidColor(int position)
		{
			return 0;
		}

		protected internal override void OnItemClick(int position, Android.Views.View item, int x, int y)
		{
			ProcessTouch(item, x, y, false);
		}

		protected internal override bool OnItemLongPress(int position, Android.Views.View item, int x, int y)
		{
			ProcessTouch(item, x, y, true);
			// Returning true consumes the long press.
			return true;
		}

		private void ProcessTouch(Android.Views.View item, int x, int y, bool longPress)
		{
			DetailViewCell detailViewCell = item as DetailViewCell;
			if (detailViewCell != null)
			{
				DetailItem detailItem = detailViewCell.Item;
				bool labelClicked = detailItem != null && detailItem.ActivePartClicked(x, y);
				// The keyboard is kept only for a short tap on the active part of an item that
				// takes keyboard input.
				this._keepKeyboardOn = !longPress && detailItem != null && detailItem.HasKeyboardInput && labelClicked;

				// A tap on the active part of the item already selected keeps it. Any other tap
				// ends the current editing first.
				if (!labelClicked || this.SelectedItem != detailItem)
					this.SelectedItem = null;
					
				this._keepKeyboardOn = false;

				// The item becomes selected only if it accepts the click.
				if (detailItem != null && detailItem.ProcessClick(x, y, longPress))
				{
					SelectedItem = detailItem;
				}
			}
			else
			{
				SelectedItem = null;
			}
		}
		#endregion
	}

	// Databinding (internal)
	public partial class DetailView
	{
		/// <summary>
		/// Exception thrown when values read from the datasource can't be assigned to the bound items.
		/// </summary>
		public class ItemBindingException : Exception
		{
			public DetailItem Item;
			public Object NewValue;
			public ItemBindingException Next;

			/// <summary>
			/// Exceptions are chained through Next, with the newest first.
			/// </summary>
			internal ItemBindingException(DetailItem item, Object value, Exception ex, ItemBindingException next)
				: base("Error binding item " + item.ToString(), ex)
			{
				Item = item;
				Next = next;
				NewValue = value;
			}
		}

		internal Type GetBoundItemType(String member)
		{
			if (member == null || member.Length == 0)
				return typeof(Object);

			return Renvaren.Controls.DetailView.TypeHelper.GetPropertyType(_dataSource, member);
		}

		Object _dataSource;
		bool _inUpdateControls = false;  // reentrant protection
		DetailItem _inUpdateItemData = null; // reentrant protection for modifier of item data - avoid update Item's value after value of the item has changed

		/// <summary>
		/// Performs update of all items from the datasource (if provided)
		/// </summary>
		public void UpdateControls()
		{
			// Guards against reentry, since setting item values can raise changes that lead back
			// here.
			if (_inUpdateControls || _dataSource == null)
				return;

			_inUpdateControls = true;

			ItemBindingException bindingExceptions = null;
			try
			{
				foreach (DetailItem item in this.Items)
				{
					// Skips the item whose value is being written to the source, so its new value
					// is not overwritten by the old one.
					if (this._inUpdateItemData == item)
						continue;

					item.UpdateItemDataSource(false);
					String member = item.DataMember;
					if (member.Length == 0)
						continue;

					Object newValue = Renvaren.Controls.DetailView.TypeHelper.GetPropertyValue(_dataSource, member);
					try
					{
						// DBNull from the source becomes null for the item.
						item.Value = (newValue != System.DBNull.Value) ? newValue : null;
					}
					catch (Exception ex)
					{
						// Errors are collected so that one bad item does not stop the rest, and
						// all of them are thrown together after the loop.
						bindingExceptions = new ItemBindingException(item, newValue, ex, bindingExceptions);
					}
				}
				if (bindingExceptions != null)
				{
					throw bindingExceptions;
				}
			}
			finally
			{
				_inUpdateControls = false;
                // The view is invalidated even when binding failed.
                this.Invalidate();
			}
		}

		/// <summary>
		/// Called from DetailItem when value of any item changes and has defined member to be updated.
		/// </summary>
		/// <param name="itemChanged">DetailItem whose value has changed (will be skipped during update).</param>
		internal void UpdateItemData(DetailItem itemChanged)
		{
			// Returns early while UpdateControls is pushing values into items, so those values are
			// not written back to the source.
			if (_dataSource == null || _inUpdateControls || _inUpdateItemData == itemChanged || String.IsNullOrEmpty(itemChanged.DataMember))
				return;

			this._inUpdateItemData = itemChanged;
			try
			{
				Renvaren.Controls.DetailView.TypeHelper.SetPropertyValue(_dataSource, itemChanged.DataMember, itemChanged.Value);
			}
			finally
			{
				this._inUpdateItemData = null;
			}
		}

		/// <summary>
		/// Captures PropertyChanged events and update items when propertychanged of the <c>DataSource</c> has arisen
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">PropertyChangedEventArgs</param>
		internal void OnDataSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateControls();
		}

        /// <summary>
		/// Gets or sets the datasource to use DetailView with Databinding
		/// </summary>
		public Object DataSource
		{
			get { return _dataSource; }
			set
			{
				// The old source is unhooked before it is replaced, so it no longer drives
				// updates.
				INotifyPropertyChanged oldSource = _dataSource as INotifyPropertyChanged;
				if (oldSource != null)
				{
					oldSource.PropertyChanged -= OnDataSourcePropertyChanged;
				}

				// Items changed while values load from the new source raise no ItemChanged event.
				IgnoreChangeEvents = true;
				try
				{
					_dataSource = value;

					if (value == null)
					{
						ClearDatabindItems();
					}
					else
					{
						INotifyPropertyChanged newSource = _dataSource as INotifyPropertyChanged;
						if (newSource != null)
						{
							newSource.PropertyChanged += OnDataSourcePropertyChanged;
						}
					}

					UpdateControls();
				}
				finally
				{
					IgnoreChangeEvents = false;
					// Loading a source does not count as an unsaved change.
					IsDirty = false;
					DataSetChanged(true, null);
				}
			}
		}

		bool IgnoreChangeEvents = false;

		#region Style
		/// <summary>
		/// Default style of DetailView items.
		/// </summary>
		public DetailViewItemStyle ItemStyle
		{
			get;
			set;
		}
		#endregion

		#region Status
		/// <summary>
		/// Gets or sets a value indicating whether there is any unsaved change to the 
		/// detailview.
		/// </summary>
		public bool IsDirty
		{
			get;
			set;
		}

		/// <summary>
		/// Enables / Disables DetailView and all edit items.
		/// </summary>
		public bool IsEnabled
		{
			get;
			set;
		}
		#endregion

		#region Collection
		/// <summary>
		/// Adds a new item to the detailview with specific style.
		/// </summary>
		/// <param name="item">new item.</param>
		/// <param name="style">specific style.</param>
		/// <returns>Index of added item.</returns>
		public int AddItem(DetailItem item, DetailViewItemStyle style)
		{
			return InsertItem(-1, item, style);
		}

		/// <summary>
		/// Adds a new item to the detailview.
		/// </summary>
		/// <param name="item">new item.</param>
		/// <returns>Index of added item.</returns>
		public int AddItem(DetailItem item)
		{
			return InsertItem(-1, item);
		}

		/// <summary>
		/// Inserts a new item to the specific position of detailview.
		/// </summary>
		/// <param name="index">position where to insert the item.</param>
		/// <param name="item">new item.</param>
		/// <returns>Index of inserted item.</returns>
		public int InsertItem(int index, DetailItem item)
		{
			return InsertItem(index, item, null);
		}

		/// <summary>
		/// Inserts a new item to the specific position of detailview with specific style.
		/// </summary>
		/// <param name="index">position where to insert the item.</param>
		/// <param name="item">new item.</param>
		/// <param name="style">specific style for item.</param>
		/// <returns>Index of inserted item.</returns>
		public int InsertItem(int index, DetailItem item, DetailViewItemStyle style)
		{
			if (item.ItemStyle == null)
				item.ItemStyle = style != null ? style : ItemStyle;

			// Any out-of-range index, including -1, appends the item at the end.
			if (index < 0 || index >= Items.Count)
				index = Items.Count;

			Items.Insert(index, item);
			return index;
		}

		/// <summary>
		/// Removes the item at the specific position of detailview.
		/// </summary>
		/// <param name="index">position of the item to remove.</param>
		public void RemoveItem(int index)
		{
			Items.RemoveAt(index);
		}

        /// <summary>
        ///	Method to group the items of the detailview.
        /// </summary>
		/// <param name="groups">one dimensional zero bounded array. Length of the array is count of
		///		groups in the detailview, each value contains count of items in group.</param>
		/// <example>
		/// 	so use: <c>detailView.SetupGroups(3,2,1);</c>
		///		if detailview has 6 items, so there are three groups in detailview. in first group are 3 items,
		///		second group has 2 items and third group has only one item.
        /// </example>
		public void SetupGroups(params int[] groups)
		{
			Items.Groups = groups;
		}

		/// <summary>
		/// Gets <see cref="DetailItem"/> at specific position in collection.
		/// </summary>
		private DetailItem this[int index]
		{
			get { return Items[index]; }
		}

		/// <summary>
		/// Gets number of items in collection.
		/// </summary>
		public int Count
		{
			get { return Items.Count; }
		}
		#endregion

		#region Events
		/// <summary> 
		/// DetailView - value of any DetailItem (with assigned member) has changed.
		/// </summary>
		public event EventHandler<DetailViewItemChangedArgs> ItemChanged;
		#endregion
	}
}
