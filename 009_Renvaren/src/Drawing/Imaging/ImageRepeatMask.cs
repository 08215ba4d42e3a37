using System;
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Splits one axis of an image into a head, a repeated block and a tail, so the image can be
	/// drawn into a longer or shorter view: the head is drawn at the view start, the tail at the
	/// view end and the block is repeated in between. Everything is cut to the clip range.
	/// </summary>
	internal struct ImageRepeatMask
	{
		// Head and tail keep their image size; the block section holds one block and its
		// repetition runs from BlockStart (unclipped, gives the tile phase) over the clipped range
		// [BlockFrom, BlockTo).
		private ImageRepeatSection m_head;
		private ImageRepeatSection m_tail;
		private ImageRepeatSection m_block;
		private int m_blockStart;
		private int m_blockFrom;
		private int m_blockTo;

		/// <param name="viewStart">Start of the view on this axis.</param>
		/// <param name="viewEnd">End of the view (exclusive).</param>
		/// <param name="clipStart">Start of the visible range.</param>
		/// <param name="clipEnd">End of the visible range (exclusive).</param>
		/// <param name="repeatCenter">Centre of the repeated block in the image.</param>
		/// <param name="repeatBlockSize">Length of the repeated block.</param>
		/// <param name="imageSize">Length of the image on this axis.</param>
		public ImageRepeatMask(int viewStart, int viewEnd, int clipStart, int clipEnd, int repeatCenter, int repeatBlockSize, int imageSize)
		{
			int block = Math.Max(1, Math.Min(repeatBlockSize, imageSize));
			int blockPos = Math.Max(0, Math.Min(imageSize - block, repeatCenter - block / 2));
			int headSize = blockPos;
			int tailSize = imageSize - blockPos - block;
			int viewSize = viewEnd - viewStart;
			// A view shorter than head and tail together shows the head and as much of the tail as
			// fits behind it.
			if (headSize > viewSize)
			{
				headSize = viewSize;
			}
			if (headSize + tailSize > viewSize)
			{
				tailSize = viewSize - headSize;
			}
			int from = Math.Max(viewStart, clipStart);
			int to = Math.Min(viewEnd, clipEnd);

			m_head = Cut(0, headSize, viewStart, from, to);
			m_tail = Cut(imageSize - tailSize, tailSize, viewEnd - tailSize, from, to);
			m_block = new ImageRepeatSection();
			m_block.imgPos = blockPos;
			m_block.imgSize = block;
			m_blockStart = viewStart + headSize;
			m_blockFrom = Math.Max(m_blockStart, from);
			m_blockTo = Math.Min(viewEnd - tailSize, to);
			m_block.viewPos = m_blockFrom;
		}

		private static ImageRepeatSection Cut(int imgPos, int size, int viewPos, int from, int to)
		{
			ImageRepeatSection section = new ImageRepeatSection();
			int start = Math.Max(viewPos, from);
			int end = Math.Min(viewPos + size, to);
			section.imgPos = imgPos + (start - viewPos);
			section.imgSize = Math.Max(0, end - start);
			section.viewPos = start;
			return section;
		}

		/// <summary>
		/// Pieces of this axis as (image position, image length, view position, view length);
		/// repeated pieces are returned tile by tile.
		/// </summary>
		private int GetPieces(int[] imgPos, int[] imgSize, int[] viewPos, int[] viewSize, bool allowStretch)
		{
			int n = 0;
			if (m_head.imgSize > 0)
			{
				imgPos[n] = m_head.imgPos; imgSize[n] = m_head.imgSize; viewPos[n] = m_head.viewPos; viewSize[n] = m_head.imgSize; n++;
			}
			if (m_blockTo > m_blockFrom)
			{
				if (m_block.imgSize == 1 && allowStretch)
				{
					imgPos[n] = m_block.imgPos; imgSize[n] = 1; viewPos[n] = m_blockFrom; viewSize[n] = m_blockTo - m_blockFrom; n++;
				}
				else
				{
					// Tiles keep the phase of the unclipped repetition, so a clipped redraw lines
					// up with a full one.
					int pos = m_blockFrom - (m_blockFrom - m_blockStart) % m_block.imgSize;
					for (; pos < m_blockTo; pos += m_block.imgSize)
					{
						int start = Math.Max(pos, m_blockFrom);
						int end = Math.Min(pos + m_block.imgSize, m_blockTo);
						imgPos[n] = m_block.imgPos + (start - pos); imgSize[n] = end - start; viewPos[n] = start; viewSize[n] = end - start; n++;
					}
				}
			}
			if (m_tail.imgSize > 0)
			{
				imgPos[n] = m_tail.imgPos; imgSize[n] = m_tail.imgSize; viewPos[n] = m_tail.viewPos; viewSize[n] = m_tail.imgSize; n++;
			}
			return n;
		}

		private int MaxPieces
		{
			get { return 3 + (m_blockTo - m_blockFrom) / Math.Max(1, m_block.imgSize) + 1; }
		}

		/// <summary>
		/// Draws the image through the primitives, combining the vertical and horizontal masks.
		/// </summary>
		public static void Draw(IImagePrimitives primitives, ref ImageRepeatMask maskV, ref ImageRepeatMask maskH)
		{
			int nv = maskV.MaxPieces, nh = maskH.MaxPieces;
			int[] vImg = new int[nv], vImgSize = new int[nv], vView = new int[nv], vViewSize = new int[nv];
			int[] hImg = new int[nh], hImgSize = new int[nh], hView = new int[nh], hViewSize = new int[nh];
			nv = maskV.GetPieces(vImg, vImgSize, vView, vViewSize, true);
			nh = maskH.GetPieces(hImg, hImgSize, hView, hViewSize, true);
			for (int j = 0; j < nv; j++)
			{
				for (int i = 0; i < nh; i++)
				{
					Rectangle dest = new Rectangle(hView[i], vView[j], hViewSize[i], vViewSize[j]);
					if (hImgSize[i] == 1 && vImgSize[j] == 1)
					{
						// A single pixel spread over an area is a plain fill in its colour.
						primitives.Fill(dest, hImg[i], vImg[j]);
					}
					else if (dest.Width == hImgSize[i] && dest.Height == vImgSize[j])
					{
						primitives.Copy(dest.X, dest.Y, new Rectangle(hImg[i], vImg[j], hImgSize[i], vImgSize[j]));
					}
					else
					{
						primitives.Copy(dest, new Rectangle(hImg[i], vImg[j], hImgSize[i], vImgSize[j]));
					}
				}
			}
		}
	}
}
