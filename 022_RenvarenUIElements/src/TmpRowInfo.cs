/*
 * Holds per-row layout data for a list view: a row's index with device and logical positions, and
 * a cached template size for one row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.UIElements;

namespace Renvaren.UIElements
{
	internal struct RowInfo
	{
		public int Index;
		public int DevPosition;
		public int LogPosition;

		public RowInfo(int index, int y, int logY)
		{
			this.Index = index;
			this.DevPosition = y;
			this.LogPosition = logY;
		}
	}

	internal struct TmpRowInfo
	{
		public Size RealTemplateSize;
		public int RowIndex;

		public TmpRowInfo(int i)
		{
			RealTemplateSize = Size.Empty;
			RowIndex = i;
		}
		public bool IsValid { get { return (RealTemplateSize.Height > 0); } }
		/// <summary>
		/// Zeroing the height makes IsValid false and forces the next lookup to recompute.
		/// </summary>
		public void Reset() { RealTemplateSize.Height = 0; }

		/// <summary>
		/// Recomputes when another row is requested or the cached height is not positive, otherwise
		/// returns the cached size.
		/// </summary>
		public Size GetRealTemplateSize(Graphics gx, UIListView view, int iIndex)
		{
			if (RowIndex != iIndex || RealTemplateSize.Height <= 0)
			{
				CalculateRowSize(gx, ref RealTemplateSize, view, iIndex, null);
				RowIndex = iIndex;
			}
			return RealTemplateSize;
		}

		public bool CalculateRowSize(Graphics gx, ref Size realSize, UIListView view, int iIndex, UIControl tmp)
		{
			return false;
		}
	}
}
