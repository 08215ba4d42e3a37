/*
 * Draws a horizontal bar chart. Categories run down the Y axis, values run along the X axis, and
 * each category holds one bar per data series. The layout shrinks the drawing rectangle for the
 * legend and both axes, rounds the height to whole category rows, then draws labels, grid and
 * gradient-filled bars. For every bar drawn, a transparent clickable child view is placed over it,
 * so taps and selection outlines reach the chart's OnItemClick and SelectionColor.
 */
using System;
using System.Linq;
using Android.Util;
using Android.Views;
using System.Drawing;
using Android.Graphics;
using Android.Content;
using Android.Widget;

namespace Renvaren.Controls.Charts
{
	public class BarChart : BaseChart
	{
		public BarChart(Context context) : base(context)
		{
			AxisX = new Axis(context);
			AxisY = new Axis(context);
			Legend = new Legend(context);
		}
		public int BarPadding
		{
			get { return _BarPadding; }
			set
			{
				_BarPadding = value;
				SetDirty();
			}
		}
		public int SeriesPadding
		{
			get { return _SeriesPadding; }
			set
			{
				_SeriesPadding = value;
				SetDirty();
			}
		}
		public bool ShowValues
		{
			get { return _ShowValues; }
			set
			{
				_ShowValues = value;
				SetDirty();
			}
		}

