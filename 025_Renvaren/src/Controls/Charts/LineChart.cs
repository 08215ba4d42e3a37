/*
 * Draws one polyline per data series over shared X and Y axes, with values spaced evenly across
 * the plot width and optional value labels. Each point also gets a clickable marker view.
 * DrawChart lays out in order: the legend (only for several series) takes space at the top.
 * MeasureChartArea then removes room for the Y value labels and X labels and arranges both axes.
 * Labels, grid and lines are drawn last. Markers are real child Views, so taps reach the chart's
 * OnItemClick, and ClearChildren removes them.
 */
using System;
using System.Drawing;

using Android.Graphics;
using Android.Content;
using Android.Runtime;
using Android.Views;

using PointF = System.Drawing.PointF;

namespace Renvaren.Controls.Charts
{
	public class LineChart : BaseChart
	{
		public LineChart(Context context)
			: base(context)
		{
			_LinePaint = new Paint(PaintFlags.AntiAlias);
			// The line is 3 scaled pixels wide on any screen density.
			_LinePaint.StrokeWidth = 3 * context.Resources.DisplayMetrics.ScaledDensity;
			_LinePaint.SetStyle(Paint.Style.Stroke);

			_PointPaint = new Paint(PaintFlags.AntiAlias);
			_PointPaint.SetStyle(Paint.Style.Fill);

			AxisX = new Axis(context);
			AxisY = new Axis(context);

			Legend = new Legend(context);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				if (_LinePaint != null) _LinePaint.Dispose();
				if (_PointPaint != null) _PointPaint.Dispose();
			}
			_LinePaint = _PointPaint = null;
		}
		
		public int LinePointColor { get { return _LinePointColor; } set { _LinePointColor = value; SetDirty(); } }
		public int LinePointSize { get { return _LinePointSize; } set { _LinePointSize = value; SetDirty(); } }
		public float StrokeWidth { get { return _LinePaint.StrokeWidth; } set { _LinePaint.StrokeWidth = value; SetDirty(); } }
		public bool ShowValues { get { return _ShowValues; } set { _ShowValues = value; SetDirty(); } }

		#region private:

		private Paint _LinePaint;
		private Paint _PointPaint;

		private bool _ShowValues = false;
		int _LinePointColor = 0x60fff406;
		int _LinePointSize = 16;

		/// <summary>
		/// Removes the Y labels' width from the left and the X labels' height from the bottom.
		/// Arrange then maps the Y range from r.Bottom up to the chart top, and X from r.Left to
		/// the chart's right edge.
		/// </summary>
		private Rectangle MeasureChartArea(Rectangle chartRect)
		{
			Rectangle r = chartRect;
			Axis axisX = AxisX;
			Axis axisY = AxisY;

			if (axisY != null)
			{
				int w = (int)axisY.MeasureValueLegend(r);
				r.X += w;
				r.Width -= w;
			}
			if (axisX != null)
				r.Height -= (int)axisX.MeasureLabelsLegend(ChartLabels, r.Width, r.Height);
			
			if (axisY != null)
				axisY.Arrange(r.Bottom, chartRect.Top);
			if (axisX != null)
				axisX.Arrange(r.Left, chartRect.Right);

			return r;
		}

		internal override void ClearChildren()
		{
			// Walking backwards keeps the indices still to be visited valid after each removal.
			// Child views of other kinds are left in place.
			for (int i = ChildCount - 1; i >= 0; i--)
			{
				View view = GetChildAt(i);
				if (view is ChartDataPoint)
				{
					RemoveViewAt(i);
					view.Dispose();
				}
			}
		}

		/// <summary>
		/// A circular marker view laid out centred on a data point. It shares the chart's point
		/// Paint, so OnDraw sets style and color again on every draw.
		/// </summary>
		private class ChartDataPoint : View
		{
			public ChartDataPoint(Context context, Paint paint, float radius, int color)
				: base(context)
			{
				_Paint = paint;
				_Radius = radius;
				_Color = color;
				Clickable = true;
			}

			public ChartDataPoint(IntPtr handle, JniHandleOwnership own)
				: base(handle, own) { }

			protected override void OnDraw(Canvas canvas)
			{
				_Paint.SetStyle(Paint.Style.Fill);
				_Paint.Color = new Android.Graphics.Color(_Color);
				canvas.DrawCircle(_Radius, _Radius, _Radius, _Paint);

				if (Selected)
				{
					BaseChart chart = Parent as BaseChart;
					// The selection ring uses the chart's SelectionColor, or a fixed fallback when
					// the parent is not a chart.
					_Paint.Color = new Android.Graphics.Color(chart == null ? unchecked((int)0xFF0000FF) : chart.SelectionColor);
					_Paint.StrokeWidth = 2;
					_Paint.SetStyle(Paint.Style.Stroke);
					// Radius minus 1 keeps the 2 px ring inside the view's bounds.
					canvas.DrawCircle(_Radius, _Radius, _Radius - 1, _Paint);
				}
			}

