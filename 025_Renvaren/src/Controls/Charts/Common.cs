/*
 * Holds event data for chart item taps and an int colour test used when picking series colours.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Java.Text;

using RectangleD = System.Drawing.RectangleF;
using PointD = System.Drawing.PointF;

namespace Renvaren.Controls.Charts
{
	public class ChartItemEventArgs : EventArgs
	{
		/// <summary>
		/// BaseChart uses index -1 and a null series for taps outside any item.
		/// </summary>
		internal ChartItemEventArgs(int seriesIndex, DataSeries serie, int index)
		{
			this.SeriesIndex = seriesIndex;
			this.Series = serie;
			this.Index = index;
		}
		public int SeriesIndex { get; set; }
		public DataSeries Series { get; private set; }
		public int Index { get; private set; }
		public PointD MousePosition { get; internal set; }
	}

	static class ColorEx
	{
		/// <summary>
		/// Determines whether highest order byte is 0
		/// </summary>
		public static bool IsEmpty(this int color)
		{
			// For example, 0x00FF0000 counts as empty, while any non-zero alpha does not.
			return (color & 0xff000000) == 0;
		}
	}
}
