/*
 * Hosts a chart inside a ViewGroup that owns one full-size ContentView child; that child's OnDraw
 * fills the background and calls RedrawChart, so all chart drawing happens in the child's draw
 * pass. Setters that change data or look call SetDirty, which lets a subclass drop its per-item
 * child views through ClearChildren and then invalidates the content view. Each RedrawChart pass
 * recomputes the series length and value range, draws the centred title, and hands the remaining
 * rectangle to the virtual DrawChart. Taps on item children or on the chart itself go through
 * OnItemClick, which keeps at most one selected view and raises Clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Runtime;

using RectangleD = System.Drawing.RectangleF;
using PointD = System.Drawing.PointF;
using Color = Android.Graphics.Color;

namespace Renvaren.Controls.Charts
{
	/**
	 * \brief Common chart.
	 */
	public class BaseChart : ViewGroup
	{
		#region private fields

		private DataSeriesCollection _DataSeries;
		private LabelSeries _LabelSeries;

		private ContentView _ContentView;
		private Paint _Paint;
		private Paint _TitlePaint;

		private Axis _AxisX;
		private Axis _AxisY;

		private Legend _Legend;

		/// <summary>
		/// Span between the effective maximum and minimum, recomputed by InitSeries on each redraw;
		/// zero when the minimum exceeds the maximum.
		/// </summary>
		private double _ValuesDifference;
		/// <summary>
		/// Count of the longest series, found in InitSeries; used as the number of categories.
		/// </summary>
		private int _SeriesLength;
		private IEnumerable _DataSource;
		private bool _AllowSelection;
		private Func<double, string> _ValueFormatter;

		private string _Title;

		/// <summary>
		/// Effective bounds used for drawing. The user-set bounds are kept separately in _MinValue
		/// and _MaxValue, where NaN means derive the bound from the data.
		/// </summary>
		private double _MinChartValue = double.NaN;
		private double _MaxChartValue = double.NaN;
		/// <summary>
		/// The currently selected item view, or null. It is cleared on every redraw because the
		/// item children are rebuilt then.
		/// </summary>
		private View _SelectedView;
		private int _SelectionColor = Color.Blue;
		private int _Padding = 20;

		private double _MinValue = double.NaN;
		private double _MaxValue = double.NaN;
		private int _TitlePadding = 8;
		private int _GridStrokeColor = 0x40000000;
		private float _GridStrokeWidth;
		#endregion

		#region constructors
		/**
		 * \brief Creates a new chart.
		 * 
		 * \param context \c Context the chart belongs to.
		 */
		public BaseChart(Context context)
			: base(context)
		{
			// Clickable makes the chart accept the touch gesture, so an Up on empty chart area
			// reaches OnTouchEvent and clears the selection.
			Clickable = true;

			_Paint = new Paint { Color = Color.White };
			_Paint.SetStyle(Paint.Style.Fill);
			// The title size is 16 scaled pixels converted to pixels, so it follows the user's
			// font scale setting.
			_TitlePaint = new Paint(PaintFlags.FakeBoldText | PaintFlags.AntiAlias) { Color = Color.Black, TextSize = 16 * context.Resources.DisplayMetrics.ScaledDensity };

			// The content view must exist before DataSeriesCollection is assigned, because that
			// setter calls SetDirty, which invalidates _ContentView.
			_ContentView = new ContentView(context, this);
			this.DataSeriesCollection = new DataSeriesCollection();

			AddView(_ContentView);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Subclass item views are removed before the content view is removed and disposed.
				// The fields are nulled even when not disposing.
				ClearChildren();
				if (_ContentView != null)
				{
					RemoveView(_ContentView);
					_ContentView.Dispose();
				}
				if (_AxisX != null) _AxisX.Dispose();
				if (_AxisY != null) _AxisY.Dispose();
				if (_Legend != null) _Legend.Dispose();
				if (_Paint != null) _Paint.Dispose();
				if (_TitlePaint != null) _TitlePaint.Dispose();
			}
			_ContentView = null;
			_AxisX = _AxisY = null;
			_Legend = null;
			_Paint = null;
			_TitlePaint = null;
			base.Dispose(disposing);
		}


		#endregion

		#region properties
		/**
		 * \brief The data series displayed by the chart.
		 */
		public DataSeriesCollection DataSeriesCollection
		{
			get
			{
				return _DataSeries;
			}
			set
			{
				if (_DataSeries != null)
				{
					// Unsubscribing the old collection keeps its later changes from resetting this
					// chart.
					_DataSeries.Changed -= OnSeriesChanged;
				}
				_DataSeries = value;
				// The value must not be null, since the subscription dereferences it.
				_DataSeries.Changed += OnSeriesChanged;
				SetDirty();
			}
		}
		/**
		 * \brief The series providing the category labels.
		 */
		public LabelSeries LabelSeries
		{
			get
			{
				return _LabelSeries;
			}
			set
			{
				_LabelSeries = value;
				SetDirty();
			}
		}
		/**
		 * \brief The horizontal axis.
		 */
		public Axis AxisX
		{
			get
			{
				return _AxisX;
			}
			set
			{
				_AxisX = value;
				// Unlike most setters, the axis and legend setters do not call SetDirty. The flag
				// passed to Initialize is true for X and false for Y.
				_AxisX.Initialize(this, true);
			}
		}
		/**
		 * \brief The vertical axis.
		 */
		public Axis AxisY
		{
			get
			{
				return _AxisY;
			}
			set
			{
				_AxisY = value;
				_AxisY.Initialize(this, false);
			}
		}
		/**
		 * \brief The chart legend.
		 */
		public Legend Legend
		{
			get
			{
				return _Legend;
			}
			set
			{
				_Legend = value;
				_Legend.Initialize(this);
			}
		}
		/**
		 * \brief The data source used by series without their own data source.
		 */
		public IEnumerable DataSource
		{
			get
			{
				return _DataSource;
			}
			set
			{
				_DataSource = value;
				// Pushes the new source to every series and to the label series as their implicit
				// source, then redraws.
				ResetDataSource();
			}
		}
		/**
		 * \brief Determines if items can be selected.
		 */
		public bool AllowSelection
		{
			get
			{
				return _AllowSelection;
			}
			set
			{
				if (value != _AllowSelection)
				{
					_AllowSelection = value;
					SetDirty();
				}
			}
		}
		/**
		 * \brief The color of the selected item's frame.
		 */
		public int SelectionColor
		{
			get
			{
				return _SelectionColor;
			}
			set
			{
				_SelectionColor = value;
				// Uses Invalidate rather than SetDirty, since the color is read only when a
				// selected item draws its frame.
				this.Invalidate();
			}
		}
		/**
		 * \brief The space around the chart.
		 */
		public int Padding
		{
			get
			{
				return _Padding;
			}
			set
			{
				_Padding = value;
				SetDirty();
			}
		}
		/**
		 * \brief The minimum value of the chart. NaN means computed from the data.
		 */
		public double MinValue
		{
			get
			{
				return _MinChartValue;
			}
			set
			{
				// Writes both the user bound and the effective bound. The getter returns the
				// effective bound, so with NaN set it reports the value derived from the data
				// after a redraw.
				_MinValue = _MinChartValue = value;
				SetDirty();
			}
		}
		/**
		 * \brief The maximum value of the chart. NaN means computed from the data.
		 */
		public double MaxValue
		{
			get
			{
				return _MaxChartValue;
			}
			set
			{
				_MaxValue = _MaxChartValue = value;
				SetDirty();
			}
		}

		internal double ValuesDifference
		{
			get
			{
				return _ValuesDifference;
			}
		}

		protected int SeriesLength
		{
			get
			{
				return _SeriesLength;
			}
		}

		protected string[] ChartLabels
		{
			get
			{
				// Null when no label series is set.
				return _LabelSeries == null ? null : _LabelSeries.Labels;
			}
		}
		/**
		 * \brief Formats the displayed values.
		 */
		public Func<double, string> ValueFormatter
		{
			get
			{
				return _ValueFormatter;
			}
			set
			{
				if (value != _ValueFormatter)
				{
					_ValueFormatter = value;
					SetDirty();
				}
			}
		}
		/**
		 * \brief The chart title.
		 */
		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
				SetDirty();
			}
		}
		/**
		 * \brief The text size of the title.
		 */
		public float TitleTextSize
		{
			get
			{
				// The size is in pixels; only the constructor's default is density-scaled.
				return _TitlePaint.TextSize;
			}
			set
			{
				_TitlePaint.TextSize = value;
				SetDirty();
			}
		}
		/**
		 * \brief The color of the title.
		 */
		public int TitleColor
		{
			get
			{
				return (int)_TitlePaint.Color;
			}
			set
			{
				_TitlePaint.Color = new Color(value);
				SetDirty();
			}
		}
		/**
		 * \brief The space below the title.
		 */
		public int TitlePadding
		{
			get
			{
				return _TitlePadding;
			}
			set
			{
				_TitlePadding = value;
				SetDirty();
			}
		}
		/**
		 * \brief The background color of the chart.
		 */
		public int BackgroundColor
		{
			get
			{
				return (int)_Paint.Color;
			}
			set
			{
				_Paint.Color = new Color(value);
				SetDirty();
			}
		}
		/**
		 * \brief The width of the grid lines.
		 */
		public float GridStrokeWidth
		{
			get
			{
				return _GridStrokeWidth;
			}
			set
			{
				_GridStrokeWidth = value;
				SetDirty();
			}
		}
		/**
		 * \brief The color of the grid lines.
		 */
		public int GridStrokeColor
		{
			get
			{
				return _GridStrokeColor;
			}
			set
			{
				_GridStrokeColor = value;
				SetDirty();
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Hook with no behaviour here; subclasses remove the item views they added during drawing.
		/// </summary>
		internal virtual void ClearChildren()
		{
		}

		/**
		 * \brief Runs a complete redrawing of the chart.
		 */
		public void SetDirty()
		{
			// Children are cleared before invalidating, so the next draw can add a fresh set
			// without duplicates.
			ClearChildren();
			_ContentView.Invalidate();
		}

		protected virtual void DrawChart(Canvas canvas, Paint paint, Rectangle chartRect)
		{
		}

		internal void RedrawChart(Canvas canvas, Paint paint)
		{
			// The selected view is dropped because subclasses rebuild their item children during
			// this pass.
			_SelectedView = null;
			// With no series, InitSeries is skipped, so SeriesLength and the effective bounds keep
			// the values from the last pass that had series.
			if (_DataSeries.Count > 0)
			{
				InitSeries();
			}

			// Example: a 400×300 view with padding 20 gives the rectangle (20,20)-(380,280), which
			// is 360×260.
			Rectangle rect = Rectangle.FromLTRB(_Padding, _Padding, this.Width - _Padding, this.Height - _Padding);
			// The title is drawn only if it fits in the height; its baseline sits TextSize below
			// the top. With TextSize 32 and TitlePadding 8, the rectangle moves down 40 and
			// shrinks to 220 high.
			if (!string.IsNullOrEmpty(_Title) && rect.Height >= _TitlePaint.TextSize)
			{
				float w = _TitlePaint.MeasureText(_Title);
				canvas.DrawText(_Title, rect.Left + (rect.Width - w) / 2, rect.Top + _TitlePaint.TextSize, _TitlePaint);
				int titleHeight = (int)_TitlePaint.TextSize + _TitlePadding;
				rect.Y += titleHeight;
				rect.Height -= titleHeight;
			}
			// DrawChart is skipped when padding and title leave no area.
			if (rect.Width > 0 && rect.Height > 0)
			{
				DrawChart(canvas, paint, rect);
			}
		}

		/// <summary>
		/// Calls Reset even when the legend is hidden, then measures the items and centres the
		/// legend horizontally at the top of r. Returns the height consumed, or 0 when the legend
		/// is missing, hidden or larger than r.
		/// </summary>
		private int DrawLegend(Canvas canvas, Rectangle r, Legend.LegendItem[] items)
		{
			var legend = this.Legend;
			if (legend != null)
			{
				legend.Reset();
				if (legend.Visible)
				{
					int w, h;
					legend.Measure(items, r, out w, out h);
					if (legend.Visible && w <= r.Width && h <= r.Height)
					{
						int x = r.Left + (r.Width - w) / 2;
						int y = r.Top;
						var rect = new Rectangle(x, y, w, h);
						legend.DrawLegend(canvas, items, rect);
						return h;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Builds one item per label, coloured from the palette by position.
		/// </summary>
		protected int DrawLegend(Canvas canvas, Rectangle r, IList<string> labels)
		{
			int l = labels.Count;
			var items = new Legend.LegendItem[l];
			for (int i = 0; i < l; i++)
			{
				items[i] = new Legend.LegendItem(labels[i], (int)GetDefaultColor(i));
			}
			return DrawLegend(canvas, r, items);
		}

		protected int DrawLegend(Canvas canvas, Rectangle r)
		{
			if (_Legend != null && _Legend.Visible)
			{
				var series = this.DataSeriesCollection;
				var l = series.Count;
				var items = new Legend.LegendItem[l];
				for (int i = 0; i < l; i++)
				{
					var s = series[i];
					// A series colour is used only when its alpha byte is non-zero; otherwise the
					// palette colour for that index is used.
					var item = new Legend.LegendItem(s.Title, !s.Color.IsEmpty() ? s.Color : (int)GetDefaultColor(i));
					items[i] = item;
				}
				return DrawLegend(canvas, r, items);
			}
			return 0;
		}


		void OnSeriesChanged(object sender, EventArgs e)
		{
			// Ignores events from collections other than the attached one.
			if (sender == _DataSeries)
			{
				ResetDataSource();
			}
		}

		private void ResetDataSource()
		{
			if (_DataSeries != null)
			{
				foreach (var s in _DataSeries)
				{
					s.SetImplicitDataSource(_DataSource);
				}
			}
			if (_LabelSeries != null)
			{
				_LabelSeries.SetImplicitDataSource(_DataSource);
			}
			SetDirty();
		}
		private void InitSeries()
		{
			_SeriesLength = 0;
			// Both bounds start at 0, so zero always lies inside the derived range: values 5..12
			// give 0..12, and values -3..4 give -3..4.
			double minValue = 0.0, maxValue = 0.0;

			if (_LabelSeries != null)
			{
				_LabelSeries.SetImplicitDataSource(_DataSource);
			}
			if (_DataSeries != null)
			{
				int i = 0;
				foreach (var s in this.DataSeriesCollection)
				{
					s.SetImplicitDataSource(_DataSource);

					// Assigns each series its palette colour by position on every pass.
					s._DefaultColor = (int)GetDefaultColor(i);
					if (s.Count > _SeriesLength)
					{
						_SeriesLength = s.Count;
					}
					double min = s.Minimum;
					double max = s.Maximum;
					// NaN from a series' Minimum or Maximum is skipped.
					if (!double.IsNaN(min) && min < minValue)
					{
						minValue = min;
					}
					if (!double.IsNaN(max) && max > maxValue)
					{
						maxValue = max;
					}
					i++;
				}
			}
			// Each side independently uses the explicit bound when one is set.
			_MinChartValue = double.IsNaN(_MinValue) ? minValue : _MinValue;
			_MaxChartValue = double.IsNaN(_MaxValue) ? maxValue : _MaxValue;

			_ValuesDifference = _MinChartValue > _MaxChartValue ? 0 : _MaxChartValue - _MinChartValue;
		}

		public event EventHandler<ChartItemEventArgs> Clicked;

		protected virtual void OnClicked(ChartItemEventArgs args)
		{
			if (Clicked != null)
				Clicked(this, args);
		}

		protected internal void OnItemClick(View selView, ChartItemEventArgs args)
		{
			// A repeated tap on the same view leaves the selection unchanged, while a null view
			// clears it. Clicked is raised in every case.
			if (selView != this._SelectedView)
			{
				if (this._SelectedView != null)
				{
					this._SelectedView.Selected = false;
					this._SelectedView.Invalidate();
				}
				this._SelectedView = selView;
				if (this._SelectedView != null)
				{
					this._SelectedView.Selected = true;
					this._SelectedView.Invalidate();
				}
			}
			OnClicked(args);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up)
			{
				// A tap outside any item reports series index -1, a null series and item index -1,
				// and clears the selection.
				var args = new ChartItemEventArgs(-1, null, -1);
				args.MousePosition = new PointD(e.GetX(), e.GetY());
				OnItemClick(null, args);
				return true;
			}
			return base.OnTouchEvent(e);
		}

		internal string GetValueText(DataSeries series, double val)
		{
			// A series formatter takes precedence over the chart formatter. Without either,
			// double.ToString uses the current culture.
			var f = (series == null || series.ValueFormatter == null) ? _ValueFormatter : series.ValueFormatter;
			return f == null ? val.ToString() : f(val);
		}

		private static byte ApplyCoef(int colorVal, int coef)
		{
			colorVal &= 0xff;
			return coef <= 0 ? (byte)colorVal : (byte)(colorVal * (coef - 1) / coef);
		}
		#endregion

		#region internal new methods

		/**
		 * \brief Layouts the child elements.
		 * 
		 * \param changed If true layouting is changed.
		 * \param l Left coordinate of view rectangle.
		 * \param t Top coordinate of view rectangle.
		 * \param r Right coordinate of view rectangle.
		 * \param b Bottom coordinate of view rectangle.
		 */
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (changed)
			{
				// The content view fills the chart in local coordinates. Item children are not
				// laid out here, because DrawChart positions them as it draws them.
				_ContentView.Layout(0, 0, r - l, b - t);
				SetDirty();
			}
		}

		#endregion

		/// <summary>
		/// RGB values without an alpha byte; GetDefaultColor adds full opacity.
		/// </summary>
		internal static int[] DefaultColors = new int[]
		{
			0x5050FF, 0x10FF10, 0xFF2020, 0x10FFFF, 0xFF10FF,
			0xFFFF10,	0xFF8000, 0x0080FF, 0x80FF00, 0x8000FF,
			0x00FF80, 0xFF0080, 0xFF8080, 0x80FF80, 0x8080FF,
		};
		internal static Color GetDefaultColor(int index)
		{
			int length = DefaultColors.Length;
			// Indices wrap around the palette; with 15 entries, index 16 gives entry 1.
			int colorIndex = index % length;
			int color = DefaultColors[colorIndex] | unchecked((int)0xff000000);
			return new Color(color);
		}

		#region private classes

		private class ContentView : View
		{
			private BaseChart _Chart;
			private Paint _Paint;

			/**
			 * \brief Creates a new content view for the specified chart.
			 * 
			 * \param context \c Context the view belongs to.
			 * \param chart The parent chart.
			 */
			public ContentView(Context context, BaseChart chart)
				: base(context)
			{
				_Chart = chart;
				_Paint = new Paint();
				_Paint.AntiAlias = true;
				_Paint.StrokeCap = Paint.Cap.Round;
				_Paint.StrokeJoin = Paint.Join.Round;

				// Enables the view's drawing cache.
				DrawingCacheEnabled = true;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && _Paint != null)
				{
					_Paint.Dispose();
				}
				_Paint = null;
				base.Dispose(disposing);
			}

			protected override void OnDraw(Canvas canvas)
			{
				base.OnDraw(canvas);

				// Fills the whole view with the chart's background paint before any chart content
				// is drawn.
				canvas.DrawRect(0, 0, Width, Height, _Chart._Paint);

				// The color and style are reset on each pass because this Paint is shared with
				// DrawBar and with every item child, and those change it.
				_Paint.Color = Color.Black;
				_Paint.SetStyle(Paint.Style.Stroke);

				_Chart.RedrawChart(canvas, _Paint);
			}
		}

		#endregion
	}
}
