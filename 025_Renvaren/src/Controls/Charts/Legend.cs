/*
 * Lays out and draws the chart legend as a grid of gradient color boxes, each with a name, filled
 * column by column. Measure must run before DrawLegend. It sets the column width and the column
 * and row counts, and can cap name length in characters or hide the legend through _CalcVisible.
 * Every setter calls _Chart.SetDirty, so Initialize has to supply the chart before any property is
 * set. The two Paint objects belong to the legend and are released in Dispose.
 */
using System;
using System.Linq;
using System.Drawing;

using Android.Graphics;
using Android.Content;

using Color = Android.Graphics.Color;

namespace Renvaren.Controls.Charts
{
	public class Legend : IDisposable
	{
		public Legend(Context context)
		{
			_Paint = new Paint(PaintFlags.AntiAlias);
			_Paint.Color = Color.Black;
			// Text is scaled to 12/14 of the theme's small text size.
			_Paint.TextSize = Tools.ThemeHelper.GetThemeTextSizeSmall(context, 14) * 12 / 14;

			_BoxPaint = new Paint();
			_BoxPaint.StrokeWidth = 1;
		}

		#region IDisposable Members

		~Legend()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The Paints are disposed only on an explicit Dispose; the finalizer just drops the
			// references.
			if (disposing)
			{
				if (_Paint != null) _Paint.Dispose();
				if (_BoxPaint != null) _BoxPaint.Dispose();
			}
			_Paint = null;
			_BoxPaint = null;
		}

		#endregion

		public bool Visible
		{
			// The legend shows only when the user allows it and the last Measure did not hide it.
			get { return _Visible && _CalcVisible; }
			set { _Visible = value; _Chart.SetDirty(); }
		}

		public int Padding
		{
			get { return _Padding; }
			set { _Padding = value; _Chart.SetDirty(); }
		}

		public int BoxSize
		{
			get { return _BoxSize; }
			set { _BoxSize = value; _Chart.SetDirty(); }
		}

		public int TextColor
		{
			get { return (int)_Paint.Color; }
			set { _Paint.Color = new Android.Graphics.Color(value); _Chart .SetDirty(); }
		}

		public float TextSize
		{
			get { return _Paint.TextSize; }
			set { _Paint.TextSize = value; _Chart.SetDirty(); }
		}

		public int MaxNameLen
		{
			// The effective cap is the smaller of the user's limit and the one Measure computed.
			get { return Math.Min(_MaxNameLen, _CalcMaxNameLen); }
			set { _MaxNameLen = value; _Chart.SetDirty(); }
		}

		internal void Initialize(BaseChart chart)
		{
			_Chart = chart;
		}

		internal class LegendItem
		{
			public LegendItem(string name, int color)
			{
				Name = name == null ? string.Empty : name;
				Color = color;
			}

			public string Name { get; private set; }
			public int Color { get; set; }
		}

		internal void Measure(LegendItem[] items, Rectangle r, out int width, out int height)
		{
			Reset();
						
			// Row height is the larger of the box size and the text size.
			int h = _BoxSize < TextSize ? (int)TextSize : _BoxSize;
			float maxWidth = CalcMaxWidth(items);
			if (maxWidth <= 0)
			{
				width = height = 0;
				_CalcVisible = false;
				return;
			}

			// With padding 8, box 10 and a widest name of 100 px, a column is 126 px, and a 400 px
			// rect holds (400-8)/126 = 3 columns.
			_ColumnWidth = 2 * _Padding + _BoxSize + (int)maxWidth;
			_nColumns = (r.Width - _Padding) / _ColumnWidth;
			if (_nColumns > items.Length)
			{
				_nColumns = items.Length;
				_nRows = 1;
			}
			else
			{
				// Zero columns means even one name does not fit. One full-width column is used
				// with a shorter character cap, and the legend is hidden if fewer than 2
				// characters remain.
				if (_nColumns == 0)
				{
					_nColumns = 1;
					_ColumnWidth = r.Width - _Padding;
					int maxNameLen = CalcMaxNameLength(items, maxWidth);
					if (maxNameLen < 2)
					{
						width = height = 0;
						_CalcVisible = false;
						return;
					}
					_CalcMaxNameLen = maxNameLen;
				}
				// This is ceiling division: 7 items in 3 columns need 3 rows.
				_nRows = (items.Length + _nColumns - 1) / _nColumns;
			}
			width = _Padding + _nColumns * _ColumnWidth;
			height = _nRows * (_Padding + h);
						
			// The legend may use at most half the rect height. More, narrower columns are added,
			// with names shortened to match, until it fits or names drop below 2 characters.
			while (height > r.Height / 2)
			{
				_nColumns++;
				_ColumnWidth = r.Width / _nColumns - _Padding;
				_nRows = (items.Length + _nColumns - 1) / _nColumns;
				int maxNameLen = CalcMaxNameLength(items, maxWidth);
				if (maxNameLen < 2)
				{
					width = height = 0;
					_CalcVisible = false;
					return;
				}
				_CalcMaxNameLen = maxNameLen;

				width = _Padding + _nColumns * _ColumnWidth;
				height = _nRows * (_Padding + h);
			}
		}

