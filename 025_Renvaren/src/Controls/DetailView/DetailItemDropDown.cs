/*
 * Draws a drop-down marker at the right edge of a detail item's active area, either a two-line
 * chevron or a supplied bitmap, and narrows the area before the base class draws the rest. The
 * marker width is computed on the first draw and cached. Assigning a new DropDownImage sets it
 * back to zero so the next draw computes it again.
 */
using System;
using Android.Graphics;
using Renvaren.Controls.CommonControls;

namespace Renvaren.Controls.DetailView
{
	public class DetailItemDropDown : DetailItem
	{
		Bitmap _dropDownImage;
		int _dropDownWidth;
		Paint _dropDownPaint;

		protected DetailItemDropDown()
			: base()
		{
			Initialize();
		}

		protected DetailItemDropDown(DetailViewItemStyle style)
			: base(style)
		{
			Initialize();
		}

		void Initialize()
		{
			this.DrawDropDown = true;
			this.IgnoreDrawContent = false;
			_dropDownPaint = new Paint(PaintFlags.AntiAlias);
			_dropDownPaint.StrokeCap = Paint.Cap.Round;
			_dropDownPaint.StrokeJoin = Paint.Join.Round;
			_dropDownPaint.SetStyle(Paint.Style.Stroke);
		}

		protected override void DrawItemActiveArea(Android.Graphics.Canvas canvas, System.Drawing.Rectangle rect, Android.Graphics.Paint paint)
		{
			if (IgnoreDrawContent || DrawContent)
			{
				if (GetIsEnabled() && DrawDropDown)
				{
					if (_dropDownImage == null)
					{
						// Sizes scale with canvas density against a baseline of 160. At density
						// 320 the stroke is 6, the inset 30 and the width 80, giving a V from
						// (Right-50, Middle-6) down to (Right-40, Middle+6) and up to (Right-30,
						// Middle-6).
						float strokeWidth = 3 * canvas.Density / 160f;
						int lineInset = 15 * canvas.Density / 160;
						int Middle = rect.Top + rect.Height / 2;
						if (_dropDownWidth == 0)
						{
							_dropDownWidth = 40 * canvas.Density / 160;
						}
						_dropDownPaint.Color = GetTextForeColor();
						_dropDownPaint.StrokeWidth = strokeWidth;
						canvas.DrawLine(rect.Right - _dropDownWidth + lineInset, Middle - strokeWidth, rect.Right - _dropDownWidth / 2, Middle + strokeWidth, _dropDownPaint);
						canvas.DrawLine(rect.Right - _dropDownWidth / 2, Middle + strokeWidth, rect.Right - lineInset, Middle - strokeWidth, _dropDownPaint);
					}
					else
					{
						// Centers the bitmap vertically. For a rect height of 50 and an image
						// height of 30 the inset is 10, so the cached width becomes 30 + 10 + 2 =
						// 42.
						float imageInset = (float)System.Math.Floor((double)((rect.Height - _dropDownImage.Height) / 2));

						if (_dropDownWidth == 0)
						{
							_dropDownWidth = _dropDownImage.Width + (int)imageInset + 2;
						}
						canvas.DrawBitmap(_dropDownImage, rect.Right - _dropDownImage.Width - imageInset / 2, rect.Top + imageInset, paint);
					}
					// Rectangle is a struct passed by value, so this narrowing affects only the
					// copy handed to the base draw below.
					rect.Width -= _dropDownWidth;
				}
			}

			base.DrawItemActiveArea(canvas, rect, paint);
		}

		/// <summary>
		/// Gets or sets the image to be used as the drop-down button. 
		/// </summary>
		/// <value>Image to be used as drop-down button.</value>
		public Bitmap DropDownImage
		{
			get
			{
				return _dropDownImage;
			}
			set
			{
				if (_dropDownImage != value)
				{
					_dropDownImage = value;
					_dropDownWidth = 0;
					this.OnPropertyChanged();
				}
			}
		}

		protected int DropDownWidth
		{
			get { return _dropDownWidth; }
		}

		protected bool DrawDropDown
		{
			get;
			set;
		}

		internal bool IgnoreDrawContent
		{
			get;
			set;
		}

	}
}
