/*
 * Lays out tab items in one horizontal or vertical strip and keeps at most one of them selected.
 * AddTab creates each item with a state-list background: a rounded shape in the item's colour when
 * selected, transparent otherwise. It adds the item as a child view, hooks its click and selects
 * the first tab. Measuring gives every item the same size along the strip and the size of the
 * largest item across it. Layout then centres that row of equal items. A click moves the selection
 * and raises ItemSelected only when the selected tab actually changes.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Renvaren.Controls.Tools;
using Math = System.Math;

using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;


namespace Renvaren.Controls
{
	public class TabBarItemEventArgs : EventArgs
	{
		public TabBarItemEventArgs(TabBarItem item)
		{
			Item = item;
		}

		public TabBarItem Item { get; set; }
	}

	public class TabBar : ViewGroup
	{
		public event EventHandler<TabBarItemEventArgs> ItemSelected;

		readonly List<TabBarItem> _items;
		readonly bool _isVertical;
		/// <summary>
		/// Eight radii in pairs for the top-left, top-right, bottom-right and bottom-left corners.
		/// Vertical bars round the right-hand corners and horizontal bars round the bottom corners.
		/// </summary>
		float[] _itemCorners;

		public TabBar(Context context) : this(context, false)
		{
		}

		public TabBar(Context context, bool vertical) : base(context)
		{
			_isVertical = vertical;
			_items = new List<TabBarItem>();
			// Integer arithmetic. At 240 dpi, 5 * 240 / 160 gives 1200 / 160, which truncates to 7
			// pixels.
			float radius = 5 * (int)this.Context.Resources.DisplayMetrics.DensityDpi / 160;
			if (_isVertical)
			{
				_itemCorners = new float[] { 0, 0, radius, radius, radius, radius, 0, 0 };
			}
			else
			{
				_itemCorners = new float[] { 0, 0, 0, 0, radius, radius, radius, radius }; ;
			}
		}

		/// <summary>
		/// Returns the live list. Adding to it directly skips the AddView call and click hookup
		/// that AddTab performs.
		/// </summary>
		public List<TabBarItem> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// The setter selects only the given item and clears the rest; a value not in the list
		/// leaves no tab selected. Neither accessor raises ItemSelected.
		/// </summary>
		public TabBarItem SelectedItem
		{
			get
			{
				foreach (TabBarItem item in _items)
				{
					if (item.Selected)
						return (item);
				}
				return (null);
			}
			set
			{
				foreach (TabBarItem item in _items)
				{
					item.Selected = (item == value);
				}
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			if (_items.Count > 0)
			{
				MeasureSpecMode modeWidth, modeHeight;
				int specWidth, specHeight;
				if (_isVertical)
				{
					height -= PaddingTop + PaddingBottom;
					// The padded length is split evenly and the remainder is dropped. For example,
					// 100 pixels over 3 items gives 33 each.
					int itemHeight = height / _items.Count;

					modeWidth = MeasureSpecMode.AtMost;
					modeHeight = MeasureSpecMode.Exactly;
					specWidth = MeasureSpec.MakeMeasureSpec(width, modeWidth);
					specHeight = MeasureSpec.MakeMeasureSpec(itemHeight, modeHeight);
					int w = 0;
					foreach (TabBarItem item in _items)
					{
						item.Measure(specWidth, specHeight);
						if (item.MeasuredWidth > w) w = item.MeasuredWidth;
					}
					// The bar's thickness is the widest item alone. The spec is then switched to
					// Exactly so the second pass gives every item that same width.
					width = w;

					modeWidth = MeasureSpecMode.Exactly;
					specWidth = MeasureSpec.MakeMeasureSpec(width, modeWidth);
				}
				else
				{
					width -= PaddingLeft + PaddingRight;
					int itemWidth = width / _items.Count;

					modeWidth = MeasureSpecMode.Exactly;
					modeHeight = MeasureSpecMode.AtMost;
					specWidth = MeasureSpec.MakeMeasureSpec(itemWidth, modeWidth);
					specHeight = MeasureSpec.MakeMeasureSpec(height, modeHeight);
					int h = 0;
					foreach (TabBarItem item in _items)
					{
						item.Measure(specWidth, specHeight);
						if (item.MeasuredHeight > h) h = item.MeasuredHeight;
					}
					height = h;

					modeHeight = MeasureSpecMode.Exactly;
					specHeight = MeasureSpec.MakeMeasureSpec(height, modeHeight);
				}

				// The second pass gives every item identical exact sizes. OnLayout relies on this
				// when it centres using only the first item's size.
				foreach (TabBarItem item in _items)
				{
					item.Measure(specWidth, specHeight);
				}
			}
			else
			{
				// With no items, the bar collapses to zero thickness and keeps its full length.
				if (_isVertical) width = 0;
				else height = 0;
			}
			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (_items.Count > 0)
			{
				if (_isVertical)
				{
					int h = b - t - (PaddingTop + PaddingBottom);
					int top = PaddingTop;
					// Centres the items in the leftover space. For example, 3 items of 33 pixels
					// in 100 pixels start at (100 - 99) / 2 = 0.
					top += (h - (_items.Count * _items[0].MeasuredHeight)) / 2;
					foreach (TabBarItem item in _items)
					{
						item.Layout(0, top, item.MeasuredWidth, top + item.MeasuredHeight);
						top += item.MeasuredHeight;
					}
				}
				else
				{
					int w = r - l - (PaddingLeft + PaddingRight);
					int left = PaddingLeft;
					left += (w - (_items.Count * _items[0].MeasuredWidth)) / 2;
					foreach (TabBarItem item in _items)
					{
						item.Layout(left, 0, left + item.MeasuredWidth, item.MeasuredHeight);
						left += item.MeasuredWidth;
					}
				}
			}
		}

		public TabBarItem AddTab(string title, int selectedBackColor, Bitmap image)
		{
			ShapeDrawable shdr;
			// The shape drawable is handed to the item as well, so its SelectedBackColor can later
			// recolour the selected state.
			Drawable activeDrawable = GetItemDrawable(selectedBackColor, out shdr);
			TabBarItem item = new TabBarItem(base.Context, activeDrawable, shdr);
			item.Title = title;
			item.SetBackgroundDrawable(activeDrawable);
			item.SelectedBackColor = selectedBackColor;
			item.Image = image;
			item.Click += tab_Click;
			AddView(item);
			_items.Add(item);
			// Only the first tab added is selected automatically.
			if (_items.Count == 1)
				item.Selected = true;
			return item;
		}

		private Drawable GetItemDrawable(int selectedBackColor, out ShapeDrawable shdr)
		{
			shdr = new ShapeDrawable(new RoundRectShape(_itemCorners, null, null));
			shdr.Paint.SetStyle(Paint.Style.Fill);
			shdr.Paint.Color = new Color(selectedBackColor);

			StateListDrawable drawObj = new StateListDrawable();
			drawObj.AddState(new int[] { global::Android.Resource.Attribute.StateSelected }, shdr);
			// Entries are matched in order. The selected entry must come before this one, because
			// a state set holding 0 matches any state and serves as the fallback.
			drawObj.AddState(new int[] { 0 }, new ColorDrawable(Color.Transparent));
			return (drawObj);
		}

		private void tab_Click(object sender, EventArgs e)
		{
			// Records the tab that was selected before the click while moving the selection to the
			// clicked tab in the same loop.
			object previousItem = null;
			foreach (TabBarItem item in _items)
			{
				if (item.Selected) previousItem = item;
				item.Selected = item == sender;
			}

			// No event fires when the clicked tab was already selected, or when no tab was
			// selected before.
			if (previousItem != null && previousItem != sender)
			{
				// The handler is copied to a local so an unsubscribe between the null check and
				// the call cannot cause a null invocation.
				var itemSelected = ItemSelected;
				if (itemSelected != null)
					itemSelected(this, new TabBarItemEventArgs((TabBarItem)sender));
			}
		}
	}
}