		private int CalcMaxNameLength(LegendItem[] items, float maxWidth)
		{
			float maxLen = Math.Min(_MaxNameLen, items.Max(item => item.Name == null ? 0 : item.Name.Length));
			// The character count is scaled by available text width over widest name width. With
			// 20 characters, 100 px free and a widest name of 200 px, the cap is 10.
			return (int)(maxLen * ((_ColumnWidth - _BoxSize - 2 * _Padding) / maxWidth));
		}

		internal void DrawLegend(Canvas canvas, LegendItem[] items, Rectangle rect)
		{
			int row = 0;
			int maxName = MaxNameLen;
			int h = _BoxSize < TextSize ? (int)TextSize : _BoxSize;
			// These offsets centre the text and the box vertically inside a row of height h.
			int offsetBox = (h - (int)TextSize) / 2;
			int offset = (h - _BoxSize) / 2;

			int left = rect.Left + _Padding;
			int top = rect.Top;

			foreach (LegendItem item in items)
			{
				Color color = new Color(item.Color);
				// Keeps alpha and halves each RGB channel. Masking with 0x7F7F7F after the shift
				// stops bits spilling into the next channel.
				Color color2 = new Color((((int)color) & unchecked((int)0xFF000000)) | ((((int)color) >> 1) & 0x007F7F7F));

				_BoxPaint.SetStyle(Paint.Style.Fill);
				using (Android.Graphics.Rect r = new Android.Graphics.Rect(left, top + offset, left + _BoxSize, top + offset + _BoxSize))
				{
					using (LinearGradient gradient = new LinearGradient(0, 0, _BoxSize, _BoxSize, color2, color, Shader.TileMode.Clamp))
					{
						_BoxPaint.SetShader(gradient);
						canvas.DrawRect(r, _BoxPaint);
						// The shader is cleared so the outline pass uses the flat darker color.
						_BoxPaint.SetShader(null);
					}
					_BoxPaint.SetStyle(Paint.Style.Stroke);
					_BoxPaint.Color = color2;
					canvas.DrawRect(r, _BoxPaint);
				}

				string txt = item.Name;
				// Names at or over the cap keep maxName-1 characters plus "..". With a cap of 10,
				// "Temperature" becomes "Temperatu..".
				if (txt.Length >= maxName)
					txt = item.Name.Substring(0, maxName - 1) + "..";

				// DrawText's y is the baseline, so TextSize is added to the row top.
				canvas.DrawText(txt, left + _BoxSize + Padding, top + offsetBox + TextSize, _Paint);
				top += _Padding + h;
				// After _nRows items, drawing moves to the next column and back to the top.
				if (++row == _nRows)
				{
					row = 0;
					left += _ColumnWidth;
					top = rect.Top;
				}
			}
		}

		internal void Reset()
		{
			// Clears the restrictions from the previous Measure before a new one.
			_CalcMaxNameLen = int.MaxValue;
			_CalcVisible = true;
		}

		private float CalcMaxWidth(LegendItem[] items)
		{
			float maxWidth = 0;
			foreach (LegendItem item in items)
			{
				if (string.IsNullOrEmpty(item.Name))
					continue;
				// Empty names are skipped, so a set of only empty names yields 0 and Measure hides
				// the legend.
				string name = (item.Name.Length <= _MaxNameLen) ? item.Name : item.Name.Substring(0, _MaxNameLen);
				float width = _Paint.MeasureText(name);
				if (width > maxWidth)
					maxWidth = width;
			}
			return maxWidth;
		}

		BaseChart _Chart;
		Paint _Paint;
		Paint _BoxPaint;
		int _nColumns = 1;
		/// <summary>
		/// Until Measure runs, DrawLegend puts every item in a single column.
		/// </summary>
		int _nRows = int.MaxValue;
		int _ColumnWidth;

		internal bool _Visible = true;
		bool _CalcVisible = true;
		int _Padding = 8;
		int _BoxSize = 10;
		int _MaxNameLen = 50;
		int _CalcMaxNameLen = int.MaxValue;

	}
}
