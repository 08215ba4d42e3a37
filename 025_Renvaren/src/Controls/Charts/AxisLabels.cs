/*
 * Lays out and draws a chart's axes. Axis maps data values to pixel positions, chooses a value
 * step, and measures how much room its line, title and labels need. It then draws the line, ticks,
 * grid lines, title and labels. AxisLabels owns the label paint and the per-layout decisions:
 * whether labels may show, how many staggered rows they use, whether they are rotated 45°, and how
 * far they are truncated. Measuring must run before drawing, because MeasureValueLegend and
 * MeasureLabelsLegend first call Reset and then set the rows, rotation, truncation and visibility
 * that the draw methods read.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Graphics;
using System.Drawing;

namespace Renvaren.Controls.Charts
{
	public class AxisLabels
	{
		/// <summary>
		/// Number of staggered rows for unrotated horizontal labels. It starts at -1, where the
		/// modulo in DrawHorizontalLabels yields 0 and so a single row; measuring sets it to 1 or
		/// 2.
		/// </summary>
		internal int LabelLines { get { return _labelLines; } set { _labelLines = value; } }
		/// <summary>
		/// The effective truncation length is the smaller of the caller's limit and the limit
		/// chosen during layout, so layout can only shorten labels further.
		/// </summary>
		internal int MaxLabelLen {
			get { return Math.Min(_maxLabelLen, _RestrictedLabelLen); }
			set { _maxLabelLen = value; }
		}
		internal int RestrictedLabelLen
		{
			get { return _RestrictedLabelLen; }
			// The setter calls Reset before storing the new length, so visibility and rotation go
			// back to their defaults. Callers must set this before setting RotateLabels or hiding
			// the labels.
			set
			{
				if (_RestrictedLabelLen != value)
				{
					Reset();
					_RestrictedLabelLen = value;
				}
			}
		}
		internal bool RotateLabels { get { return _RotateLabels; } set { _RotateLabels = value; } }
		/// <summary>
		/// Text size and padding are scaled by the display's ScaledDensity, so 12 and 6 are
		/// scale-independent units. Reading chart.Context means chart must not be null here.
		/// </summary>
		internal AxisLabels(BaseChart chart)
		{
			_Chart = chart;
			_Paint = new Paint(PaintFlags.AntiAlias);
			_Paint.Color = Android.Graphics.Color.Black;
			_Paint.StrokeWidth = 1;
			_Paint.TextSize = 12 * chart.Context.Resources.DisplayMetrics.ScaledDensity;
			_Padding = (int)(6 * chart.Context.Resources.DisplayMetrics.ScaledDensity);
		}
		internal void Dispose()
		{
			if (_Paint != null)
			{
				_Paint.Dispose();
				_Paint = null;
			}
		}
		public bool Visible
		{
			get { return _Visible && _MayBeVisible; }
			set
			{
				_Visible = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public int Padding
		{
			get { return _Padding; }
			set
			{
				_Padding = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public int TextColor
		{
			get { return (int)_Paint.Color; }
			set
			{
				_Paint.Color = new Android.Graphics.Color(value);
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public float TextSize
		{
			get { return _Paint.TextSize; }
			set
			{
				_Paint.TextSize = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		internal float MeasureText(string text)
		{
			return _Paint.MeasureText(text);
		}
		/// <summary>
		/// bkgColor 0 means "no background given" and the paint colour is used unchanged.
		/// Otherwise, if text and background are both dark (weight below 128) the text is drawn
		/// white, and if both are light it is drawn black. The paint is then restored to the
		/// original colour, so the temporary change does not reach later labels.
		/// </summary>
		internal void DrawText(Canvas canvas, string text, float x, float y, int bkgColor = 0)
		{
			int textColor = 0;
			if (bkgColor != 0)
			{
				textColor = TextColor;
				int w1 = GetColorWeight(textColor);
				int w2 = GetColorWeight(bkgColor);
				if (w1 < 128 && w2 < 128)
				{
					_Paint.Color = Android.Graphics.Color.White;
				}
				else if (w1 >= 128 && w2 >= 128)
				{
					_Paint.Color = Android.Graphics.Color.Black;
				}
				else
				{
					textColor = 0;
				}
			}
			canvas.DrawText(text, x, y, _Paint);
			if (textColor != 0)
			{
				_Paint.Color = new Android.Graphics.Color(textColor);
			}
		}
		/// <summary>
		/// Averages the low three bytes of the packed colour, giving a brightness in the range
		/// 0–255; alpha is ignored. For example, 0xFF808080 gives (128+128+128)/3 = 128.
		/// </summary>
		private static int GetColorWeight(int c)
		{
			return ((c & 0xff) + ((c >> 8) & 0xff) + ((c >> 16) & 0xff)) / 3;
		}
		/// <summary>
		/// Enumerable.Max throws on an empty array, so callers only pass labels they have already
		/// checked to be non-empty. The result is capped by MaxLabelLen.
		/// </summary>
		internal int GetMaxLength(string[] labels)
		{
			int maxLen = System.Linq.Enumerable.Max(labels, s => s.Length);
			return Math.Min(MaxLabelLen, maxLen);
		}
		/// <summary>
		/// Restores every layout decision to its default before a new measurement pass.
		/// </summary>
		internal void Reset()
		{
			_MayBeVisible = true;
			_RestrictedLabelLen = Int32.MaxValue;
			_RotateLabels = false;
		}
		/// <summary>
		/// Measures each label exactly as it will be drawn, truncated to MaxLabelLen with "..."
		/// appended. Null or empty labels count as 0, and an empty array returns 0.
		/// </summary>
		internal float CalculateMaxWidth(string[] labels)
		{
			int maxLen = MaxLabelLen;
			return labels.Length == 0 ? 0 : labels.Max(s => !String.IsNullOrEmpty(s) ? MeasureText(s.Length <= maxLen ? s : s.Substring(0, maxLen) + "...") : 0);
		}
		internal void DrawHorizontalLabels(Canvas canvas, string[] labels, float xStart, float xStep, float y)
		{
			float textSize = TextSize;
			int maxLen = MaxLabelLen;

			if (_RotateLabels)
			{
				// rotate by -45 degrees and shift so that labels start under the axis
				float maxWidth = CalculateMaxWidth(labels);
				canvas.Save();
				// Moves the origin up by the longest label's vertical extent, maxWidth/√2, so the
				// longest rotated label ends back at y. The origin is also shifted right by
				// textSize/√2 so the rotated glyph height stays clear of the anchor.
				canvas.Translate(xStart + textSize / (float)Math.Sqrt(2), y - maxWidth / (float)Math.Sqrt(2));
				canvas.Rotate(-45);
				// In the frame rotated by -45°, a step of (s, s) with s = xStep/√2 equals a purely
				// horizontal screen move of xStep. That is why x and y both advance by this value.
				xStep /= (float)Math.Sqrt(2);
				float x = 0;
				y = 0;
				foreach (string lbl in labels)
				{
					if (!String.IsNullOrEmpty(lbl))
					{
						string txt = lbl.Length <= maxLen ? lbl : lbl.Substring(0, maxLen) + "...";
						float width = MeasureText(txt);
						// Each label is right-aligned at its anchor, so its end sits at the tick
						// and the text runs back down and to the left.
						DrawText(canvas, txt, x - width, y);
					}
					x += xStep;
					y += xStep;
				}
				canvas.Restore();
			}
			else
			{
				float lineStep = textSize + _Padding;
				float x = xStart;

				int ii = 0;
				foreach (string lbl in labels)
				{
					if (!String.IsNullOrEmpty(lbl))
					{
						string txt = lbl.Length <= maxLen ? lbl : lbl.Substring(0, maxLen) + "...";
						float width = MeasureText(txt);
						// ii counts only non-empty labels, so consecutive drawn labels alternate
						// between rows. With LabelLines 2 they sit at y and at y - (textSize +
						// padding).
						DrawText(canvas, txt, x - width / 2f, y - ((ii++) % _labelLines) * lineStep);
					}
					x += xStep;
				}
			}
		}
		internal void DrawVerticalLabels(Canvas canvas, string[] labels, float x, float yStart, float yStep, bool rightAlign)
		{
			float textSize = TextSize;
			int maxLen = MaxLabelLen;

			float y = yStart;
			foreach (var lbl in labels)
			{
				if (!String.IsNullOrEmpty(lbl))
				{
					string txt = lbl.Length <= maxLen ? lbl : lbl.Substring(0, maxLen) + "...";
					// Adding textSize/2 to y roughly centres the baseline on the row. When
					// rightAlign is set, the text ends Padding pixels left of x.
					DrawText(canvas, txt, rightAlign ? x - _Padding - MeasureText(txt) : x, y + textSize / 2f);
				}
				y += yStep;
			}
		}
		internal BaseChart _Chart;
		private bool _Visible = true, _RotateLabels;
		/// <summary>
		/// Cleared by the measuring pass when labels cannot fit. It is ANDed with the user's
		/// Visible flag and restored by Reset.
		/// </summary>
		internal bool _MayBeVisible = true;
		private Paint _Paint;
		private int _Padding, _labelLines = -1, _maxLabelLen = Int32.MaxValue, _RestrictedLabelLen = Int32.MaxValue;
	}
	public class Axis : IDisposable
	{
		/// <summary>
		/// Maps a data value to a pixel coordinate along the axis. Arrange assigns it, so it is
		/// null until Arrange has run.
		/// </summary>
		internal Func<double, double> ValueToPos;
		public Axis(Context context)
		{
			_TitlePaint = new Paint(PaintFlags.AntiAlias | PaintFlags.SubpixelText);
			_TitlePaint.Color = Android.Graphics.Color.Black;
			_TitlePaint.TextSize = Tools.ThemeHelper.GetThemeTextSizeSmall(context, 14);
		}
		~Axis()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The finalizer path only drops references; the Paint objects are disposed only on an
		/// explicit Dispose call.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_DataLabels != null)
					_DataLabels.Dispose();
				if (_TitlePaint != null)
					_TitlePaint.Dispose();
			}
			_DataLabels = null;
			_TitlePaint = null;
		}
		/// <summary>
		/// Also re-points labels that already exist at the chart, because DataLabels captures
		/// _Chart when it is first created.
		/// </summary>
		internal void Initialize(BaseChart chart, bool horizontal)
		{
			_Chart = chart;
			_Horizontal = horizontal;

			if (_DataLabels != null)
				_DataLabels._Chart = _Chart;
		}
		/// <summary>
		/// Created on first read using the current _Chart. The AxisLabels constructor reads
		/// chart.Context, so this must not be read before Initialize has supplied the chart.
		/// </summary>
		public AxisLabels DataLabels { get { return _DataLabels ?? (_DataLabels = new AxisLabels(_Chart)); } }
		public string Title
		{
			get { return _Title; }
			set
			{
				_Title = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public int TitleColor
		{
			get { return _TitleColor; }
			set
			{
				_TitleColor = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public float TitleTextSize
		{
			get { return _TitlePaint.TextSize; }
			set
			{
				_TitlePaint.TextSize = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public int LineStrokeColor
		{
			get { return _LineStrokeColor; }
			set
			{
				_LineStrokeColor = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public float LineStrokeWidth
		{
			get { return _LineStrokeWidth; }
			set
			{
				_LineStrokeWidth = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public float TickSize
		{
			get { return _TickSize; }
			set
			{
				_TickSize = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		public bool Visible
		{
			get { return _Visible; }
			set
			{
				_Visible = value;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}

		internal double Size { get { return _Max - _Min; } }
		public double Min { get { return _Min; } }
		public double Max { get { return _Max; } }
		public double Step
		{
			// An explicit step is returned only while no computed step is pending. After
			// MeasureValueLegend widens the step, the widened _CalculatedStep wins until the Step
			// setter clears it.
			get { return !double.IsNaN(_Step) && double.IsNaN(_CalculatedStep) ? _Step : CalculateValueStep(); }
			set
			{
				_Step = value;
				_CalculatedStep = Double.NaN;
				if (_Chart != null)
					_Chart.SetDirty();
			}
		}
		/// <summary>
		/// num1 is the pixel for the chart's MinValue. BarChart passes (Bottom, Top) for Y, which
		/// selects the backward mapping so that larger values sit higher on screen.
		/// </summary>
		internal void Arrange(double num1, double num2)
		{
			if (num1 < num2)
			{
				_Min = num1;
				_Max = num2;
				ValueToPos = ValueToPosForward;
			}
			else
			{
				_Min = num2;
				_Max = num1;
				ValueToPos = ValueToPosBackward;
			}
			if (_Chart.ValuesDifference == 0)
				ValueToPos = _ => (_Min + _Max) / 2;
		}
		/// <param name="chartArea">Client area of the chart control. In this context 
		/// rectangle.Width = length of X axis area. rectangle.Height = length of Y axis area.</param>
		internal float MeasureValueLegend(System.Drawing.Rectangle chartArea)
		{
			float legendLength = 0f;
			float lineHeight = 0f;
				
			// Clears the previous pass's label decisions, so only the checks below can hide,
			// rotate or stack the labels.
			DataLabels.Reset();
			if (Visible)
			{
				int padding = _DataLabels.Padding;
				float textSize = _DataLabels.TextSize;
				_CalculatedStep = Double.NaN;
				// numValuableSteps is the pixel distance between adjacent labels, Step ×
				// axisLength / ValuesDifference. For example, step 10, a 300 px axis and a range
				// of 100 give 30 px. With textSize 24 the threshold is 36, so the step doubles to
				// 20 and the gap to 60 px.
				int axisLength = (_Horizontal) ? chartArea.Width : chartArea.Height;
				double numValuableSteps = 0;
				if (_Chart.ValuesDifference > 0)
				{
					// verify that there is enough space to place one label
					if ((numValuableSteps = Step * axisLength / _Chart.ValuesDifference) < textSize * 1.5F
						&& _DataLabels.Visible)
					{
						_CalculatedStep = Step;
						do
						{
							// Stops doubling and hides labels once fewer than three steps would
							// span the value range.
							if (_Chart.ValuesDifference / _CalculatedStep < 3)
							{
								_DataLabels._MayBeVisible = false;
								break;
							}
							_CalculatedStep *= 2;
							numValuableSteps *= 2;
						} while (numValuableSteps < textSize * 1.5F);
					}
				}

				// thickness of the axis line
				lineHeight = LineStrokeWidth;

				// thickness of the axis title
				if (!String.IsNullOrEmpty(_Title))
					lineHeight += padding + TitleTextSize;

				if (_DataLabels.Visible)
				{
					float maxTextLen = GetMaxValueTextLen();
					_DataLabels.LabelLines = 1;
					if (_Horizontal)
					{
						// Widest label fits one step: one row. Fits two steps: two alternating
						// rows, which costs twice the height. Otherwise rotate by 45°, which needs
						// (width + textSize)/√2 of height; if that exceeds a third of the chart
						// height, the labels are hidden.
						if (maxTextLen <= numValuableSteps)
						{
							legendLength += textSize + padding;
						}
						else if (maxTextLen <= 2 * numValuableSteps)
						{
							_DataLabels.LabelLines++;
							legendLength += 2 * (textSize + padding);
						}
						else
						{
							float textLength = maxTextLen / m_sqrt2 + textSize / m_sqrt2;
							int axisWidth = chartArea.Height / 3;
							if (textLength > axisWidth)
							{
								_DataLabels._MayBeVisible = false;
							}
							else
							{
								_DataLabels.RotateLabels = true;
								legendLength += textLength + padding;
							}
						}
					}
					else
					{
						legendLength += maxTextLen + padding;
					}

					// can the legend fit the client area at least on one half?
					if (lineHeight + legendLength > axisLength)
					{
						_DataLabels._MayBeVisible = false;
						legendLength = 0;
					}
				}
			}
			return lineHeight + legendLength;
		}
		/// <summary>
		/// Measures the space a category axis needs, which is its line, its title and the given
		/// labels. The label rules match MeasureValueLegend, except that here too-long labels are
		/// truncated instead of hidden where possible.
		/// </summary>
		internal float MeasureLabelsLegend(string[] labels, int chartWidth, int chartHeight)
		{
			float legendLength = 0f;
			float lineHeight = 0f;

			DataLabels.Reset();
			if (Visible)
			{
				// thickness of the axis line
				lineHeight = LineStrokeWidth;
				int padding = _DataLabels.Padding;
				_CalculatedStep = Double.NaN;

				// thickness of the axis title
				if (!String.IsNullOrEmpty(_Title))
					lineHeight += padding + TitleTextSize;

				if (labels != null && labels.Length > 0)
				{
					float textSize = _DataLabels.TextSize;
					int axisLength = (_Horizontal) ? chartWidth : chartHeight;
					// Hides labels when there are too many of them for one text height each along
					// the axis.
					if (labels.Length * textSize >= axisLength)
					{
						_DataLabels._MayBeVisible = false;
					}
					if (_DataLabels.Visible)
					{
						float maxTextLen = _DataLabels.CalculateMaxWidth(labels);
						if (_Horizontal)
						{
							float numValuableSteps = (float)chartWidth / (float)labels.Length;
							_DataLabels.LabelLines = 1;
							if (maxTextLen <= numValuableSteps)
							{
								legendLength += textSize + padding;
							}
							else if (maxTextLen <= 2 * numValuableSteps)
							{
								_DataLabels.LabelLines++;
								legendLength += 2 * (textSize + padding);
							}
							else
							{
								float textLength = maxTextLen / m_sqrt2 + textSize / m_sqrt2;
								// Rotated labels are limited by both the slot width and a third of
								// the chart height, whichever is smaller.
								numValuableSteps = Math.Min(numValuableSteps, (float)(chartHeight / 3));
								if (textLength > numValuableSteps)
								{
									// labels will be cut
									float availableLen = numValuableSteps * m_sqrt2 - textSize;
									// availableLen inverts textLength = (w + textSize)/√2, giving
									// the largest width w that fits. The character count is scaled
									// by availableLen/maxTextLen, and 3 is subtracted for "...".
									// For example, 20 chars, 200 px and an available 100 px give
									// 10 − 3 = 7 characters.
									int totalLen = _DataLabels.GetMaxLength(labels);
									int lenToFit = (int)(totalLen * availableLen / maxTextLen);
									lenToFit -= 3;
									if (lenToFit < 3)
									{
										_DataLabels._MayBeVisible = false;
									}
									else
									{
										// Must precede RotateLabels = true, because this setter
										// calls Reset and would clear the rotation.
										_DataLabels.RestrictedLabelLen = lenToFit;
										maxTextLen = _DataLabels.CalculateMaxWidth(labels);
										textLength = maxTextLen / m_sqrt2 + textSize / m_sqrt2;
										_DataLabels.RotateLabels = true;
										legendLength += textLength + padding;
									}
								}
								else
								{
									_DataLabels.RotateLabels = true;
									legendLength += textLength + padding;
								}
							}
						}
						else
						{
							// vertical -> limit maximum text len if the text is too long
							int maxLen = chartWidth / 4;
							if (maxTextLen > maxLen)
							{
								int totalLen = _DataLabels.GetMaxLength(labels);
								_DataLabels.RestrictedLabelLen = (int)(totalLen * maxLen / maxTextLen);
								maxTextLen = _DataLabels.CalculateMaxWidth(labels);
							}
							legendLength += maxTextLen + padding;
						}

						// can the legend fit the client area at least on one half?
						if (lineHeight + legendLength > axisLength)
						{
							_DataLabels._MayBeVisible = false;
							legendLength = 0;
						}
					}
				}
			}
			return lineHeight + legendLength;
		}
		/// <summary>
		/// Draws a category axis along y0 between the arranged pixel bounds, with the title at the
		/// bottom of the area and the labels above the title.
		/// </summary>
		internal void DrawHorizontalLabels(Canvas canvas, string[] labels, float xStart, float xStep, float y0, float bottom, float labelsShift)
		{
			if (!Visible)
				return;

			DrawAxisLine(canvas, (float)_Min, y0, (float)_Max, y0);
			if (_TickSize > 0)
				DrawTicks(canvas, y0, xStep, xStart);

			Rectangle r = System.Drawing.Rectangle.FromLTRB((int) _Min, (int) y0, (int) _Max, (int) bottom);
			// The title's height is removed from the bottom edge so the labels are drawn above it.
			bottom -= DrawTitle(canvas, r);

			AxisLabels dataLabels = DataLabels;
			if (dataLabels.Visible && labels != null && labels.Length > 0)
				dataLabels.DrawHorizontalLabels(canvas, labels, xStart + labelsShift, xStep, bottom);
		}
		internal void DrawVerticalLabels(Canvas canvas, string[] labels, float yStart, float yStep, float x0, float left, float labelsShift)
		{
			if (!Visible)
				return;

			DrawAxisLine(canvas, x0, (float)_Min, x0, (float)_Max);
			if (_TickSize > 0)
				DrawTicks(canvas, x0, yStep, yStart);

			Rectangle r = System.Drawing.Rectangle.FromLTRB((int)left, (int)_Min, (int)x0, (int)_Max);
			// The title's width is added to the left edge so that vertical labels start to its
			// right.
			left += DrawTitle(canvas, r);

			AxisLabels dataLabels = DataLabels;
			if (dataLabels.Visible && labels != null && labels.Length > 0)
				dataLabels.DrawVerticalLabels(canvas, labels, left, yStart + labelsShift, yStep, false);
		}
		/// <summary>
		/// r is the area next to the axis. For a horizontal axis the line runs along r.Top; for a
		/// vertical one it runs along r.Right.
		/// </summary>
		internal void DrawValueLegend(Canvas canvas, System.Drawing.Rectangle r)
		{
			if (!Visible)
				return;

			// make sure that the coordinates are in the range of the axis
			double minValue = _Chart.MinValue;
			double maxValue = _Chart.MaxValue;

			AxisLabels dataLabels = DataLabels;

			double step = Step;

			// Chooses the first label value as a multiple of step at or above minValue when
			// minValue is not a multiple of step. For example, min 7 and step 5 give 7 − 2 + 5 =
			// 10, while min −7 gives −7 − (−2) = −5.
			double value = minValue - minValue % step;
			if (minValue > 0)
				value += step;

			// you can't use (ValueToPos(_firstValue + step) - ValueToPos(_firstValue)) because min can be greater than max
			float axisStep = 0;
			if (_Chart.ValuesDifference != 0)
				axisStep = (float)(step * Size / _Chart.ValuesDifference);
			// The pixel position of value 0, which DrawTicks uses to align ticks with the labelled
			// values.
			float zeroPos = (float)ValueToPos(0);

			// DrawTitle returns a title height in case of a horizontal axis, 
			// or a title width in the case of a vertical one
			float titleWidth = DrawTitle(canvas, r);

			if (_Horizontal)
			{
				float axisPos = r.Top;
				DrawAxisLine(canvas, (float)Min, axisPos, (float)Max, axisPos);
				if (_TickSize > 0)
					DrawTicks(canvas, axisPos, axisStep, zeroPos);

				if (dataLabels.Visible)
				{
					// x-axis labels
					var labels = new System.Collections.Generic.List<string>();
					for (double ii = value; ii <= maxValue; ii += step)
					{
						string lbl = _Chart.GetValueText(null, ii);
						labels.Add(lbl);
					}
					dataLabels.DrawHorizontalLabels(canvas, labels.ToArray(), (float)ValueToPos(value), axisStep, r.Bottom - titleWidth);
				}
			}
			else
			{
				int axisPos = r.Right;
				DrawAxisLine(canvas, axisPos, (float)Min, axisPos, (float)Max);
				if (_TickSize > 0)
					DrawTicks(canvas, axisPos, axisStep, zeroPos);

				if (dataLabels.Visible)
				{
					// y-axis labels
					var labels = new System.Collections.Generic.List<string>();
					for (double ii = value; ii <= maxValue; ii += step)
					{
						string lbl = _Chart.GetValueText(null, ii);
						labels.Add(lbl);
					}
					// Passes a negative step because the vertical axis is arranged backward, so
					// larger values lie at smaller y.
					dataLabels.DrawVerticalLabels(canvas, labels.ToArray(), r.Right, (float)ValueToPos(value), -axisStep, true);
				}
			}
		}
		/// <summary>
		/// Grid lines are drawn only when the chart's grid stroke width is positive and its colour
		/// is not empty. They sit at the same values as the labels.
		/// </summary>
		internal void DrawGridLines(Canvas canvas, System.Drawing.Rectangle r)
		{
			float strokeWidth = _Chart.GridStrokeWidth;
			int strokeColor = _Chart.GridStrokeColor;
			if (strokeWidth > 0 && !ColorEx.IsEmpty(strokeColor))
			{
				double step = Step;

				// make sure that the coordinates are in the range of the axis
				double minValue = _Chart.MinValue;
				double maxValue = _Chart.MaxValue;

				double first = minValue - minValue % step;
				if (minValue > 0)
					first += step;

				_Paint.SetStyle(Paint.Style.Stroke);
				_Paint.Color = new Android.Graphics.Color(strokeColor);
				_Paint.StrokeWidth = strokeWidth;
				if (_Horizontal)
				{
					for (double value = first; value <= maxValue; value += step)
					{
						float pos = (float)ValueToPos(value);
						canvas.DrawLine(pos, r.Top, pos, r.Bottom, _Paint);
					}
				}
				else
				{
					for (double value = first; value <= maxValue; value += step)
					{
						float pos = (float)ValueToPos(value);
						canvas.DrawLine(r.Left, pos, r.Right, pos, _Paint);
					}
				}
			}
		}
		/// <summary>
		/// Linear interpolation. For example, with pixels 100..400 and values 0..50, value 25 maps
		/// to 100 + 25 × 300 / 50 = 250.
		/// </summary>
		private double ValueToPosForward(double value)
		{
			return _Min + (value - _Chart.MinValue) * Size / _Chart.ValuesDifference;
		}
		private double ValueToPosBackward(double value)
		{
			return _Max - (value - _Chart.MinValue) * Size / _Chart.ValuesDifference;
		}
		private void DrawTicks(Canvas canvas, float axisPos, float step, float zeroPos)
		{
			_Paint.SetStyle(Paint.Style.Stroke);
			_Paint.Color = new Android.Graphics.Color(_LineStrokeColor);
			_Paint.StrokeWidth = _LineStrokeWidth;
			// Aligns the tick grid with zeroPos. For example, _Min 100, zeroPos 250 and step 40
			// give 150 % 40 = 30, so ticks fall at 130, 170, 210, 250 and so on.
			float first = (float)(_Min + (zeroPos - _Min) % step);
			if (_Horizontal)
			{
				for (float ii = first; ii <= _Max; ii += step)
					canvas.DrawLine(ii, axisPos - _TickSize, ii, axisPos + _TickSize, _Paint);
			}
			else
			{
				for (float ii = first; ii <= _Max; ii += step)
					canvas.DrawLine(axisPos - _TickSize, ii, axisPos + _TickSize, ii, _Paint);
			}
		}
		/// <summary>
		/// Returns the space the title consumed, which is its text size plus padding, or 0 when
		/// there is no title.
		/// </summary>
		private float DrawTitle(Canvas canvas, System.Drawing.Rectangle legendRect)
		{
			if (!String.IsNullOrEmpty(_Title))
			{
				_TitlePaint.Color = new Android.Graphics.Color(_TitleColor);
				int padding = _DataLabels.Padding;
				if (_Horizontal)
				{
					float titleLen = _TitlePaint.MeasureText(_Title);
					// Centred horizontally in the rectangle, with its baseline on the rectangle's
					// bottom edge.
					canvas.DrawText(_Title, (legendRect.Left) + (legendRect.Width - titleLen) / 2, (float)legendRect.Bottom, _TitlePaint);
				}
				else
				{
					float titleLen = _TitlePaint.MeasureText(_Title);
					canvas.Save();
					canvas.Rotate(-90);
					// With the canvas turned −90 degrees, rotated x is the negated screen y. This
					// centres the title vertically, reading bottom to top, with its glyphs starting
					// at legendRect.Left.
					canvas.DrawText(_Title, -titleLen - legendRect.Top - (legendRect.Height - titleLen) / 2, (float)legendRect.Left + _TitlePaint.TextSize, _TitlePaint);
					canvas.Restore();
				}
				return TitleTextSize + padding;
			}
			return 0f;
		}
		/// <summary>
		/// Uses the power of ten not above the range, then refines it by the ratio. For example, a
		/// range of 250 gives 100 with a ratio of 2.5, so the step becomes 50; a range of 1000
		/// gives ratio 1, so the step becomes 100.
		/// </summary>
		private double CalculateValueStep()
		{
			// calculate the step when Step == Double.NaN
			if (double.IsNaN(_CalculatedStep))
			{
				double diff = _Chart.MaxValue - _Chart.MinValue;
				_CalculatedStep = Math.Pow(10.0, Math.Floor(Math.Log10(diff)));
				double div = diff / _CalculatedStep;
				if (div <= 3.0)
				{
					if (div <= 1.0)
						_CalculatedStep /= 10.0;
					else if (div <= 2.0)
						_CalculatedStep /= 5.0;
					else
						_CalculatedStep /= 2.0;
				}
				else if (div > 20)
				{
					_CalculatedStep *= 2;
				}
			}
			return _CalculatedStep;
		}
		/// <summary>
		/// Estimates the widest value label from the step-rounded minimum and maximum only.
		/// </summary>
		private float GetMaxValueTextLen()
		{
			double minValue = _Chart.MinValue;
			double maxValue = _Chart.MaxValue;

			// make sure that the coordinates are in the range of the axis
			AxisLabels dataLabels = DataLabels;
			double step = Step;
			double value = minValue - minValue % step;
			string min = _Chart.GetValueText(null, value);
			float minLen = dataLabels.MeasureText(min);
			value = maxValue - maxValue % step;
			string max = _Chart.GetValueText(null, value);
			float maxLen = dataLabels.MeasureText(max);
			return Math.Max(minLen, maxLen);
		}
		private void DrawAxisLine(Canvas canvas, float x0, float y0, float x1, float y1)
		{
			_Paint.SetStyle(Paint.Style.Stroke);
			_Paint.Color = new Android.Graphics.Color(_LineStrokeColor);
			_Paint.StrokeWidth = _LineStrokeWidth;
			canvas.DrawLine(x0, y0, x1, y1, _Paint);
		}
#region Data
		internal BaseChart _Chart;
		private AxisLabels _DataLabels;
		private bool _Horizontal;
		private Paint _TitlePaint;
		private double _Min, _Max;
		private const float m_sqrt2 = 1.41421356237f;
		private double _Step = Double.NaN, _CalculatedStep = Double.NaN;
		private string _Title;
		private int _TitleColor = -16777216;// Android.Graphics.Color.Black;
		private int _LineStrokeColor = -16777216;// Android.Graphics.Color.Black;
		private float _LineStrokeWidth = 1;
		private float _TickSize = 2;
		private bool _Visible = true;
		private Paint _Paint = new Paint();
#endregion // Data
	}
}