		/// <summary>
		/// Shrinks paddings step by step until bar padding plus nSeries series paddings fit in
		/// maxPadding: first series padding becomes 1, then bar padding 1, then series padding 0.
		/// For example, maxPadding 10 with 3 series and paddings 2 and 4 gives 2 + 12 &gt; 10, so
		/// series padding 1 yields 5 and the loop stops.
		/// </summary>
		private void CalcPadding(float maxPadding, int nSeries, out float barPadding, out float seriesPadding)
		{
			barPadding = _BarPadding;
			seriesPadding = _SeriesPadding;
			if (barPadding + nSeries * seriesPadding > maxPadding)
			{
				seriesPadding = 1;
				if (barPadding + nSeries * seriesPadding > maxPadding)
				{
					barPadding = 1;
					if (barPadding + nSeries * seriesPadding > maxPadding)
					{
						seriesPadding = 0;
					}
				}
			}
		}
		private Rectangle MeasureChartArea(Rectangle chartRect)
		{
			Rectangle r = chartRect;
			Axis xAxis = AxisX;
			Axis yAxis = AxisY;

			if (yAxis != null)
			{
				int chartWidth = r.Width;
				int maxWidth = r.Height;
				// The category labels sit on the Y axis, so their width is taken off the left of
				// the rectangle first. The value legend is then measured against the narrower
				// area.
				int axisWidth = (int)yAxis.MeasureLabelsLegend(ChartLabels, chartWidth, maxWidth);
				r.X += axisWidth;
				r.Width -= axisWidth;
			}

			if (xAxis != null)
				r.Height -= (int)xAxis.MeasureValueLegend(r);

			if (SeriesLength > 0)
				r.Height -= r.Height % SeriesLength;

			if (yAxis != null)
				yAxis.Arrange(r.Bottom, r.Top);
			if (xAxis != null)
				xAxis.Arrange(r.Left, r.Right);

			return r;
		}
		internal override void ClearChildren()
		{
			// Iterates backward so removing a child does not shift the indexes still to be
			// visited. Only the bar overlay views are removed.
			for (int ii = ChildCount - 1; ii >= 0; ii--)
			{
				View child = GetChildAt(ii);
				if (child is ChartBar)
				{
					RemoveViewAt(ii);
					child.Dispose();
				}
			}
		}
		protected override void DrawChart(Canvas canvas, Paint paint, Rectangle chartRect)
		{
			base.DrawChart(canvas, paint, chartRect);

			int numSeries = DataSeriesCollection.Count;
			int valueCount = SeriesLength;

			if (valueCount == 0 || numSeries == 0)
				return;

			Axis xAxis = AxisX;
			Axis yAxis = AxisY;
			// auto title and hide legend in case of 1 series
			if (numSeries == 1 && Legend != null && Legend.Visible)
			{
				Legend._Visible = false;
				if (String.IsNullOrEmpty(xAxis.Title))
				{
					xAxis.Title = DataSeriesCollection[0].Title;
				}
			}

			// legend
			if (DataSeriesCollection.Count > 1)
			{
				int legendHeight = DrawLegend(canvas, chartRect);
				chartRect.Y += legendHeight;
				chartRect.Height -= legendHeight;
			}

			// get client area coordinates
			Rectangle r = MeasureChartArea(chartRect);

			// where is 0
			double zero = xAxis.ValueToPos(0);

			// calculate columns layout
			int stepHeight = r.Height / valueCount;
			int firstTop = r.Bottom - valueCount * stepHeight;
			if (r.Width < 1 || stepHeight < 1)
				return;

			AxisLabels dataLabels = xAxis.DataLabels;
			float maxSeriesHeight = dataLabels.TextSize * 3 * numSeries + _SeriesPadding * (numSeries - 1) + _BarPadding;
			// Caps a category row at three text heights per series plus paddings, and centres the
			// group of rows vertically in the area.
			if (stepHeight > maxSeriesHeight)
			{
				// don't let series to be too thick
				stepHeight = (int)maxSeriesHeight;
				firstTop = r.Top + (r.Height - valueCount * stepHeight) / 2;
			}

			// horizontal padding of the bar series (around the whole group)
			float barPadding;
			// horizontal padding of series in a group
			float seriesPadding;
			CalcPadding(stepHeight / 2, numSeries, out barPadding, out seriesPadding);
			if (stepHeight - (barPadding + numSeries * seriesPadding) < 1)
				return;

			// draw x labels
			if (yAxis != null)
				yAxis.DrawVerticalLabels(canvas, ChartLabels, firstTop, stepHeight, (float)zero, chartRect.Left, stepHeight / 2f);

			if (yAxis != null)
			{
				// x legend
				Rectangle r2 = Rectangle.FromLTRB(r.Left, r.Bottom, chartRect.Right, chartRect.Bottom);
				xAxis.DrawValueLegend(canvas, r2);

				// x-axis grid lines
				r2 = Rectangle.FromLTRB(r.Left, chartRect.Top, chartRect.Right, r.Bottom);
				xAxis.DrawGridLines(canvas, r2);
			}

			// draw bars
			double valuesDiff = ValuesDifference;
			// Pixels per data unit along X; with a zero value range it falls back to 1.
			double axisFactor = valuesDiff != 0 ? xAxis.Size / valuesDiff : 1.0;
			int ii = 0;
			double[][] series = new double[numSeries][];
			foreach (DataSeries ds in DataSeriesCollection)
			{
				double[] all = ds.Values.ToArray();
				series[ii++] = all;
			}
			#region draw chart
			int top = firstTop;
			// Splits the row, less bar padding, evenly among the series. Each bar is then
			// shortened by the series padding.
			int seriesStepHeight = (int)((stepHeight - barPadding) / numSeries);
			for (int step = 0; step < valueCount; step++)
			{
				// top of first series in a group
				int seriesTop = top + (int)((barPadding + seriesPadding) / 2);
				for (int series_index = 0; series_index < numSeries; series_index++)
				{
					// value
					double value = series[series_index][step];
					if (!Double.IsNaN(value))
					{
						DataSeries ds = DataSeriesCollection[series_index];
						if (ds.Color == 0)
							ds.Color = (int)BaseChart.GetDefaultColor(series_index);

						double columnLen = value * axisFactor;
						Rectangle rect;
						// Negative bars extend left from the zero position. Positive ones start
						// one pixel to its right, leaving the axis line visible.
						if (columnLen < 0)
							rect = System.Drawing.Rectangle.FromLTRB((int)zero + (int)columnLen, seriesTop, (int)zero, seriesTop + seriesStepHeight - (int)seriesPadding);
						else
							rect = System.Drawing.Rectangle.FromLTRB((int)zero + 1, seriesTop, (int)zero + 1 + (int)columnLen, seriesTop + seriesStepHeight - (int)seriesPadding);
						DrawBar(canvas, rect, ds.Color, paint);

						if (_ShowValues && dataLabels.TextSize <= seriesStepHeight)
						{
							string valueText = GetValueText(DataSeriesCollection[series_index], value);
							float valueLength = dataLabels.MeasureText(valueText);
							if (valueLength <= r.Width)
							{
								int bkgColor = 0;
								float labelLeft = rect.Right + dataLabels.Padding;
								float labelBottom = rect.Bottom - (rect.Height - dataLabels.TextSize) / 2.0f - 1;
								// When the value text would pass the right edge, it moves inside
								// the bar end and passes the bar colour as background, so DrawText
								// picks a contrasting text colour.
								if (labelLeft + valueLength > r.Right)
								{
									labelLeft = rect.Right - valueLength - dataLabels.Padding;
									if (labelLeft < r.Left)
										labelLeft = r.Left;
									bkgColor = ds.Color;
								}
								dataLabels.DrawText(canvas, valueText, labelLeft, labelBottom, bkgColor);
							}
						}

						// A transparent overlay matching the bar's rectangle, used to report taps
						// and to draw the selection outline.
						var chartBar = new ChartBar(this.Context, paint) {
							ItemArgs = new ChartItemEventArgs(series_index, ds, step)
						};
						chartBar.Layout (rect.Left, rect.Top, rect.Right, rect.Bottom);
						AddView (chartBar);
					}
					seriesTop += seriesStepHeight;
				}
				top += stepHeight;
			}
			#endregion // draw chart
		}
		private void DrawBar(Canvas canvas, Rectangle r, int color, Paint paint)
		{
			Android.Graphics.Color c0 = new Android.Graphics.Color(color);
			// A darker shade with alpha kept and each RGB channel halved. It is used as the
			// gradient start and as the outline colour.
			Android.Graphics.Color c1 = new Android.Graphics.Color(color & unchecked((int)0xff000000) | ((color >> 1) & 0x7f7f7f));

			paint.SetStyle (Paint.Style.Fill);
			paint.Color = c0;

			using (var rect = new Android.Graphics.Rect(r.Left, r.Top, r.Right, r.Bottom))
			{

				using (var linearGradient = new LinearGradient(r.Left, r.Top, r.Right, r.Bottom, c1, c0, Shader.TileMode.Clamp))
				{
					paint.SetShader(linearGradient);
					canvas.DrawRect(rect, paint);
					// Clears the shader before the gradient is disposed, so the shared paint does
					// not keep the disposed gradient.
					paint.SetShader(null);
				}

				paint.SetStyle (Paint.Style.Stroke);
				paint.Color = c1;
				canvas.DrawRect(rect, paint);
			}
		}

