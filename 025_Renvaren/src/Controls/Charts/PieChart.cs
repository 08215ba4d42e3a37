/*
 * Draws the single data series as a pie of its positive values, each slice scaled to its share of
 * 360 degrees, with a legend of matching labels and optional value text inside the slices. Several
 * series throw; none draws nothing. The legend takes top space but leaves at least 60 dp, or the
 * full height, for the pie. DrawChart records each slice's cumulative end angle and passes them to
 * a PieOverlay child that covers the pie. The overlay maps taps to slices, raises the chart's
 * OnItemClick and outlines the selected slice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Android.Graphics;
using Android.Content;
using Android.Runtime;
using Android.Views;

using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;

namespace Renvaren.Controls.Charts
{
	public class PieChart : BaseChart
	{
		public PieChart(Context context)
			: base(context)
		{
			Legend = new Legend(context);

			_LabelTextSize = Tools.ThemeHelper.GetThemeTextSizeSmall(Context, 11);
		}

		/// <summary>
		/// The overlay is detached and disposed before the base class tears down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_PieOverlay != null)
				{
					RemoveView(_PieOverlay);
					_PieOverlay.Dispose();
				}
			}

			_PieOverlay = null;
			base.Dispose(disposing);
		}
		#region public props
		public bool ShowValues { get { return _ShowValues; } set { _ShowValues = value; SetDirty(); } }
		public int TextColor { get { return _TextColor; } set { _TextColor = value; SetDirty(); } }
		public float LabelTextSize { get { return _LabelTextSize; } set { _LabelTextSize = value; SetDirty(); } }
		#endregion

		#region private:
		private bool _ShowValues = true;
		private int _TextColor = System.Drawing.Color.Black.ToArgb();

		private float _LabelTextSize = 0;

		private PieOverlay _PieOverlay;
		private PointF _PieCenter;
		private float _PieRadius;

		/// <summary>
		/// Keeps values above zero, so zero, negatives and NaN are dropped. Labels are picked by
		/// original index to stay matched: {5, 0, -2, 3} with labels A–D gives {5, 3}, {A, D}, sum
		/// 8.
		/// </summary>
		private double CountPositiveValues(out IList<double> values, out IList<string> labels)
		{
			double sum = 0;
			values = new List<double>();
			labels = new List<string>();

			string[] allLabels = ChartLabels;
			DataSeries series = DataSeriesCollection[0];
			int idx = 0;
			foreach (double value in series.Values)
			{
				if (value > 0)
				{
					sum += value;
					values.Add(value);
					if (allLabels != null)
						labels.Add(allLabels[idx]);
				}
				idx++;
			}
			return sum;
		}

		protected override void DrawChart(Canvas canvas, Paint paint, Rectangle chartRect)
		{
			if (DataSeriesCollection.Count != 1)
			{
				if (DataSeriesCollection.Count > 1)
					throw new NotSupportedException("PieChart does not support multiple series.");
				return;
			}

			base.DrawChart(canvas, paint, chartRect);

			IList<double> values;
			IList<string> positiveLabels;
			double sum = CountPositiveValues(out values, out positiveLabels);

			// The legend is drawn only when the kept values have labels.
			if (positiveLabels.Count > 0 && Legend != null)
			{
				int legendHeight = DrawLegend(canvas, chartRect, positiveLabels);
				// At density 2 the pie keeps at least 120 px. If legend plus pie don't fit, the
				// pie takes the bottom minHeight of the area.
				int minHeight = Math.Min(chartRect.Height, (int)(60 * Context.Resources.DisplayMetrics.Density)); // min 60 dip for Pie chart
				if (legendHeight + minHeight <= chartRect.Height)
				{
					chartRect.Y += legendHeight;
					chartRect.Height -= legendHeight;
				}
				else
				{
					chartRect.Y = chartRect.Bottom - minHeight;
					chartRect.Height = minHeight;
				}
			}

			_PieRadius = Math.Min(chartRect.Width, chartRect.Height) / 2.0f;
			// The pie is centred horizontally and sits on the bottom of the area.
			_PieCenter = new PointF((chartRect.Left + chartRect.Right) / 2.0f, chartRect.Bottom - _PieRadius);

			double[] angles = new double[values.Count];

			DataSeries series = DataSeriesCollection[0];
			// This is degrees per unit: a sum of 8 gives 45, so 5 and 3 become 225° and 135°
			// slices. With no positive values the loop draws nothing.
			double ratio = 360 / sum;
			double angle = 0;
			int nIdx = 0;

			paint.SetStyle(Paint.Style.Fill);
			using (RectF rectF = new RectF(_PieCenter.X - _PieRadius, _PieCenter.Y - _PieRadius, _PieCenter.X + _PieRadius, _PieCenter.Y + _PieRadius))
			{
				foreach (double value in values)
				{
					double arc = value * ratio;

					Color color = GetDefaultColor(nIdx);
					// Keeps alpha and halves each RGB channel for the darker rim color.
					Color color1 = new Color((((int)color) & unchecked((int)0xFF000000)) | ((((int)color) >> 1) & 0x007F7F7F));

					paint.Color = color;
					// The gradient runs from the full color at the centre to the darker color at
					// the rim.
					using (RadialGradient gradient = new RadialGradient(_PieCenter.X, _PieCenter.Y, _PieRadius, color, color1, Shader.TileMode.Clamp))
					{
						paint.SetShader(gradient);
						canvas.DrawArc(rectF, (float)angle, (float)arc, true, paint);
						paint.SetShader(null);
					}
					// Stores cumulative end angles, {225, 360} in the example, which PieOverlay
					// uses for hit-testing and outlines.
					angles[nIdx++] = angle += arc;
				}
			}

			if (_ShowValues)
			{
				Paint textPaint = new Paint(PaintFlags.AntiAlias);
				textPaint.TextSize = _LabelTextSize;
				textPaint.Color = new Android.Graphics.Color(_TextColor);

				// Slices narrower than this angle get no label. Text 11 on radius 110 gives
				// asin(0.1), about 5.74°.
				double minAngle = Math.Asin(_LabelTextSize / _PieRadius) * 180 / Math.PI;
				canvas.Save();
				// Moving the origin to the centre lets each label be drawn along the x axis after
				// rotating the canvas onto the slice bisector.
				canvas.Translate(_PieCenter.X, _PieCenter.Y);

				float half = _LabelTextSize / 2.0f;
				angle = 0;
				foreach (double value in values)
				{
					string text = GetValueText(series, value);
					float width = textPaint.MeasureText(text);
					double arc = value * ratio;
					// The text must also fit between the centre and the rim.
					if (arc >= minAngle && width + half < _PieRadius)
					{
						angle += arc / 2;
						// A bisector on the left half, such as 112.5° for a 225° slice, gets an
						// extra 180° turn so the text is not upside down.
						if (angle >= 90 && angle < 270)
						{
							canvas.Rotate((float)(arc / 2 - 180));
							canvas.DrawText(text, half - _PieRadius, _LabelTextSize / 2, textPaint);
							// The two turns add up to arc, so after every slice the canvas points
							// at the cumulative angle, like the else branches.
							canvas.Rotate((float)(arc / 2 + 180));
						}
						else
						{
							canvas.Rotate((float)(arc / 2));
							canvas.DrawText(text, _PieRadius - width - half, _LabelTextSize / 2, textPaint);
							canvas.Rotate((float)(arc / 2));
						}
						angle += arc / 2;
					}
					else
					{
						canvas.Rotate((float)arc);
						angle += arc;
					}
				}
				canvas.Restore();

			}

			// The overlay is created once and reused. A redraw clears its selection.
			if (_PieOverlay == null)
			{
				_PieOverlay = new PieOverlay(Context, paint);
				AddView(_PieOverlay);
			}
			else
			{
				_PieOverlay.Selected = false;
			}
			// Setting Angles also clears the last selected slice.
			_PieOverlay.Angles = angles;
			// The overlay covers the pie's bounding square, so its local centre is (radius,
			// radius).
			_PieOverlay.Layout((int)(_PieCenter.X - _PieRadius), (int)(_PieCenter.Y - _PieRadius), (int)(_PieCenter.X + _PieRadius), (int)(_PieCenter.Y + _PieRadius));
		}

		private class PieOverlay : View
		{
			private Paint _Paint;
			private double[] _Angles;
			private int _LastSelectedIndex = -1;

			public PieOverlay(Context context, Paint paint)
				: base(context)
			{
				_Paint = paint;
				Clickable = true;
			}

			public PieOverlay(IntPtr handle, JniHandleOwnership own)
				: base(handle, own) { }

			public double[] Angles
			{
				get { return _Angles; }
				set { _Angles = value; _LastSelectedIndex = -1; }
			}

			protected override void OnDraw(Canvas canvas)
			{
				if (Selected && _LastSelectedIndex >= 0)
				{
					// A slice runs from the previous cumulative angle, or 0 for the first, to its
					// own.
					double min = _LastSelectedIndex == 0 ? 0 : _Angles[_LastSelectedIndex - 1];
					double max = _Angles[_LastSelectedIndex];
					BaseChart chart = Parent as BaseChart;
					_Paint.SetStyle(Paint.Style.Stroke);
					_Paint.Color = new Android.Graphics.Color(chart == null ? unchecked((int)0xFF0000FF) : chart.SelectionColor);
					_Paint.StrokeWidth = 2;
					// Insetting by 1 px keeps the 2 px stroke inside the view.
					using (RectF rectF = new RectF(1, 1, Width - 1, Height - 1))
					{
						canvas.DrawArc(rectF, (float)min, (float)(max - min), true, _Paint);
					}
				}
			}

			public override bool OnTouchEvent(MotionEvent e)
			{
				if (e.Action == MotionEventActions.Up)
				{
					BaseChart chart = Parent as BaseChart;
					if (chart != null)
					{
						PointF point = new PointF(e.GetX(), e.GetY());
						ChartItemEventArgs args = GetItemArgs(point, chart.DataSeriesCollection[0]);
						if (args != null)
						{
							args.MousePosition = point;
							chart.OnItemClick(this, args);
							Invalidate();
							return true;
						}
					}
				}
				// Taps outside the pie, and non-Up actions, fall through to the base View.
				return base.OnTouchEvent(e);
			}

			private ChartItemEventArgs GetItemArgs(PointF pos, DataSeries series)
			{
				// The view is square, so half its width is both the radius and the centre
				// coordinate.
				float r = Width / 2f;
				float x = pos.X - r;
				float y = pos.Y - r;
				if (x * x + y * y <= r * r)
				{
					// Atan gives -90..90. Adding 180 for x < 0, or 360 for x ≥ 0 with y < 0,
					// yields 0..360 clockwise from 3 o'clock, as drawArc uses. A tap at (-10, 10)
					// gives -45+180 = 135.
					double ang = Math.Atan(y / x) * 180 / Math.PI;
					if (x < 0 || y < 0)
						ang += x < 0 ? 180 : 360;

					int nPositive = 0;
					int nIndex = 0;
					// The series is walked again so the slice number maps back to the full series
					// index. At 300° in the example, slice 1 maps to index 3.
					foreach (double val in series.Values)
					{
						if (val > 0)
						{
							if (ang <= _Angles[nPositive])
							{
								_LastSelectedIndex = nPositive;
								return new ChartItemEventArgs(0, series, nIndex) { MousePosition = pos };
							}
							nPositive++;
						}
						nIndex++;
					}
				}
				return null;
			}
		}
		#endregion
	}
}
