/*
 * Helpers for GDI and GDI+ drawing: clipped and tiled image drawing, opacity blending, gradient
 * fills, arc and pie polygons, rounded-corner regions, and bitmap loading with scaling, plus a
 * small struct that locates a selected substring. The blending paths share one sequence:
 * GetCopyImage copies the destination area into a cached 16-bit RGB565 bitmap, the pixels are
 * locked and mixed with MakeAlpha16_16, and the result is drawn back at the same place. Three
 * static caches are shared by every caller: the temporary bitmap, a 1x1 pixel bitmap and a pen
 * whose colour is reset on each request. The arc routines build polygons from ArcPiePoint,
 * ArcPieEndPoint and ArcPieQuadrant, and the public BitBlt wrapper forwards to the gdi32 import.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging; 
using System.IO;

namespace Renvaren.Drawing.Imaging
{
	internal static class DrawHelper
	{
		/// <summary>
		/// Imported under a private name so that the public static BitBlt wrapper at the end of the
		/// class can keep the plain name and signature.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "BitBlt")]
		private static extern bool BitBlt_Desktop(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		/// <summary>
		/// Raster operation passed to BitBlt in GetCopyImage so the source pixels are copied
		/// unchanged; the LOGPIXELS values are GetDeviceCaps indexes, the same values the DeviceCap
		/// enum holds.
		/// </summary>
		public const int SRCCOPY = 0x00CC0020;
		public const int LOGPIXELSX = 88;
		public const int LOGPIXELSY = 90;

		/// <summary>
		/// GetDeviceCaps indexes.
		/// </summary>
		public enum DeviceCap
		{
			LOGPIXELSX = 88,
			LOGPIXELSY = 90
		}

		[System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)]
		public extern static IntPtr CreateCompatibleDC(IntPtr hdc); 

		[System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)] 
		public extern static bool DeleteDC(IntPtr hdc);

		[System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)] 
		public extern static int GetDeviceCaps(IntPtr hdc, int nIndex);

		/// <summary>
		/// One bitmap shared by GetCopyImage and, through it, by both blending routines; it is only
		/// ever replaced by a larger one, so callers must not dispose it or keep it past their own
		/// draw.
		/// </summary>
		private static Bitmap m_tempBitmap = null;

		/// <summary>
		/// Reuses the cached bitmap when it is at least as wide and as tall as requested, so the
		/// returned bitmap can be larger than width by height; callers use only its top-left width
		/// by height area.
		/// </summary>
		public static Bitmap GetTempBitmap(int width, int height)
		{
			if(m_tempBitmap != null)
			{
				// A request larger in either dimension frees the old bitmap before a new one of
				// exactly the requested size is made; a 200x50 cache asked for 100x80 becomes
				// 100x80.
				if(width > m_tempBitmap.Width || height > m_tempBitmap.Height)
				{
					m_tempBitmap.Dispose();
					m_tempBitmap = null;
				}
			}
			if(m_tempBitmap == null)
			{
				// RGB565 matches the pixel format both blending routines pass to LockBits, so each
				// pixel is one ushort.
				m_tempBitmap = new Bitmap(width, height, PixelFormat.Format16bppRgb565);
			}

			return m_tempBitmap;
		}
	
		/// <summary>
		/// True only on Windows CE, and then when exactly one of width or height differs between
		/// the rectangles, or when the GraphicsEx.DrawFastStretchImage flag is set and both differ.
		/// </summary>
		private static bool IsDrawFastStretchImage(Rectangle destRect, Rectangle srcRect)
		{
			return Environment.OSVersion.Platform == PlatformID.WinCE 
				&& ((srcRect.Width == destRect.Width) ^ (srcRect.Height == destRect.Height) 
				|| GraphicsEx.DrawFastStretchImage && srcRect.Width != destRect.Width && srcRect.Height != destRect.Height);
		}

		/// <summary>
		/// Returns without drawing when either rectangle has zero or negative size; otherwise draws
		/// srcRect of the image into destRect in pixel units, through the ImageAttributes overload
		/// only when attributes are given.
		/// </summary>
		public static void DrawImage(Graphics gr, System.Drawing.Image image, Rectangle destRect, Rectangle srcRect , ImageAttributes imageAttr)
		{
			if(destRect.Width <= 0 || destRect.Height <= 0 || srcRect.Width <= 0 || srcRect.Height <= 0)
			{
				return;
			}

			if(imageAttr == null)
			{
				gr.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
			}
			else
			{
				gr.DrawImage(image, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, imageAttr);
			}
		}
		/// <summary>
		/// Same size checks and attribute choice as the Graphics overload, but draws through a
		/// Graphics made from the handle that dstImage.GetHdc returns, disposed after one draw.
		/// </summary>
		public static void DrawImage(VirtualBitmap dstImage, Image image, Rectangle destRect, Rectangle srcRect , ImageAttributes imageAttr)
		{

			if(destRect.Width <= 0 || destRect.Height <= 0 || srcRect.Width <= 0 || srcRect.Height <= 0)
			{
				return;
			}
			
			if(imageAttr == null)
			{
			    using(Graphics gr = Graphics.FromHdc(dstImage.GetHdc()))
			        gr.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
			}
			else
			{
			    using(Graphics gr = Graphics.FromHdc(dstImage.GetHdc()))
			        gr.DrawImage(image, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, imageAttr);
			}
		}
		/// <summary>
		/// Draws the image repeated over destRect, limited to clipRectangle. Each axis gets its own
		/// ImageRepeatMask built from the destination span, clip span, repeat centre, block size
		/// and image extent, and ImageRepeatMask.Draw takes the vertical mask first, then the
		/// horizontal one.
		/// </summary>
		public static void DrawImage(Graphics gr, System.Drawing.Image image, Rectangle destRect, Rectangle clipRectangle, Size repeatBlockSize, Point repeatCenter, ImageAttributes imageAttr)
		{
			if(destRect.Width <= 0 || destRect.Height <= 0)
			{
				return;
			}
			ImageRepeatMask maskH = new ImageRepeatMask(destRect.Left, destRect.Right, 
				clipRectangle.Left, clipRectangle.Right, repeatCenter.X, repeatBlockSize.Width, image.Width);
			ImageRepeatMask maskV = new ImageRepeatMask(destRect.Top, destRect.Bottom, 
				clipRectangle.Top, clipRectangle.Bottom, repeatCenter.Y, repeatBlockSize.Height, image.Height);
			
			// The primitives object chosen here decides whether each repeated block is drawn with
			// or without the ImageAttributes.
			if(imageAttr == null)
			{
				ImageRepeatMask.Draw(new NormalImagePrimitives(gr, image), ref maskV, ref maskH);
			}
			else
			{
				ImageRepeatMask.Draw(new Renvaren.Drawing.Imaging.NormaiAttrImagePrimitives(gr, image, imageAttr), ref maskV, ref maskH);
			}			
		}
		/// <summary>
		/// Draws srcRect scaled into destRect blended over what is already on gr, with opacity
		/// taken from its low 8 bits (0 leaves the background, 255 gives almost the full image).
		/// Only the pixel format of RGB565 is handled, since both bitmaps are locked in that
		/// format.
		/// </summary>
		public static unsafe void DrawImage(Graphics gr, System.Drawing.Image image, Rectangle destRect, Rectangle srcRect, int opacity)
		{
			if(destRect.Width <= 0 || destRect.Height <= 0 || srcRect.Width <= 0 || srcRect.Height <= 0)
			{
				return;
			}
			bool needToDispose = false;
			// A non-Bitmap image is copied into a new Bitmap so it can be locked; needToDispose
			// makes the finally block free only that copy, never the caller's image.
			Bitmap srcBmp = image as Bitmap;
			try
			{
				if(srcBmp == null)
				{
					srcBmp = new Bitmap(image);
					needToDispose = true;
				}
				// The loop reads source pixels directly by pointer, so an out-of-range srcRect
				// would read past the locked buffer; it is rejected before any locking.
				if(srcRect.X < 0 || srcRect.Y < 0 || srcRect.Right > srcBmp.Width || srcRect.Bottom > srcBmp.Height)
				{
					throw new ArgumentException("Source rectangle must be within image dimensions");
				}
				// Captures the current destination pixels into the shared temp bitmap; they become
				// the background each source pixel is blended over.
				Bitmap copyBmp = GetCopyImage(gr, destRect);
				Rectangle rc1 = new Rectangle(0, 0, copyBmp.Width, copyBmp.Height);
			
				BitmapData dstBmpData = copyBmp.LockBits(rc1, ImageLockMode.ReadWrite, PixelFormat.Format16bppRgb565);
				BitmapData srcBmpData = srcBmp.LockBits(new Rectangle(0, 0, srcBmp.Width, srcBmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format16bppRgb565);
				
				// Strides are in bytes; halving them gives the row step in ushort pixels for the
				// pointer arithmetic below.
				int m1 = dstBmpData.Stride/2;
				int m2 = srcBmpData.Stride/2;
				uint opac = (uint)(opacity & 0xff);

				// Source step per destination pixel in 16.16 fixed point. With srcRect.Width 50
				// and destRect.Width 100 the ratio is 32768 (0.5), so xx >> 16 takes each source
				// column twice; the same holds for rows through yy.
				uint ratioX = ((uint)srcRect.Width << 16) / (uint)destRect.Width;
				uint ratioY = ((uint)srcRect.Height << 16) / (uint)destRect.Height;

				ushort* p = (ushort*)dstBmpData.Scan0.ToPointer();
				ushort* psrcRow = (ushort*)srcBmpData.Scan0.ToPointer();
				// yy starts at the source row srcRect.Y in fixed point, so yy >> 16 gives the
				// absolute source row for each destination row.
				uint yy = (uint)(srcRect.Y << 16);
				for (int j = 0; j < destRect.Height; ++j, p += m1, yy += ratioY)
				{
					// Row start for this destination row: the source row chosen by yy plus
					// srcRect.X; xx is then relative to that column.
					ushort* pSrc = psrcRow + (yy >> 16) * m2 + srcRect.X;
					uint xx = 0;
					for (int i = 0; i < destRect.Width; ++i, xx += ratioX)
					{
						uint imagePixel = pSrc[xx >> 16];
						uint bgPixel = p[i];
						p[i] = MakeAlpha16_16(opac, imagePixel, bgPixel);
					}
				}
				srcBmp.UnlockBits(srcBmpData);
				copyBmp.UnlockBits(dstBmpData);
				// Only the destRect-sized corner of the possibly larger temp bitmap is drawn back,
				// at destRect's position.
				gr.DrawImage(copyBmp, destRect.X, destRect.Y, new Rectangle(0, 0, destRect.Width, destRect.Height), GraphicsUnit.Pixel);
				// copyBmp is the shared cached bitmap, so the reference is dropped instead of
				// disposing it.
				copyBmp = null;
			}
			finally
			{
				if(needToDispose && srcBmp != null)
				{
					srcBmp.Dispose();
				}
				srcBmp = null;
			}
		}
		/// <summary>
		/// Fills the shared temp bitmap's top-left destRect.Width by destRect.Height area with the
		/// pixels gr shows at destRect, using BitBlt between the two device contexts. Both handles
		/// are released in the finally block even if BitBlt or the second GetHdc throws.
		/// </summary>
		public static Bitmap GetCopyImage(Graphics gr, Rectangle destRect)
		{
			IntPtr gr1 = IntPtr.Zero;
			IntPtr gr2 = IntPtr.Zero;
			Bitmap copyBmp = GetTempBitmap(destRect.Width, destRect.Height);
			using(Graphics grCopy = Graphics.FromImage(copyBmp))
			{
				try
				{
					gr1 = grCopy.GetHdc();
					gr2 = gr.GetHdc();
					DrawHelper.BitBlt(gr1, 0, 0, destRect.Width, destRect.Height, gr2, destRect.X, destRect.Y, SRCCOPY); 
				}
				finally
				{
					if(gr1 != IntPtr.Zero) grCopy.ReleaseHdc(gr1);
					if(gr2 != IntPtr.Zero) gr.ReleaseHdc(gr2);
				}
			}
			return copyBmp;
		}
		/// <summary>
		/// Loads from filename when it is not null, otherwise from the byte array, and returns it
		/// unscaled when scaleFactor is empty.
		/// </summary>
		public static Bitmap LoadBitmap(string filename, byte[] array, SizeF scaleFactor)
		{
			return LoadBitmapManaged(filename, array, scaleFactor);
		}
		public static Bitmap LoadBitmapManaged(string filename, byte[] array, SizeF scaleFactor)
		{
			Bitmap origBmp =  null;
			if(filename != null)
			{
				origBmp = new Bitmap(filename);
			}
			else
			{
				origBmp = new Bitmap(new MemoryStream(array));
			}
			if(origBmp == null)
				return null;
			// SizeF.IsEmpty is true only when both width and height are zero, so any other factor,
			// even one, leads to a resampled copy.
			if(scaleFactor.IsEmpty)
				return origBmp;

			// Indexed formats are changed to 32bpp ARGB because GDI+ cannot create a Graphics on
			// an indexed bitmap, which the scaling below needs.
			PixelFormat format = origBmp.PixelFormat;
			switch(format)
			{
				case PixelFormat.Format1bppIndexed:
				case PixelFormat.Format4bppIndexed:
				case PixelFormat.Format8bppIndexed:
					format = PixelFormat.Format32bppArgb;
					break;			
			}
			// Sizes are truncated: a 101x40 image at factor 0.5 gives a 50x20 bitmap.
			Bitmap bitmap = new Bitmap(scaleFactor.IsEmpty ? origBmp.Width : (int)(origBmp.Width * scaleFactor.Width), scaleFactor.IsEmpty ? origBmp.Height : (int)(origBmp.Height * scaleFactor.Height), format);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// Clearing to transparent keeps any area the scaled draw does not cover
				// see-through instead of undefined.
				graphics.Clear(Color.Transparent);
				graphics.DrawImage(origBmp, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, origBmp.Width, origBmp.Height), GraphicsUnit.Pixel);
			}
			origBmp.Dispose();
			origBmp = null;
			return bitmap;
		}

		/// <summary>
		/// Maps the library's own format values to GDI+ ImageFormat; Bmp is returned for Bmp and
		/// for any value not listed.
		/// </summary>
		public static System.Drawing.Imaging.ImageFormat GetImageFormat(ImageFormatEx format)
		{
			switch (format) 
			{
				case ImageFormatEx.Gif:
					return System.Drawing.Imaging.ImageFormat.Gif;
					
				case ImageFormatEx.Jpeg:
					return System.Drawing.Imaging.ImageFormat.Jpeg;
					
				case ImageFormatEx.Png:
					return System.Drawing.Imaging.ImageFormat.Png;

				case ImageFormatEx.Bmp:
				default:
					return System.Drawing.Imaging.ImageFormat.Bmp;
			}
		}

		/// <summary>
		/// Blends two RGB565 pixels. Only the top 5 bits of opacity are used (o5 runs 0 to 31), so
		/// opacity 0 returns destPixel unchanged and 255 weights srcPixel 31/32. Red and blue are
		/// handled together under mask 0xF81F and green separately under 0x07E0, so each channel
		/// gets dest plus o5/32 of (src minus dest).
		/// </summary>
		internal static UInt16 MakeAlpha16_16(uint opacity, uint srcPixel, uint destPixel)
		{
			uint opac = opacity; uint pS= srcPixel; uint pD = destPixel;
			uint o5 = opac >> 3; uint mask = 0xF81F;
			opac = pD; opac &= mask;
			uint rb = pS;
			rb &= mask; rb -= opac; 
			// After scaling, the sum is masked again so that any bits carried into the green gap
			// are removed before green is merged in.
			rb = o5 * rb >> 5; opac += rb; opac &= mask;
			mask = 0x07E0;
			pD &= mask;
			pS &= mask; pS -= pD; 
			pS = o5 * pS >> 5; pS += pD; pS &= mask;
			opac |= pS;

			return (UInt16)opac; 
		}

		/// <summary>
		/// Unpacks the GradientColor settings and draws them through FillManagedWithMiddle.
		/// </summary>
		public static void DrawGradient(Graphics gr, GradientColor gradientColor, Rectangle rc)
		{
			Color start = gradientColor.StartColor;
			Color mid1 = gradientColor.MiddleColor1;
			Color mid2 = gradientColor.MiddleColor2;
			Color end = gradientColor.EndColor;
			int midOffset1 = gradientColor.MiddleColor1Offset;
			int midOffset2 = gradientColor.MiddleColor2Offset;
			FillDirection fillDirection = gradientColor.FillDirection;

			FillManagedWithMiddle(gr, rc, start, mid1, mid2, end, midOffset1, midOffset2, fillDirection);
		}

		/// <summary>
		/// Splits rc into up to three strips along the fill direction: start to middle1, middle1 to
		/// middle2, middle2 to end. Offsets are percentages of the width or height; width 200 with
		/// offsets 25 and 75 gives strips of 50, 100 and 50 pixels. With both middle colours
		/// transparent it is one plain two-colour fill.
		/// </summary>
		public static void FillManagedWithMiddle(Graphics gr, Rectangle rc, Color startColor, Color middleColor1, Color middleColor2, 
			Color endColor, int middleColor1Offset, int middleColor2Offset, FillDirection fillDirection)
		{
			// When only one middle colour is set, it and its offset are copied into the other
			// slot, giving a single middle stop.
			if(middleColor1 != Color.Transparent || middleColor2 != Color.Transparent)
			{
				if(middleColor1 == Color.Transparent)
				{
					middleColor1 = middleColor2;
					middleColor1Offset = middleColor2Offset;
				}
				if(middleColor2 == Color.Transparent)
				{
					middleColor2 = middleColor1;
					middleColor2Offset = middleColor1Offset;
				}
				if(fillDirection == FillDirection.Horizontal)
				{
					int offset1 = rc.Width * middleColor1Offset / 100;
					int offset2 = rc.Width * middleColor2Offset / 100;
					
					Rectangle rc1 = new Rectangle(rc.X, rc.Y, offset1, rc.Height);
					FillManaged(gr, rc1, startColor, middleColor1, fillDirection);
					// Equal offsets mean both middle stops are at one place, so the middle strip
					// would be empty and is skipped.
					if(middleColor1Offset != middleColor2Offset)
					{
						Rectangle rc3 = new Rectangle(rc.X + offset1, rc.Y, offset2 - offset1, rc.Height);
						FillManaged(gr, rc3, middleColor1, middleColor2, fillDirection);
					}
					Rectangle rc2 = new Rectangle(rc.X + offset2, rc.Y, rc.Width - offset2, rc.Height);
					FillManaged(gr, rc2, middleColor2, endColor, fillDirection);
				}
				else
				{
					int offset1 = rc.Height * middleColor1Offset / 100;
					int offset2 = rc.Height * middleColor2Offset / 100;
					
					Rectangle rc1 = new Rectangle(rc.X, rc.Y, rc.Width, offset1);
					FillManaged(gr, rc1, startColor, middleColor1, fillDirection);
					if(middleColor1Offset != middleColor2Offset)
					{
						Rectangle rc3 = new Rectangle(rc.X, rc.Y + offset1, rc.Width, offset2 - offset1);
						FillManaged(gr, rc3, middleColor1, middleColor2, fillDirection);
					}
					Rectangle rc2 = new Rectangle(rc.X, rc.Y + offset2, rc.Width, rc.Height - offset2);
					FillManaged(gr, rc2, middleColor2, endColor, fillDirection);
				}
			}
			else
			{
				FillManaged(gr, rc, startColor, endColor, fillDirection);
			}

		}

		/// <summary>
		/// Draws one line per column (horizontal) or per row (vertical), interpolating each RGB
		/// channel as start + i*delta/size; with red 0 to 255 over width 100, column 50 gets 127.
		/// The last line uses i = size - 1, so the exact end colour is not reached. A zero size
		/// draws nothing, and only the Horizontal and Vertical directions draw at all.
		/// </summary>
		public static void FillManaged(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDirection)
		{
			if(fillDirection == FillDirection.Horizontal)
			{
				int dRed = endColor.R - startColor.R;
				int dGreen = endColor.G - startColor.G;
				int dBlue = endColor.B - startColor.B;
				int nWidth = rc.Width;
				int rcl = rc.Left;
				int rct = rc.Top;
				int rcb = rc.Bottom - 1;
				// A rectangle one pixel tall has equal top and bottom-1, so each column is a
				// single pixel and DrawPixel is used instead of DrawLine.
				if(rct == rcb)
				{
					for(int i = 0; i < nWidth; ++i)
					{	// better speed for one-line filling
						int nRed = startColor.R + i*dRed / nWidth;
						int nGreen = startColor.G + i*dGreen / nWidth;
						int nBlue = startColor.B + i*dBlue / nWidth;
						Color col = Color.FromArgb(nRed, nGreen, nBlue);
						DrawPixel(gr, col, rcl, rct);
						++rcl;
					}
				}
				else
				{
					for(int i = 0; i < nWidth; ++i)
					{	// slow speed for two (or more) lines filling
						int nRed = startColor.R + i*dRed / nWidth;
						int nGreen = startColor.G + i*dGreen / nWidth;
						int nBlue = startColor.B + i*dBlue / nWidth;
						Color col = Color.FromArgb(nRed, nGreen, nBlue);
						// GetPen returns one shared Pen recoloured on each call, so the pen is
						// used at once and never kept.
						gr.DrawLine(GetPen(col), rcl, rct, rcl, rcb);
						++rcl;
					}
				}
			}
			else if(fillDirection == FillDirection.Vertical)
			{
				int dRed = endColor.R - startColor.R;
				int dGreen = endColor.G - startColor.G;
				int dBlue = endColor.B - startColor.B;
				int nHeight = rc.Height;
				int rcl = rc.Left;
				int rcr = rc.Right - 1;
				int rct = rc.Top;
				if(rcl == rcr)
				{
					for(int i = 0; i < nHeight; ++i)
					{	// better speed for one-line filling
						int nRed = startColor.R + i*dRed / nHeight;
						int nGreen = startColor.G + i*dGreen / nHeight;
						int nBlue = startColor.B + i*dBlue / nHeight;
						Color col = Color.FromArgb(nRed, nGreen, nBlue);
						DrawPixel(gr, col, rcl, rct);
						++rct;
					}
				}
				else
				{
					for(int i = 0; i < nHeight; ++i)
					{	// slow speed for two (or more) lines filling
						int nRed = startColor.R + i*dRed / nHeight;
						int nGreen = startColor.G + i*dGreen / nHeight;
						int nBlue = startColor.B + i*dBlue / nHeight;
						Color col = Color.FromArgb(nRed, nGreen, nBlue);
						gr.DrawLine(GetPen(col), rcl, rct, rcr, rct);
						++rct;
					}
				}
			}
		}
		/// <summary>
		/// Single 1x1 bitmap reused for every pixel DrawPixel draws; its colour is overwritten on
		/// each call.
		/// </summary>
		static Bitmap _fakePixel; 
		private static void DrawPixel(Graphics gr, Color c, int x, int y)
		{
			if(_fakePixel == null)
			{
				_fakePixel = new Bitmap(1, 1);
			}
			_fakePixel.SetPixel(0, 0, c);
			gr.DrawImage(_fakePixel, x, y);
		}
		/// <summary>
		/// Shared pen reused by every GetPen call; the returned pen holds the requested colour only
		/// until the next call.
		/// </summary>
		static Pen _cachedPen;
		static Pen GetPen(Color c)
		{
			if(_cachedPen == null)
			{
				_cachedPen = new Pen(c);
			}
			else
			{
				_cachedPen.Color = c;
			}
			return _cachedPen;
		}

		/// <summary>
		/// Tints rect with c using c.A as the opacity, through the same capture, blend and
		/// draw-back steps as the opacity DrawImage overload.
		/// </summary>
		public static unsafe void BlendRectangle(Graphics gr, Rectangle rect, Color c)
		{
			Bitmap copyBmp = GetCopyImage(gr, rect);
			BitmapData bd = copyBmp.LockBits(new Rectangle(0, 0, copyBmp.Width, copyBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format16bppRgb565);
			int m1 = bd.Stride/2;

			short* p = (short *)bd.Scan0.ToPointer();
			
			uint opac = (uint)c.A;
			// Packs c into RGB565: the top 5 bits of red go to bits 11 to 15, the top 6 of green
			// to bits 5 to 10, the top 5 of blue to bits 0 to 4; (255, 128, 0) becomes 0xFC00.
			ushort pSrc = (ushort)((((c.R) & 0xF8) << 8) | (((c.G) & 0xFc) << 3) | ((c.B) >> 3));
			for (int j = 0; j < rect.Height; ++j, p += m1)
			{
				for (int i = 0; i < rect.Width; ++i)
				{
					unchecked
					{
						p[i] = (Int16)DrawHelper.MakeAlpha16_16(opac, pSrc, (ushort)p[i]);
					}
				}
			}
						
			copyBmp.UnlockBits(bd);
			gr.DrawImage(copyBmp, rect.X, rect.Y, new Rectangle(0, 0, rect.Width, rect.Height), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Builds a polygon for an elliptic arc in the box rx, ry, rwidth, rheight, then draws or
		/// fills it. bDrawLine with bCloseArcOrInverted draws a pie outline; bDrawLine alone draws
		/// only the arc; neither fills a pie; bCloseArcOrInverted alone fills the area between the
		/// arc and the bounding box instead of the wedge.
		/// </summary>
		public static void DrawArcPie(Graphics graphics, Brush brush, Pen pen, float rx, float ry, float rwidth, float rheight, float startAngle, float sweepAngle, bool bDrawLine, bool bCloseArcOrInverted)
		{
			// Radii are rounded to whole pixels, and the start and end offsets are truncated to
			// integers, so the arc's end points land on pixel positions.
			double Rx = (int)(rwidth / 2.0F + 0.5);
			double Ry = (int)(rheight / 2.0F + 0.5);
			double cX = rx + rwidth / 2.0F;
			double cY = ry + rheight / 2.0F;
			// First points on the angles
			double startRadians = (double)startAngle * System.Math.PI / 180.0;
			double endRadians = (double)(startAngle + sweepAngle) * System.Math.PI / 180.0;
			double startPointX = (int)(Rx * System.Math.Cos(startRadians));
			double startPointY = (int)(Ry * System.Math.Sin(startRadians));
			double endPointX = (int)(Rx * System.Math.Cos(endRadians));
			double endPointY = (int)(Ry * System.Math.Sin(endRadians));
			// Declare the size of the array filled by the points
			int count = (int)(System.Math.Abs(System.Math.Max(Rx, Ry) * (endRadians - startRadians)) / System.Math.PI) + 1;
			// count is about the larger radius times the sweep divided by pi, plus one; for a
			// 100x100 box and a 90-degree sweep that is 25 + 1 = 26 arc points. arraycount adds
			// the slots after the arc: only the final point for a plain arc, the final point and
			// the centre for a pie.
			int arraycount = (bDrawLine && !bCloseArcOrInverted) ? 1 : 2;
			int startQuadrant = 0, endQuadrant = 0;
			// For the inverted fill the polygon goes around the box: the arc, the end ray cut at
			// the box edge, a box corner for each side change back to the start, then the start
			// ray cut at the box edge. That is count + (endQuadrant - startQuadrant) + 3 points,
			// which is what arraycount now holds.
			if (!bDrawLine && bCloseArcOrInverted)
			{
				// Add a beginning point and then add points at any changes of 90 degrees
				// so that the transparency colors get filled in in any windows corners
                startQuadrant = ArcPieQuadrant(startPointX, startPointY, startRadians);
                endQuadrant = ArcPieQuadrant(endPointX, endPointY, endRadians);
				arraycount += endQuadrant - startQuadrant + 1;
			}
			// Fill this array
			Point[] ptsArray = new Point[count + arraycount];
			// The fill flag passed to ArcPiePoint is true only when filling, which moves points
			// with a non-negative offset one pixel further out.
			ptsArray[0] = new Point(ArcPiePoint(cX, startPointX, !bDrawLine), ArcPiePoint(cY, startPointY, !bDrawLine));
			int n = 1;
			// Each step adds an equal share of the sweep; the loop puts count - 1 points, and the
			// exact end point follows after it.
			double deltaRadians = (endRadians - startRadians) / count;
			while (n < count)
			{
				// This is the ellipse equation
				startRadians += deltaRadians;
				double rdndX = Rx * System.Math.Cos(startRadians);
				double rdndY = Ry * System.Math.Sin(startRadians);
				ptsArray[n++] = new Point(ArcPiePoint(cX, rdndX, !bDrawLine), ArcPiePoint(cY, rdndY, !bDrawLine));
			}
			// Always add the final point in order to precisely fit the ellipse
			ptsArray[n++] = new Point(ArcPiePoint(cX, endPointX, !bDrawLine), ArcPiePoint(cY, endPointY, !bDrawLine));
			if (!bDrawLine && bCloseArcOrInverted)
			{
				ptsArray[n++] = ArcPieEndPoint(cX, cY, Rx, Ry, endPointX, endPointY);
				// Walking from the end side back to the start side, each step adds the box corner
				// between sectors j - 1 and j; j % 4 gives 0 top-right, 1 bottom-right, 2
				// bottom-left, 3 top-left, with y growing downwards.
				for (int j = endQuadrant; j > startQuadrant; j--)
				{
					int index = j % 4;
					ptsArray[n++] = new Point(ArcPiePoint(cX, (index == 0 || index == 1) ? Rx : -Rx, !bDrawLine), ArcPiePoint(cY, (index == 1 || index == 2) ? Ry : -Ry, !bDrawLine));
				}
				ptsArray[n] = ArcPieEndPoint(cX, cY, Rx, Ry, startPointX, startPointY);
			}
			else if (!bDrawLine || bCloseArcOrInverted)
			{
				// The centre closes the shape into a pie for both the pie outline and the pie
				// fill.
				ptsArray[n] = new Point((int)cX, (int)cY);
			}
			if (bDrawLine)
			{
				if (bCloseArcOrInverted)
				{
					graphics.DrawPolygon(pen, ptsArray);
				}
				else
				{
					graphics.DrawLines(pen, ptsArray);
				}
			}
			else
			{
				graphics.FillPolygon(brush, ptsArray);
			}
		}
		
		/// <summary>
		/// Turns an offset from the centre into a pixel coordinate: non-negative offsets are added
		/// to floor(center), plus one when fill is true, and negative offsets to ceiling(center);
		/// the sum is then rounded.
		/// </summary>
		private static int ArcPiePoint(double center, double r, bool fill)
		{
            if (r < 0)
            {
                return (int)System.Math.Round(System.Math.Ceiling(center) + r + ((fill && r >= 0) ? 1 : 0));
            }
            else
            {
                return (int)System.Math.Round(System.Math.Floor(center) + r + ((fill && r >= 0) ? 1 : 0));
            }
		}
		
		/// <summary>
		/// Extends the ray from the centre through offset (x, y) to the bounding box edge along
		/// whichever axis is larger, one pixel further on the positive side. With x 30, y 10 and Rx
		/// 50, pX becomes 51 and pY 51 * 10/30 = 17.
		/// </summary>
		private static Point ArcPieEndPoint(double centerX, double centerY, double Rx, double Ry, double x, double y)
		{
            double pX = System.Math.Sign(x) * Rx;
			double pY = System.Math.Sign(y) * Ry;
            if (System.Math.Abs(x) > System.Math.Abs(y))
            {
				pX += (x < 0) ? 0 : 1;
				pY = y / x * pX;
			}
			else
			{
				pY += (y < 0) ? 0 : 1;
				pX = x / y * pY;
			}
			return new Point(ArcPiePoint(centerX, pX, false), ArcPiePoint(centerY, pY, false));
		}
		
		/// <summary>
		/// Numbers the box side a point falls toward, going around with y pointing down: 0 right
		/// with y not negative, 1 bottom, 2 left, 3 top, 4 right with y negative. Each full turn in
		/// angle adds 4, so sector numbers keep rising over sweeps longer than one turn and their
		/// difference counts the corners crossed.
		/// </summary>
		private static int ArcPieQuadrant(double x, double y, double angle)
		{
			int q = 4 * (int)(angle / (2 * System.Math.PI));
            if (System.Math.Abs(x) > System.Math.Abs(y))
            {
                if (x < 0)
                {
					q += 2;
				}
                else if (y < 0)
                {
					q += 4;
				}
			}
			else if (y < 0)
			{
				q += 3;
			}
			else
			{
				q += 1;
			}
			return q;
		}

		/// <summary>
		/// Same polygon as DrawArcPie's arc or inverted area, but returned instead of drawn and
		/// never shifted by the fill offset. Start and end offsets are not truncated, and count is
		/// ceiling(|sweep| * larger radius / 2), at least 1; with bCloseArc false the array holds
		/// count + 1 arc points.
		/// </summary>
		public static Point[] ArcPiePoints(float rx, float ry, float rwidth, float rheight, float startAngle, float sweepAngle, bool bCloseArc)
		{
			double Rx = (int)(rwidth / 2.0F + 0.5);
			double Ry = (int)(rheight / 2.0F + 0.5);
			double cX = rx + rwidth / 2.0F;
			double cY = ry + rheight / 2.0F;
			// First points on the angles
			double startRadians = (double)startAngle * System.Math.PI / 180.0;
			double endRadians = (double)(startAngle + sweepAngle) * System.Math.PI / 180.0;
			double startPointX = Rx * System.Math.Cos(startRadians);
			double startPointY = Ry * System.Math.Sin(startRadians);
			double endPointX = Rx * System.Math.Cos(endRadians);
			double endPointY = Ry * System.Math.Sin(endRadians);
			// Declare the size of the array filled by the points
            int count = System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Abs((endRadians - startRadians) * System.Math.Max(Rx, Ry) / 2.0)));
			// With bCloseArc the array also holds the end and start points cut at the box edge and
			// the corners between them, as in DrawArcPie's inverted case.
			int arraycount = bCloseArc ? 2 : 1;
			int startQuadrant = 0, endQuadrant = 0;
			if (bCloseArc)
			{
				// Add a beginning point and then add points at any changes of 90 degrees
				// so that the transparency colors get filled in in any windows corners
                startQuadrant = ArcPieQuadrant(startPointX, startPointY, startRadians);
                endQuadrant = ArcPieQuadrant(endPointX, endPointY, endRadians);
				arraycount += endQuadrant - startQuadrant + 1;
			}
			// Fill this array
			Point[] ptsArray = new Point[count + arraycount];
			ptsArray[0] = new Point(ArcPiePoint(cX, startPointX, false), ArcPiePoint(cY, startPointY, false));
			int n = 1;
			double deltaRadians = (endRadians - startRadians) / count;
			while (n < count)
			{
				// This is the ellipse equation
				startRadians += deltaRadians;
				double rdndX = Rx * System.Math.Cos(startRadians);
				double rdndY = Ry * System.Math.Sin(startRadians);
				ptsArray[n++] = new Point(ArcPiePoint(cX, rdndX, false), ArcPiePoint(cY, rdndY, false));
			}
			// Always add the final point in order to precisely fit the ellipse
			ptsArray[n++] = new Point(ArcPiePoint(cX, endPointX, false), ArcPiePoint(cY, endPointY, false));
			if (bCloseArc)
			{
				ptsArray[n++] = ArcPieEndPoint(cX, cY, Rx, Ry, endPointX, endPointY);
				for (int j = endQuadrant; j > startQuadrant; j--)
				{
					int index = j % 4;
					ptsArray[n++] = new Point(ArcPiePoint(cX, (index == 0 || index == 1) ? Rx : -Rx, false), ArcPiePoint(cY, (index == 1 || index == 2) ? Ry : -Ry, false));
				}
				ptsArray[n] = ArcPieEndPoint(cX, cY, Rx, Ry, startPointX, startPointY);
			}
			return ptsArray;
		}

        /// <summary>
        /// Cuts one corner off region so that it follows a quarter ellipse fitted inside the given
        /// box. The quarter begins at the quadrant's integer value times 90 degrees, and each step
        /// excludes the strip between the box edge and the arc wherever the arc moves one pixel
        /// along the stepping axis.
        /// </summary>
        public static void RoundedRegion(Region region, float rx, float ry, float rwidth, float rheight, RegionQuadrant quadrant)
        {
            // Radii are half the size less half a pixel, so the rounded arc points stay inside the
            // box.
            double Rx = rwidth / 2.0F - 0.5;
            double Ry = rheight / 2.0F - 0.5;
            double cX = rx + rwidth / 2.0F;
            double cY = ry + rheight / 2.0F;
            // First points on the angles
            int startDegrees = (int)quadrant * 90;
            // The number of steps is about the quarter-arc length; a 20x20 box gives Rx 9.5 and
            // ceiling(1.5708 * 9.5) + 1 = 16 steps.
            double startRadians = (double)startDegrees * System.Math.PI / 180.0;
            double endRadians = (double)(startDegrees + 90) * System.Math.PI / 180.0;
            double startPointX = Rx * System.Math.Cos(startRadians);
            double startPointY = Ry * System.Math.Sin(startRadians);
            // Declare the size of the array filled by the points
            int n = (int)System.Math.Ceiling(System.Math.Abs((endRadians - startRadians) * System.Math.Max(Rx, Ry))) + 1;
            Point prevPoint = new Point(RoundedRegionPoint(cX, startPointX), RoundedRegionPoint(cY, startPointY));
            // The first point is moved one pixel outward along the axis its quadrant steps on, so
            // the first strip cut begins right at the arc's starting edge.
            switch (quadrant)
            {
                case RegionQuadrant.TopLeft:
                    prevPoint.X -= 1;
                    break;
                case RegionQuadrant.TopRight:
                    prevPoint.Y -= 1;
                    break;
                case RegionQuadrant.BottomRight:
                    prevPoint.X += 1;
                    break;
                case RegionQuadrant.BottomLeft:
                    prevPoint.Y += 1;
                    break;
            }
            Rectangle rect = Rectangle.Empty;
            double deltaRadians = (endRadians - startRadians) / n;
            for (int j = 1; j <= n; ++j)
            {
                // This is the ellipse equation
                startRadians += deltaRadians;
                double rdndX = Rx * System.Math.Cos(startRadians);
                double rdndY = Ry * System.Math.Sin(startRadians);
                Point curPoint = new Point(RoundedRegionPoint(cX, rdndX), RoundedRegionPoint(cY, rdndY));
                switch (quadrant)
                {
                    case RegionQuadrant.TopLeft:
                        // Each case stops once the previous point has reached the box edge it runs
                        // toward, since no strip is left to cut there.
                        if (prevPoint.Y <= ry)
                        {
                            return;
                        }
                        if (curPoint.X != prevPoint.X)
                        {
                            rect.X = prevPoint.X;
                            rect.Width = curPoint.X - prevPoint.X;
                            rect.Y = (int)ry;
                            rect.Height = prevPoint.Y - rect.Y;
                            region.Exclude(rect);
                        }
                        break;
                    case RegionQuadrant.TopRight:
                        if (prevPoint.X >= rx + rwidth)
                        {
                            return;
                        }
                        if (curPoint.Y != prevPoint.Y)
                        {
                            rect.X = prevPoint.X + 1;
                            rect.Width = (int)(rx + rwidth) - rect.X + 1;
                            rect.Y = prevPoint.Y;
                            rect.Height = curPoint.Y - rect.Y;
                            region.Exclude(rect);
                        }
                        break;
                    case RegionQuadrant.BottomRight:
                        if (prevPoint.Y >= ry + rheight)
                        {
                            return;
                        }
                        if (curPoint.X != prevPoint.X)
                        {
                            rect.X = curPoint.X + 1;
                            rect.Width = prevPoint.X - curPoint.X + 1;
                            rect.Y = prevPoint.Y + 1;
                            rect.Height = (int)(ry + rheight) - rect.Y + 1;
                            region.Exclude(rect);
                        }
                        break;
                    case RegionQuadrant.BottomLeft:
                        if (prevPoint.X <= rx)
                        {
                            return;
                        }
                        if (curPoint.Y != prevPoint.Y)
                        {
                            rect.X = (int)rx;
                            rect.Width = prevPoint.X - rect.X;
                            rect.Y = curPoint.Y + 1;
                            rect.Height = prevPoint.Y - curPoint.Y + 1;
                            region.Exclude(rect);
                        }
                        break;
                }
                prevPoint = curPoint;
            }
        }
		
		/// <summary>
		/// Rounds the centre plus offset to the nearest whole pixel, with no fill adjustment,
		/// unlike ArcPiePoint.
		/// </summary>
		private static int RoundedRegionPoint(double center, double r)
		{
			return (int)System.Math.Round(center + r);
		}

		/// <summary>
		/// Public wrapper that passes every argument to the gdi32 BitBlt import and returns its
		/// success flag.
		/// </summary>
		public static bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
		{
			return DrawHelper.BitBlt_Desktop(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
		}
	}
	
	/// <summary>
	/// Records where a selected substring starts in a text and the brushes to paint it with;
	/// StartIndex -1 with Length 0 means nothing is selected.
	/// </summary>
	internal struct TextSelection
	{
		public System.Drawing.Brush ForeBrush;
		public System.Drawing.Brush BackBrush;
 		public int Length;
		public int StartIndex;

		public TextSelection(System.Drawing.Brush selectedBrush)
		{
			ForeBrush = null;
			BackBrush = null;
			Length = 0;
			StartIndex = -1;
		}

		/// <summary>
		/// The brushes are stored in every case; a position is looked up only when both strings are
		/// non-empty, and a missing match leaves StartIndex -1 and Length 0.
		/// </summary>
		public TextSelection(string text, string selectedText, System.Globalization.CompareOptions compareOptions, System.Drawing.Brush selectedBrush, System.Drawing.Brush selectedBackBrush)
		{
			StartIndex = -1;
			Length = 0;
			ForeBrush = selectedBrush;
			BackBrush = selectedBackBrush;
			if(!string.IsNullOrEmpty(selectedText) && !string.IsNullOrEmpty(text))
			{
				// Finds the first match using the invariant culture's comparison with the given
				// options, so the result does not depend on the current culture.
				StartIndex = System.Globalization.CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, selectedText, compareOptions);
				if(StartIndex >= 0)
				{
					Length = selectedText.Length;
				}
			}
		}

		/// <summary>
		/// Built through the one-argument constructor, so it has null brushes, StartIndex -1 and
		/// Length 0.
		/// </summary>
		public static TextSelection Empty = new TextSelection(null);
	}
}
