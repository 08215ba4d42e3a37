/*
 * Draws grouped vertical columns, one group per category index and one column per series, with
 * each value label rotated along its column. DrawChart reserves a legend strip when there are
 * several series, measures room for the Y value legend and the X labels, sizes each category step,
 * then draws the labels, grid and columns scaled by the Y axis. For each drawn column it adds a
 * clickable ChartBar child over the column; ClearChildren removes these on every SetDirty. A
 * ChartBar forwards taps to OnItemClick and, when selected, draws a frame in the selection colour.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

using RectangleD = System.Drawing.RectangleF;
using PointD = System.Drawing.PointF;
using Color = Android.Graphics.Color;

namespace Renvaren.Controls.Charts
{
	/**
	 * \brief Column chart.
	 */
	public class ColumnChart : BaseChart
	{
		#region private fields
		private int _BarPadding = 2;
		private int _SeriesPadding = 4;
		private bool _ShowValues = true;

		#endregion

		#region constructors

		/**
		 * Creates a new column chart.
		 * 
		 * \param context \c Context the chart belongs to.
		 */
		public ColumnChart(Context context)
			: base(context)
		{
			// The axis and legend setters initialize each new object against this chart.
			this.AxisX = new Axis(context);
			this.AxisY = new Axis(context);
			this.Legend = new Legend(context);
		}
		#endregion

		#region properties
		/**
		 * \brief The space between neighbouring columns.
		 */
		public int BarPadding
		{
			get
			{
				return _BarPadding;
			}
			set
			{
				_BarPadding = value;
				SetDirty();
			}
		}
		/**
		 * \brief The space between columns within single category.
		 */
		public int SeriesPadding
		{
			get
			{
				return _SeriesPadding;
			}
			set
			{
				_SeriesPadding = value;
				SetDirty();
			}
		}
		/**
		 * \brief Determines if values are shown.
		 */
		public bool ShowValues
		{
			get
			{
				return _ShowValues;
			}
			set
			{
				_ShowValues = value;
				SetDirty();
			}
		}


		#endregion
		#region private methods

		/// <summary>
		/// Reduces the paddings until barPadding + nSeries × seriesPadding fits maxPadding: first
		/// series padding drops to 1, then bar padding to 1, then series padding to 0. Example with
		/// bar 2, series 4, three series and a limit of 10: 2+12 exceeds it, series padding 1 gives
		/// 5, so the result is (2, 1).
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

		/// <summary>
		/// Shrinks the width by the Y value legend and the height by the X label band. When there
		/// is more than one category, the label band is measured against a width capped at
		/// maxAreaW. Both axes are then arranged against the final area.
		/// </summary>
		private Rectangle MeasureChartArea(Rectangle chartRect, int maxAreaW)
		{
			var areaRect = chartRect;
			var axisX = this.AxisX;
			var axisY = this.AxisY;

			if (axisY != null)
			{
				int legW = (int)axisY.MeasureValueLegend(areaRect);
				areaRect.X += legW;
				areaRect.Width -= legW;
			}
			if (axisX != null)
			{
				int w = areaRect.Width;
				if (maxAreaW < w && this.SeriesLength > 1)
				{
					w = maxAreaW;
				}
				areaRect.Height -= (int)axisX.MeasureLabelsLegend(this.ChartLabels, w, areaRect.Height);
			}

			if (axisY != null)
			{
				axisY.Arrange(areaRect.Bottom, chartRect.Top);
			}
			if (axisX != null)
			{
				axisX.Arrange(areaRect.Left, chartRect.Right);
			}
			return areaRect;
		}

		#endregion

		#region internal new methods

		internal override void ClearChildren()
		{
			// Iterates backwards so removals do not shift indices still to be visited; only
			// ChartBar children are removed, which keeps the content view.
			for (int i = ChildCount - 1; i >= 0; i--)
			{
				var v = this.GetChildAt(i);
				if (v is ChartBar)
				{
					RemoveViewAt(i);
					v.Dispose();
				}
			}
		}

		/**
		 * \brief Draws the whole content of the column chart.
		 * 
		 * \param canvas Graphics to draw to.
		 * \param chartRect The rectangle the chart will fit to.
		 */
		protected override void DrawChart(Canvas canvas, Paint paint, Rectangle chartRect)
		{
			base.DrawChart(canvas, paint, chartRect);

			int nSeriesCount = this.DataSeriesCollection.Count;
			int nLength = this.SeriesLength;

			if (nLength == 0 || nSeriesCount == 0)
			{
				return;
			}

			var axisX = this.AxisX;
			var axisY = this.AxisY;

			// With a single series the legend is hidden through its field, and the series title
			// becomes the Y axis title if none is set.
			if (nSeriesCount == 1)
			{
				if (this.Legend != null && this.Legend.Visible)
				{
					this.Legend._Visible = false;
					if (axisY != null && string.IsNullOrEmpty(axisY.Title))
					{
						axisY.Title = this.DataSeriesCollection[0].Title;
					}
				}
			}
			if (this.DataSeriesCollection.Count > 1)
			{
				int height = DrawLegend(canvas, chartRect);
				chartRect.Y += height;
				chartRect.Height -= height;
			}


			// Column heights and value labels are scaled by the Y axis, so nothing more is drawn
			// without one.
			if (axisY == null)
			{
				return;
			}
			AxisLabels dataLabels = axisY.DataLabels;
			// Preferred category width: three text heights per series, plus series paddings
			// between columns and one bar padding. With TextSize 10, two series and paddings 4 and
			// 2, this is 60+4+2 = 66.
			float barWidth = dataLabels.TextSize * 3 * nSeriesCount + _SeriesPadding * (nSeriesCount - 1) + _BarPadding;
			var areaRect = MeasureChartArea(chartRect, (int)(barWidth * nLength));

			double zeroPos = axisY.ValueToPos(0);

			// Integer step per category. Example: width 300 and 4 categories give 75; since 75 >
			// 66, the step becomes 66 and the group is centred with x0 = left + (300−264)/2 = left
			// + 18.
			int stepW = areaRect.Width / nLength;
			int x0 = areaRect.Left;

			// not enough space
			if (areaRect.Height <= 0 || stepW < 1)
			{
				return;
			}

			if (stepW > barWidth)
			{
				stepW = (int)barWidth;
				x0 = areaRect.Left + (areaRect.Width - nLength * stepW) / 2;
			}

			float barPadding, seriesPadding;
			// Paddings may take at most half a step; columns are skipped if no pixel of width
			// would remain.
			CalcPadding(stepW / 2, nSeriesCount, out barPadding, out seriesPadding);
			if (stepW - (barPadding + nSeriesCount * seriesPadding) < 1)
			{
				return;
			}


			if (axisX != null)
			{
				axisX.DrawHorizontalLabels(canvas, this.ChartLabels, x0, stepW, (float)zeroPos, chartRect.Bottom, (stepW - barPadding) / 2);
			}

			if (axisY != null)
			{
				var legRect = Rectangle.FromLTRB(chartRect.Left, chartRect.Top, areaRect.Left, areaRect.Bottom);
				axisY.DrawValueLegend(canvas, legRect);

				var gridRect = Rectangle.FromLTRB(areaRect.Left, chartRect.Top, chartRect.Right, areaRect.Bottom);
				axisY.DrawGridLines(canvas, gridRect);
			}
			// Pixels per value unit; for an axis Size of 200 and a span of 50 this is 4. A zero
			// span falls back to 1.
			double valueK = this.ValuesDifference != 0 ? (axisY.Size / this.ValuesDifference) : 1;  // pixels per unit

			int sn = 0;
			var valueArrays = new double[nSeriesCount][];
			foreach (DataSeries s in this.DataSeriesCollection)
			{
				var yArray = s.Values.ToArray();
				valueArrays[sn++] = yArray;
			}

			int x = x0;
			// Width of each series slot in a category: (66−2)/2 = 32 in the example above.
			float stepWDist = (stepW - barPadding) / nSeriesCount;
			for (int i = 0; i < nLength; i++)
			{
				float px = x + (barPadding + seriesPadding) / 2;
				for (int valueArrayIdx = 0; valueArrayIdx < nSeriesCount; valueArrayIdx++)
				{
					double value = valueArrays[valueArrayIdx][i];
					if (!double.IsNaN(value))
					{
						var series = this.DataSeriesCollection[valueArrayIdx];
						// A series with colour 0 is permanently given its palette colour.
						if (series.Color == 0)
						{
							series.Color = (int)GetDefaultColor(valueArrayIdx);
						}
						double barLength = value * valueK;
						// Positive columns rise from the zero line, and negative ones start one
						// pixel below it. With zeroPos 150, value 10 and 4 px/unit, the column
						// spans 110..150.
						var barRect = barLength >= 0 ? Rectangle.FromLTRB((int)px, (int)zeroPos - (int)barLength, (int)(px + stepWDist - seriesPadding), (int)zeroPos) : Rectangle.FromLTRB((int)px, (int)zeroPos + 1, (int)(px + stepWDist - seriesPadding), (int)zeroPos + 1 - (int)barLength);

						DrawBar(canvas, barRect, new Color(series.Color), paint);
						// Labels are drawn only if the text height fits the slot width and the
						// text length fits the area height.
						if (_ShowValues && dataLabels.TextSize <= stepWDist)
						{
							var text = GetValueText(this.DataSeriesCollection[valueArrayIdx], value);
							float w = dataLabels.MeasureText(text);
							if (w < areaRect.Height)
							{
								int color = 0;
								float tx = barRect.Right - (barRect.Width - dataLabels.TextSize) / 2.0f - 1.0f;
								float ty = barRect.Top - dataLabels.Padding;
								// If a label above the column would cross the area top, it is
								// drawn inside the column, clamped to the area bottom and coloured
								// with the series colour.
								if (ty - w < areaRect.Top)
								{
									ty = barRect.Top + w + dataLabels.Padding;
									if (ty > areaRect.Bottom)
									{
										ty = areaRect.Bottom;
									}
									color = series.Color;
								}
								canvas.Save();
								canvas.Translate(tx, ty);
								// Rotating by -90 makes the label read bottom to top.
								canvas.Rotate(-90);
								dataLabels.DrawText(canvas, text, 0, 0, color);
								canvas.Restore();
							}
						}

						// The child carries the series index, series and category index for click
						// events, and is laid out directly in chart coordinates.
						var child = new ChartBar(this.Context, paint)
						  {
							  ItemArgs = new ChartItemEventArgs(valueArrayIdx, series, i)
						  };
						child.Layout(barRect.Left, barRect.Top, barRect.Right, barRect.Bottom);
						this.AddView(child);
					}
					px += stepWDist;
				}
				x += stepW;
			}
		}

		private void DrawBar(Canvas canvas, Rectangle r, Color color, Paint paint)
		{
			// Keeps the alpha and halves each RGB channel; the 0x7F7F7F mask drops bits shifted in
			// from the neighbouring channel, so 0xFF2080C0 becomes 0xFF104060.
			Color darkColor = new Color(((color & unchecked((int)0xff000000)) | ((color & 0xffffff) >> 1) & 0x7F7F7F));
			paint.SetStyle(Paint.Style.Fill);
			paint.Color = color;
			using (var rect = new Android.Graphics.Rect(r.Left, r.Top, r.Right, r.Bottom))
			{
				// The gradient runs diagonally from the colour to its darker shade; the shader is
				// cleared before the outline is stroked.
				using (var g = new LinearGradient(r.Left, r.Top, r.Right, r.Bottom, color, darkColor, Shader.TileMode.Clamp))
				{
					paint.SetShader(g);
					canvas.DrawRect(rect, paint);
					paint.SetShader(null);
				}
				paint.SetStyle(Paint.Style.Stroke);
				paint.Color = darkColor;
				canvas.DrawRect(rect, paint);
			}
		}

		#endregion
		#region private classes
		private class ChartBar : View
		{
			private Paint _Paint;

			public ChartBar(Context context, Paint paint) : base(context) { _Paint = paint; Clickable = true; }
			public ChartBar(IntPtr handle, Android.Runtime.JniHandleOwnership own) : base(handle, own) { }

			public ChartItemEventArgs ItemArgs { get; set; }

			protected override void OnDraw(Canvas canvas)
			{
				// Draws only the selection frame, using the stroke style DrawBar leaves on the
				// shared paint and falling back to blue without a chart parent.
				if (Selected)
				{
					var parent = this.Parent as BaseChart;
					_Paint.Color = new Color(parent == null ? Color.Blue : parent.SelectionColor);
					_Paint.StrokeWidth = 3;
					canvas.DrawRect(0, 0, Width, Height, _Paint);
				}
			}

			public override bool OnTouchEvent(MotionEvent e)
			{
				if (e.Action == MotionEventActions.Up)
				{
					var parent = this.Parent as BaseChart;
					if (parent != null)
					{
						var args = this.ItemArgs;
						// The shared args object is updated in place, with coordinates local to
						// the bar.
						args.MousePosition = new PointD(e.GetX(), e.GetY());
						parent.OnItemClick(this, args);
						return true;
					}
				}
				return base.OnTouchEvent(e);
			}
		}

		#endregion
	}
}
