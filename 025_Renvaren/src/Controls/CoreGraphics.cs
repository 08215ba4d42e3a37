/*
 * Builds closed rectangle outlines with rounded corners, or with square, optionally zig-zagged
 * edges where flagged continuous, and paints them with separate fill and stroke colours. The path
 * is traced clockwise from the top-left, and each drawing helper restores the caller's Paint
 * afterwards.
 */
using System.Drawing;

using Android.Graphics;

namespace Renvaren.Controls
{
	static class CoreGraphics
	{
		#region Normal and Continuous Rounded Rects

		public static Android.Graphics.Path CreateRoundedRectPath(RectangleF rect, float cornerRadius, ContinuousEdge continuousEdge, bool flatContinuousEdges)
		{
			Android.Graphics.Path path = new Path();
			CreateRoundedRectPath(path, rect, cornerRadius, continuousEdge, flatContinuousEdges);

			return path; 
		}

		/// <summary>
		/// Reset empties the caller's path first. radSpan is the size of a corner arc's box.
		/// Straight sides are added only when the side is more than one unit longer than that, e.g.
		/// radius 8 needs width over 17.
		/// </summary>
		public static void CreateRoundedRectPath(Path roundedRect, RectangleF rect, float cornerRadius, ContinuousEdge continuousEdge, bool flatContinuousEdges)
		{
			float radSpan	= cornerRadius + cornerRadius;
			float edgeCurve = radSpan + 1;

			roundedRect.Reset();

			using (RectF roundRect = new RectF())
			{
				// A continuous top has no corners. Unless flat, it dips 3 units at the quarter and
				// three-quarter points: width 100 gives (25,3), (50,0), (75,3) from the top-left.
				if ((continuousEdge & ContinuousEdge.Top) != 0)
				{
					roundedRect.MoveTo(rect.X, rect.Y);

					if (!flatContinuousEdges)
					{
						float span = rect.Width / 4;
						float x = span;

						roundedRect.LineTo(rect.X + x, rect.Y + 3);
						x += span;
						roundedRect.LineTo(rect.X + x, rect.Y);
						x += span;
						roundedRect.LineTo(rect.X + x, rect.Y + 3);
					}

					roundedRect.LineTo(rect.Right, rect.Y);
				}
				else
				{
					roundRect.Set(rect.X, rect.Y, rect.X + radSpan, rect.Y + radSpan);
					roundedRect.MoveTo(rect.X, rect.Y + cornerRadius);
					// ArcTo links the arc to the current point with a line; start 180 with sweep
					// 90 runs from the box's left middle to its top.
					roundedRect.ArcTo(roundRect, 180, 90);

					if (rect.Width > edgeCurve) 
						roundedRect.LineTo(rect.Right - cornerRadius, rect.Y);

					roundRect.OffsetTo(rect.Right - radSpan, rect.Y);
					roundedRect.ArcTo(roundRect, 270, 90);
				}

				if (rect.Height > edgeCurve) 
					roundedRect.LineTo(rect.Right, rect.Bottom - cornerRadius);

				// The bottom mirrors the top but runs right to left, so its zig-zag goes from
				// three quarters back to one quarter.
				if ((continuousEdge & ContinuousEdge.Bottom) != 0)
				{
					roundedRect.LineTo(rect.Right, rect.Bottom);

					if (!flatContinuousEdges)
					{
						float span = rect.Width / 4;
						float x = rect.Width - span;

						roundedRect.LineTo(rect.X + x, rect.Bottom - 3);
						x -= span;
						roundedRect.LineTo(rect.X + x, rect.Bottom);
						x -= span;
						roundedRect.LineTo(rect.X + x, rect.Bottom - 3);
					}

					roundedRect.LineTo(rect.X, rect.Bottom);
				}
				else
				{
					roundRect.Set(rect.Right - radSpan, rect.Bottom - radSpan, rect.Right, rect.Bottom);
					roundedRect.ArcTo(roundRect, 0, 90);

					if (rect.Width > edgeCurve) 
						roundedRect.LineTo(rect.X + cornerRadius, rect.Bottom);

					roundRect.OffsetTo(rect.X, rect.Bottom - radSpan);
					roundedRect.ArcTo(roundRect, 90, 90);
				}

				// Close adds the left edge back to the start.
				roundedRect.Close();
			}
		}

		public static void DrawRoundedRect(Canvas canvas, RectangleF rect, float cornerRadius, ContinuousEdge continuousEdge, bool flatContinuousEdge, int strokeColor, int fillColor, Paint paint )
		{
			using( Path path = CreateRoundedRectPath(rect, cornerRadius, continuousEdge, flatContinuousEdge) )
			{
				FillStrokePath(canvas, path, strokeColor, fillColor, paint);
			}
		}

		/// <summary>
		/// A colour of 0 skips that pass. Equal non-zero colours take one FillAndStroke draw;
		/// otherwise fill goes first so the stroke stays on top.
		/// </summary>
		public static void FillStrokePath(Canvas canvas, Path path, int strokeColor, int fillColor, Paint paint)
		{
			Android.Graphics.Color oldCol = paint.Color;
			Paint.Style oldStyle = paint.GetStyle();

			if (strokeColor == fillColor && strokeColor != 0)
			{
				paint.Color = new Android.Graphics.Color(strokeColor);
				paint.SetStyle(Paint.Style.FillAndStroke);
				canvas.DrawPath(path, paint);
			}
			else
			{
				if (fillColor != 0)
				{
					paint.Color = new Android.Graphics.Color(fillColor);
					paint.SetStyle(Paint.Style.Fill);
					canvas.DrawPath(path, paint);
				}

				if (strokeColor != 0)
				{
					paint.Color = new Android.Graphics.Color(strokeColor);
					paint.SetStyle(Paint.Style.Stroke);
					canvas.DrawPath(path, paint);
				}
			}

			paint.Color = oldCol;
			paint.SetStyle(oldStyle);
		}

		#endregion
	}
}