		private class ChartBar: View
		{
			private Paint _Paint;

			public ChartBar(Context context, Paint paint)
				: base(context)
			{
				_Paint = paint;
				Clickable = true;
			}

			public ChartBar(IntPtr handle, Android.Runtime.JniHandleOwnership own): base(handle, own)
			{
			}

			public ChartItemEventArgs ItemArgs { get; set; }

			protected override void OnDraw (Canvas canvas)
			{
				if (Selected)
				{
					BaseChart p = Parent as BaseChart;
					_Paint.Color = new Android.Graphics.Color(p == null ? Android.Graphics.Color.Blue : p.SelectionColor);

					_Paint.StrokeWidth = 3;
					canvas.DrawRect(0, 0, Width, Height, _Paint);
				}
			}

			/// <summary>
			/// On finger up, sends the bar's item data, with the touch point in the bar's own
			/// coordinates, to the parent chart and consumes the event.
			/// </summary>
			public override bool OnTouchEvent (MotionEvent e)
			{
				if (e.Action == MotionEventActions.Up)
				{
					BaseChart chart = Parent as BaseChart;
					if (chart != null)
					{
						ChartItemEventArgs args = ItemArgs;
						args.MousePosition = new System.Drawing.PointF(e.GetX(), e.GetY());
						chart.OnItemClick(this, args);
						return true;
					}
				}
				return base.OnTouchEvent (e);
			}
		}

		private int _BarPadding = 2, _SeriesPadding = 4;
		private bool _ShowValues = true;
	}
}
