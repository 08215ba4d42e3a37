/*
 * A single tab view that draws its image centred at the top and its title in a band along the
 * bottom. It measures itself from those two parts when the parent does not fix a size. The title
 * colour follows the state: disabled, then selected, then normal. A disabled image is drawn in
 * greyscale. The background state list and its shape come from TabBar, and SelectedBackColor
 * recolours that shared shape directly.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Renvaren.Controls.Tools;
using Math = System.Math;
using Point = System.Drawing.Point;
using Rect = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Renvaren.Controls
{
	public class TabBarItem : View
	{
		Paint _paint;
		private string _title;
		private float _textSize;
		private int _textColor;
		private int _textSelectedColor;
		private int _textDisabledColor;
		private int _selectedBackColor;
		private Bitmap _image;
		private ColorMatrixColorFilter _greyScaleFilter;
	
		Drawable _bgDrawable;
		ShapeDrawable _shapeDrawable;

		internal TabBarItem(Context context, Drawable bgDrawable, ShapeDrawable shapeDrawable)
			: base(context)
		{
			// Starts at 10 scaled pixels, floored. For example, a scaled density of 1.5 gives 15.
			_textSize = (float)Math.Floor(10 * context.Resources.DisplayMetrics.ScaledDensity);
			_textColor = Color.White.ToArgb();
			_textSelectedColor = Color.Black.ToArgb();
			_textDisabledColor = Color.Gray.ToArgb();

			ColorMatrix cm = new ColorMatrix();
			cm.SetSaturation(0f);
			// Zero saturation removes all colour, so disabled images are drawn in grey.
			_greyScaleFilter = new ColorMatrixColorFilter(cm);

			_paint = new Paint();
			_paint.AntiAlias = true;
			_paint.SubpixelText = true;
			_paint.TextSize = _textSize;

			_bgDrawable = bgDrawable;
			_shapeDrawable = shapeDrawable;
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				Invalidate();
			}
		}

		public float TextSize
		{
			get
			{
				return _textSize;
			}
			set
			{
				_textSize = value;
				_paint.TextSize = value;
				Invalidate();
			}
		}

		public int TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor = value;
				Invalidate();
			}
		}

		public int TextSelectedColor
		{
			get
			{
				return _textSelectedColor;
			}
			set
			{
				_textSelectedColor = value;
				Invalidate();
			}
		}

		public int TextDisabledColor
		{
			get
			{
				return _textDisabledColor;
			}
			set
			{
				_textDisabledColor = value;
				Invalidate();
			}
		}

		public int SelectedBackColor
		{
			get
			{
				return _selectedBackColor;
			}
			set
			{
				_selectedBackColor = value;
				// Changes the shape inside the background state list itself, so the new colour
				// appears the next time the tab is selected.
				_shapeDrawable.Paint.Color = new Color(value);
				Invalidate();
			}
		}

		public Bitmap Image
		{
			get
			{
				return _image;
			}
			set
			{
				_image = value;
				Invalidate();
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			// Only sizes that are not Exactly are computed here, and each is capped at the spec
			// size.
			if (MeasureSpec.GetMode(widthMeasureSpec) != MeasureSpecMode.Exactly)
			{
				int w = Image == null ? 0 : Image.Width;
				width = Math.Min(w + PaddingLeft + PaddingRight, width);
			}

			if (MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Exactly)
			{
				int h = Image == null ? 0 : Image.Height;
				// One text line plus the image plus vertical padding. For example, font spacing
				// 18.4 rounds up to 19, so a 32-pixel image with 4 + 4 padding gives 59, unless
				// the spec size is smaller.
				height = Math.Min((int)Math.Ceiling(_paint.FontSpacing) + h + PaddingTop + PaddingBottom, height);
			}
			SetMeasuredDimension(width, height);
		}

		public override void SetBackgroundDrawable(Drawable d)
		{
			// Passing null restores the state-list background given at construction instead of
			// clearing it.
			if (d != null) base.SetBackgroundDrawable(d);
			else base.SetBackgroundDrawable(_bgDrawable);
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			Bitmap im = Image;
			if (im != null)
			{
				// The filter is removed right after the bitmap is drawn, so the title text below
				// is never greyed.
				if (!Enabled)
					_paint.SetColorFilter(_greyScaleFilter);
				// The left offset is computed in integer pixels, and the image top sits at
				// PaddingTop.
				canvas.DrawBitmap(im, (float)((Width - im.Width) / 2), PaddingTop, _paint);
				_paint.SetColorFilter(null);
			}

			string title = this.Title;
			if (!String.IsNullOrEmpty(title))
			{
				// Disabled takes priority over selected, and selected takes priority over normal.
				_paint.Color = new Color(Enabled ? Selected ? _textSelectedColor : _textColor : _textDisabledColor);
				int h = (int)Math.Ceiling(_paint.FontSpacing);
				// The rectangle is given as x, y, width and height: a band one line tall that ends
				// at the bottom padding.
				TextDrawer.DrawText(canvas, title, new Rect(0, Height - h - PaddingBottom, Width, h), Paint.Align.Center, _paint);
			}
		}
	}
}