			public override bool OnTouchEvent(MotionEvent e)
			{
				// Only the Up action counts as a click and is consumed. Everything else goes to
				// the base View.
				if (e.Action == MotionEventActions.Up)
				{
					BaseChart chart = Parent as BaseChart;
					if (chart != null)
					{
						ChartItemEventArgs args = ItemArgs;
						args.MousePosition = new PointF(e.GetX(), e.GetY());
						chart.OnItemClick(this, args);
						return true;
					}
				}
				return base.OnTouchEvent(e);
			}

			public ChartItemEventArgs ItemArgs { get; set; }

			private Paint _Paint;
			private float _Radius;
			private int _Color;
		};

		protected override void DrawChart(Canvas canvas, Paint paint, Rectangle chartRect)
		{
			base.DrawChart(canvas, paint, chartRect);
			int nSeries = DataSeriesCollection.Count;
			int nPoints = SeriesLength;

			if (nPoints == 0 || nSeries == 0)
				return;

			Axis axisX = AxisX;
			Axis axisY = AxisY;

			// With a single series the legend is switched off through _Visible, which stays false
			// for later draws. The series title becomes the Y axis title when that is empty.
			if (nSeries == 1)
			{
				if (Legend != null && Legend.Visible)
				{
					Legend._Visible = false;
					if (String.IsNullOrEmpty(axisY.Title))
						axisY.Title = DataSeriesCollection[0].Title;
				}
			}

			if (DataSeriesCollection.Count > 1)
			{
				// The legend's height is taken from the top of the chart rect.
				int legendHeight = DrawLegend(canvas, chartRect);
				chartRect.Y += legendHeight;
				chartRect.Height -= legendHeight;
			}
						
			Rectangle r = MeasureChartArea(chartRect);

			double MinX = 0;
			// The pixel position of value 0 is handed to the X labels as their origin line.
			double orig = AxisY.ValueToPos(MinX);
			// N points span the width in N-1 gaps: 4 points on 300 px are 100 px apart.
			float stepX = (float)r.Width / (nPoints - 1);
			if (stepX <= 0 || r.Height <= 0)
				return;

			if (axisX != null)
				axisX.DrawHorizontalLabels(canvas, ChartLabels, r.Left, stepX, (float)orig, chartRect.Bottom, 0);

			if (axisY != null)
			{
				//left legend
				Rectangle leftRect = Rectangle.FromLTRB(chartRect.Left, chartRect.Top, r.Left, r.Bottom);
				axisY.DrawValueLegend(canvas, leftRect);

				//right grid
				Rectangle rightRect = Rectangle.FromLTRB(r.Left, chartRect.Top, chartRect.Right, r.Bottom);
				axisY.DrawGridLines(canvas, rightRect);
			}

			float radius = _LinePointSize / 2.0f;
			AxisLabels dataLabels = axisY.DataLabels;

			int idxSeries = 0;
			foreach (DataSeries dataSeries in DataSeriesCollection)
			{
				_LinePaint.Color = new Android.Graphics.Color(dataSeries.Color);

				PointF lastPoint = PointF.Empty;
				float x = r.Left;
				int index = 0;
				foreach (double value in dataSeries.Values)
				{
					// NaN clears lastPoint, so the next value starts a new segment and leaves a
					// gap. x still advances.
					if (double.IsNaN(value))
					{
						lastPoint = PointF.Empty;
					}
					else
					{
						float y = (float)axisY.ValueToPos(value);
						if (!lastPoint.IsEmpty)
							canvas.DrawLine(lastPoint.X, lastPoint.Y, x, y, _LinePaint);

						lastPoint.X = x;
						lastPoint.Y = y;
						if (_ShowValues)
						{
							string text = GetValueText(dataSeries, value);
							float textWidth = axisY.DataLabels.MeasureText(text);
							// The label sits above the point if it fits below r.Top, otherwise
							// below it. At y = r.Top+5 with text size 12 it goes underneath.
							float textY = y - dataLabels.TextSize - dataLabels.Padding >= r.Top ? y - dataLabels.Padding : y + dataLabels.TextSize + dataLabels.Padding;
							dataLabels.DrawText(canvas, text, x - textWidth / 2, textY, 0);
						}
						// Markers are created only for a radius of at least 1 px and a non-empty
						// point color.
						if (radius >= 1 && !ColorEx.IsEmpty(_LinePointColor))
						{
							// A new marker view is added for every drawn point on each draw.
							ChartDataPoint dataPoint = new ChartDataPoint(Context, _PointPaint, radius, _LinePointColor);
							dataPoint.ItemArgs = new ChartItemEventArgs(idxSeries, dataSeries, index);
							AddView(dataPoint);
							// The marker's bounds are a square of the point's diameter centred on
							// (x, y).
							dataPoint.Layout((int)(x - radius), (int)(y - radius), (int)(x + radius), (int)(y + radius));
						}
					}
					x += stepX;
					index++;
				}
				idxSeries++;
			}
		}
		#endregion
	}

}
