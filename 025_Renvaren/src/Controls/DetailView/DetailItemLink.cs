/*
 * Draws its value underlined, with a link marker at the right edge: a stroked chevron, or
 * LinkImage when set. The marker width is cached in LinkImageWidth on the first draw and reset
 * when the image changes. It is then taken off the rectangle so the text drawn by the base class
 * stops short of the marker. Parse returns the current Value, so parsed text never changes the
 * value.
 */
using System;
using System.Drawing;
using Android.Graphics;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.DetailView
{
	public class DetailItemLink : DetailItem
	{
        private Bitmap _linkImage;
        private Paint _linkImagePaint;

        public DetailItemLink()
            : base()
		{
            Initialize();
		}
        
		public DetailItemLink(string label)
			: base()
		{
			Label = label;
            Initialize();
		}

        public DetailItemLink(string label, DetailViewItemStyle style)
			: base(style)
		{
			Label = label;
            Initialize();
		}
        
        private void Initialize()
        {
            DrawLink = true;
            _linkImagePaint = new Paint(PaintFlags.AntiAlias)
            {
                StrokeCap = Paint.Cap.Round,
                StrokeJoin = Paint.Join.Round,
            };
            _linkImagePaint.SetStyle(Paint.Style.Stroke);
		}

		protected override void DrawItemActiveArea(Canvas canvas, System.Drawing.Rectangle rect, Paint paint)
		{
			if(DrawContent && GetIsEnabled() && DrawLink)
			{
                if (_linkImage == null)
				{
                    // Example at density 320: radius 6, rx 12, and a default marker width of 80,
                    // with the chevron's two strokes meeting 40 pixels left of the right edge.
                    float radius = 3 * canvas.Density / 160f;
				    float rx = 2 * radius;
                    int top = rect.Top + rect.Height / 2;
				    if (LinkImageWidth == 0) LinkImageWidth = 40 * canvas.Density / 160;
				    int right = rect.Right - LinkImageWidth / 2;

                    _linkImagePaint.Color = GetTextForeColor();
				    _linkImagePaint.StrokeWidth = radius;
                    canvas.DrawLine(right - radius, top - rx, right + radius, top, _linkImagePaint);
                    canvas.DrawLine(right + radius, top, right - radius, top + rx, _linkImagePaint);
				}
				else
				{
                    // The halving is integer division before Floor. Example: height 45 and image
                    // 30 give padding 7 and a cached width of 39.
                    float padding = (float)Math.Floor((double)((rect.Height - _linkImage.Height) / 2));
                    if (LinkImageWidth == 0) LinkImageWidth = _linkImage.Width + (int) padding + 2;
                    canvas.DrawBitmap(_linkImage, rect.Right - _linkImage.Width - padding / 2, rect.Top + padding, paint);
				}
                // Rectangle is a struct, so this narrowing only changes the area passed to the
                // base draw below.
                rect.Width -= LinkImageWidth;
			}

            // The underline is set on the caller's paint for the base draw only and switched back
            // off afterwards.
            paint.UnderlineText = true;
            base.DrawItemActiveArea(canvas, rect, paint);
            paint.UnderlineText = false;
		}
        
		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? "DetailItemLink" : Name;
		}
        
		protected override object Parse(string text)
		{
			return Value;
		}
		
        public Bitmap LinkImage
		{
			get { return _linkImage; }
			set
			{
			    if (ReferenceEquals(_linkImage, value)) return;

			    _linkImage = value;
			    // Zero forces the width to be recomputed from the new image on the next draw.
			    LinkImageWidth = 0;
			    OnPropertyChanged();
			}
        }

        protected int LinkImageWidth { get; private set; }

	    protected bool DrawLink { get; set; }
	}
}
