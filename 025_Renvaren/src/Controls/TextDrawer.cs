/*
 * Draws a string inside a rectangle on an Android Canvas and measures wrapped text height. Each
 * DrawText clips to the rectangle, then either draws one line at a point from GetTextOrigin or
 * wraps the text to the rectangle's width with a StaticLayout. Canvas state and the Paint's
 * alignment are restored before returning. The shorter overloads turn multi-line off and use
 * density 1.
 */
using System;
using System.Drawing;

using System.Linq;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Widget;
using Android.Graphics;
using Renvaren.Controls.AttributedDrawing;

namespace Renvaren.Controls
{
	public static class TextDrawer
	{
		/// <summary>
		/// Rectangles with no width or height draw nothing. Save returns the depth that
		/// RestoreToCount returns to, which undoes both the clip and the later Translate.
		/// </summary>
		public static void DrawText(Android.Graphics.Canvas canvas, string str, Rectangle rect, Paint.Align alignment, Paint paint, bool multiLine, float density = 1)
		{
			if (rect.Width > 0 && rect.Height > 0)
			{
				int clip = canvas.Save(); 

				canvas.ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);

				Paint.Align oldAlignment = paint.TextAlign;
				if (!multiLine)
				{
					paint.TextAlign = alignment;
					System.Drawing.Point origin = GetTextOrigin(rect, paint);
					canvas.DrawText(str, origin.X, origin.Y, paint);
				}
				else
				{
					// StaticLayout aligns the text itself, so the Paint is set to Left. Center
					// maps to AlignCenter, Right to AlignOpposite, and anything else to
					// AlignNormal.
					paint.TextAlign = Paint.Align.Left;
					using (var text = new TextPaint(paint))
					{
						text.Density = density;
						var align = Android.Text.Layout.Alignment.AlignNormal;
						if (alignment == Android.Graphics.Paint.Align.Center) align = Android.Text.Layout.Alignment.AlignCenter;
						else if (alignment == Android.Graphics.Paint.Align.Right) align = Android.Text.Layout.Alignment.AlignOpposite;
						using (var staticLayout = new StaticLayout(str, text, rect.Width, align, 1f, 0f, false))
						{
							// The layout draws from (0,0), so the canvas is first moved to the
							// rectangle's top-left.
							canvas.Translate(rect.Left, rect.Top);
							staticLayout.Draw(canvas);
						}
					}

				}
				paint.TextAlign = oldAlignment;

				canvas.RestoreToCount(clip);
			}
		}

		public static void DrawText(Android.Graphics.Canvas canvas, string str, Rectangle rect, Paint.Align alignment, Paint paint)
		{
			TextDrawer.DrawText(canvas, str, rect, alignment, paint, false, 1);
		}

		public static void DrawText(Canvas canvas, string str, RectangleF rect, Paint.Align alignment, Paint paint)
		{
			TextDrawer.DrawText(canvas, str, rect, alignment, paint, false);
		}

		/// <summary>
		/// Same steps as the Rectangle version, except the layout width is truncated to whole
		/// pixels and no density is set on the TextPaint.
		/// </summary>
		public static void DrawText(Canvas canvas, string str, RectangleF rect, Paint.Align alignment, Paint paint, bool multiline)
		{
			if (rect.Width > 0 && rect.Height > 0)
			{
				int clip = canvas.Save();

				canvas.ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);

				Paint.Align oldAlignment = paint.TextAlign;
				if (!multiline)
				{
					paint.TextAlign = alignment;
					System.Drawing.PointF origin = GetTextOrigin(rect, paint);
					canvas.DrawText(str, origin.X, origin.Y, paint);
				}
				else
				{
					paint.TextAlign = Paint.Align.Left;
					using (var text = new TextPaint(paint))
					{
						var align = Android.Text.Layout.Alignment.AlignNormal;
						if (alignment == Android.Graphics.Paint.Align.Center) align = Android.Text.Layout.Alignment.AlignCenter;
						else if (alignment == Android.Graphics.Paint.Align.Right) align = Android.Text.Layout.Alignment.AlignOpposite;
						using (var staticLayout = new StaticLayout(str, text, (int)rect.Width, align, 1f, 0f, false))
						{
							canvas.Translate(rect.Left, rect.Top);
							staticLayout.Draw(canvas);
						}
					}
				}
				paint.TextAlign = oldAlignment;

				canvas.RestoreToCount(clip);
			}
		}

		public static int GetTextHeight(string text, Paint paint, int width, out int numLines)
		{
			return GetTextHeight(text, paint, width, 1, out numLines);
		}

		/// <summary>
		/// Lays the text out as multi-line drawing does, with no extra spacing, and returns the
		/// height in pixels. numLines receives the wrapped line count. A negative width is raised
		/// to 0 before layout.
		/// </summary>
		public static int GetTextHeight(string text, Paint paint, int width, float density, out int numLines)
		{
			int h = 0;
			using (var txtPaint = new TextPaint(paint))
			{
				txtPaint.Density = density;
				using (var staticLayout = new StaticLayout(text, txtPaint, Math.Max(width, 0), Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, false))
				{
					numLines = staticLayout.LineCount;
					h = staticLayout.Height;
				}
			}
			return h;
		}

		/// <summary>
		/// Ascent is negative, so subtracting it places the baseline below the top by the font's
		/// ascent: top 10 and ascent -12 give baseline 22. X is the anchor that the Paint's
		/// TextAlign expects, so a centre at left 10 and width 101 gives 60.
		/// </summary>
		private static System.Drawing.Point GetTextOrigin(Rectangle rect, Paint paint)
		{
			System.Drawing.Point pt = new System.Drawing.Point();

			//Y
			pt.Y = (int)(rect.Top - paint.Ascent());

			//X
			Paint.Align alignment = paint.TextAlign;
			if (alignment == Paint.Align.Center)
			{
				pt.X = rect.Left + (rect.Width / 2);
			}
			else if (alignment == Paint.Align.Right)
			{
				pt.X = rect.Right;
			}
			else
			{
				pt.X = rect.Left;
			}

			return pt;
		}

		private static System.Drawing.PointF GetTextOrigin(RectangleF rect, Paint paint)
		{
			// The baseline is truncated to a whole number even though the point holds floats.
			System.Drawing.PointF pt = new System.Drawing.PointF();

			//Y
			pt.Y = (int)(rect.Top - paint.Ascent());

			//X
			Paint.Align alignment = paint.TextAlign;
			if (alignment == Paint.Align.Center)
			{
				pt.X = rect.Left + (rect.Width / 2);
			}
			else if (alignment == Paint.Align.Right)
			{
				pt.X = rect.Right;
			}
			else
			{
				pt.X = rect.Left;
			}

			return pt;
		}
	}
}
