/*
 * Hosts one DetailItem as a list cell: the Item setter links the item back to this view, and
 * measuring sizes the cell to the item's computed height plus any group top offset from its
 * DetailView. Layout is passed on to the item, and drawing paints a group-shaped background, then
 * the item, then the separators.
 */
using System;
using System.Drawing;
using Android.Runtime;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Renvaren.Controls.Tools;
using Renvaren.Controls.AdvancedList;

namespace Renvaren.Controls.DetailView
{
	public class DetailViewCell : BaseListCell, IDetailItemView
	{
		Paint _paint;
		DetailItem _item;

		public DetailViewCell(Context context)
			: base(context)
		{
			SetWillNotDraw(false);
			_paint = new Paint();
		}

		public DetailViewCell(IntPtr handle, JniHandleOwnership transfer)
			: base(handle, transfer)
		{
		}

		#region IDetailItemView
		/// <summary>
		/// Keeps the back-link in step: the previous item's ParentView is cleared before the new
		/// item is pointed at this cell, so an item that has been swapped out no longer refers to
		/// this cell.
		/// </summary>
		public DetailItem Item
		{
			get { return _item; }
			set
			{
				if(_item != null)
				{
					_item.ParentView = null;
				}
				_item = value;
				if(_item != null)
				{
					_item.ParentView = this;
				}
			}
		}

		public void RemoveItem()
		{
			_item = null;
		}
		#endregion

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			// Records the spec sizes first so a dimension is set even when there is no item; with
			// an item, its height then replaces the spec height.
			SetMeasuredDimension(width, height);
			if(Item != null)
			{
				height = Item.ComputedItemHeight;
				DetailView dv = Item.Parent as DetailView;
				if(dv != null)
				{
					// The group's top gap is added to the cell height here, and OnDraw starts the
					// background below the same offset.
					height += dv.GetGroupTopOffset(Item);
				}
				Item.MeasureControl();
			}
			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);

			if(Item != null)
			{
				Item.LayoutControl();
			}
		}

		protected override void OnDraw(Canvas canvas)
		{
			if(Item != null && Item.Parent is DetailView)
			{
				DetailView dv = Item.Parent as DetailView;

				Android.Graphics.Drawables.ShapeDrawable bg = dv.MiddleBgRect;
				// Group position picks the shape: a lone item (start and end) gets
				// TopBottomBgRect, a start gets TopBgRect, an end gets BottomBgRect, and any other
				// item gets MiddleBgRect; only a group start is shifted down by the top offset.
				int topOfset = 0;
				if(Item.IsGroupStart)
				{
					topOfset = dv.GetGroupTopOffset(Item);
					bg = Item.IsGroupEnd ? dv.TopBottomBgRect : dv.TopBgRect;
				}
				else if(Item.IsGroupEnd)
				{
					bg = dv.BottomBgRect;
				}
				bg.Paint.Color = Item.LabelBackColor;
				bg.Paint.AntiAlias = true;
				bg.Paint.SetStyle(Paint.Style.Fill);
				bg.SetBounds(0, topOfset, Width, Height);
				bg.Draw(canvas);

				// Rectangle takes a width and height, so the offset is taken off the height:
				// Height 60 with offset 10 gives an area 50 high starting at y 10.
				Rectangle rect = new Rectangle(0, topOfset, Width, Height - topOfset);

				_paint.AntiAlias = true;
				_paint.SubpixelText = true;
				Item.Draw(canvas, rect, _paint);
				
				dv.DrawItemSeparatorAndBorder(canvas, rect, Item.IsGroupStart, Item.IsGroupEnd, _paint);
			}
		}

		public override string ToString()
		{
			if(Item != null)
			{
				return base.ToString() + "-" + Item.ToString();
			}
			else
			{
				return base.ToString();
			}
		}
	}
}
