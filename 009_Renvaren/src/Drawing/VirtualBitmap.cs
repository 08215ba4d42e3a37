/*
 * Wraps a GDI DIB section, a bitmap whose pixel memory the process can reach directly through
 * Scan0, and adds blits and alpha blending on top of it. The constructor works out the bits per
 * pixel and a row stride padded to 4 bytes, fills a BITMAPINFO, and allocates through the static
 * _AllocBmp delegate, which stores the pixel pointer in m_scan0. A memory DC holding the bitmap is
 * created only when GetHdc or HDC is first used, and BlitFrom draws into that DC. The BlendRect
 * overloads write straight into the pixel memory, and only the 16bpp 5:6:5 and 32bpp RGB formats
 * are handled there. Dispose or the finalizer releases the DC before the bitmap and then raises
 * Disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Bitmap created as DIB Section using GDI resource
	/// </summary>
	public class VirtualBitmap : IDisposable
	{
		#region construction/destruction
		/// <summary>
		/// 
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public VirtualBitmap(int width, int height) : this(width, height, 
			Environment.OSVersion.Platform == PlatformID.WinCE ? PixelFormat.Format16bppRgb565 : PixelFormat.Format32bppRgb
			)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public VirtualBitmap(int width, int height, PixelFormat pixelFormat)
		{
			// The fields are set before any GDI call, so a failed allocation still leaves width,
			// height and format readable in the exception text.
			m_bDisposed = false;
			m_pixelFormat = pixelFormat;
			m_width = width;
			m_height = height;
			// A GDI+ PixelFormat value keeps its bits per pixel in bits 8 to 15. For example
			// Format32bppRgb gives 32, and Format16bppRgb565 gives 16.
			short depth = (short)(((int)pixelFormat & 0xFF00) >> 8);    // BitsPerPixel
			// calculate stride and size and create DIB
			m_stride = (((width * depth)+31) & ~31) / 8;
			// The stride on the line above rounds each row up to a multiple of 32 bits. For
			// example 3 pixels at 16bpp are 48 bits, which round up to 64, so the stride is 8
			// bytes. Size is that stride times the height.
			int size = m_stride * m_height;
			BITMAPINFO bi = new BITMAPINFO();
			bi.bmiHeader.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			bi.bmiHeader.biWidth = width;
			// A negative height asks for a top-down DIB, so Scan0 points at the top row and row y
			// begins at Scan0 + y * Stride. The pointer math in BlendRect depends on this.
			bi.bmiHeader.biHeight = -height;
			bi.bmiHeader.biPlanes = 1;
			bi.bmiHeader.biBitCount = depth;
			bi.bmiHeader.biSizeImage = size;
			bi.bmiHeader.biClrUsed = 0;
			bi.bmiHeader.biClrImportant = 0;
			// For either 16bpp format this sets BI_BITFIELDS and the channel masks. Every other
			// format gets BI_RGB and zero masks.
			SetMask(ref bi, pixelFormat); // mask for 16bpp RGB 5:6:5

			// The call goes through the static delegate, and m_scan0 comes back through the ref
			// parameter as the start of the pixel memory. A zero handle means GDI could not create
			// the bitmap.
			m_hBitmap = _AllocBmp(ref bi, m_stride, ref m_scan0);
			if (m_hBitmap == IntPtr.Zero)
				throw new OutOfMemoryException(String.Format("width: {0}, height: {1}, pixelFormat: {2}, size: {3}", width, height, pixelFormat, size));
		}

		/// <summary>
		/// finalizer
		/// </summary>
		~VirtualBitmap()
		{
			// The finalizer passes false but runs the same release code, so the DC and bitmap
			// handles are freed even without Dispose. Disposed is raised on this path too.
			Dispose(false);
		}
		#endregion

		#region life time management
		/// <summary>
		/// 
		/// </summary>
		public void Dispose()
		{
			// SuppressFinalize comes after the release, so the finalizer will not run a second
			// time on an object that is already cleaned up.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Once the flag is set, further calls return at once, so Dispose can be called any
			// number of times.
			if(m_bDisposed)
				return;
			if(disposing)
				GC.SuppressFinalize(this);
			m_bDisposed = true;
			// The DC goes first. Putting the old object back in the DC deselects the bitmap, so
			// DeleteObject can then free it. GDI does not free a bitmap that is still selected
			// into a DC.
			if(m_hDC != IntPtr.Zero)
			{
				SelectObject(m_hDC, m_hOldObj);
				DeleteDC(m_hDC);
				m_hDC = IntPtr.Zero;
			}
			if(m_hBitmap != IntPtr.Zero)
			{
				// Deleting a DIB section also frees its pixel memory, so Scan0 is invalid from
				// here on.
				_FreeBmp(m_hBitmap, m_scan0);
				m_hBitmap = IntPtr.Zero;
			}
			// The event fires once, after both handles are freed. Handlers must not use HDC or
			// Scan0.
			this.OnDisposed(EventArgs.Empty);
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDisposed
		{
			get { return m_bDisposed; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event EventHandler Disposed;
		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDisposed(EventArgs e)
		{
			if (Disposed != null)
			{
				Disposed(this, e);
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// 
		/// </summary>
		public PixelFormat PixelFormat
		{
			get { return m_pixelFormat; } 
		}
		/// <summary>
		/// 
		/// </summary>
		public IntPtr HBitmap 
		{ 
			get { return m_hBitmap; } 
		}
		/// <summary>
		/// 
		/// </summary>
		public IntPtr HDC 
		{ 
			// Reading this property may create the memory DC as a side effect. See GetHdc.
			get { return GetHdc(); } 
		}
		/// <summary>
		/// bitmap width in pixels
		/// </summary>
		public int Width
		{
			get { return m_width; }
		}

		/// <summary>
		/// bitmap height in pixels
		/// </summary>
		public int Height
		{
			get { return m_height; }
		}
		/// <summary>
		/// byte length of one line of bitmap
		/// </summary>
		public int Stride
		{
			get { return m_stride; }
		}
		/// <summary>
		/// pointer to memory block with bitmap content
		/// </summary>
		public IntPtr Scan0
		{
			// Scan0 points into memory owned by the DIB section, so it stays valid only until
			// Dispose.
			get { return m_scan0; }
		}
		#endregion

		// C/C++ reference : http://msdn.microsoft.com/library/en-us/gdi/bitmaps_9uyf.asp
		private struct BITMAPINFO 
		{
			/// <summary>
			/// This matches the native BITMAPINFO layout for BI_BITFIELDS. The three ints after the
			/// header are the red, green and blue masks that SetMask fills in.
			/// </summary>
			public BITMAPINFOHEADER bmiHeader;
			public int mask1, mask2, mask3;
		}

		/* C/C++ reference : http://msdn.microsoft.com/library/en-us/winui/winui/windowsuserinterface/resources/bitmaps/bitmapreference/bitmapstructures/bitmapinfoheader.asp */
		private struct BITMAPINFOHEADER
		{
			/// <summary>
			/// The field order and sizes must match the native BITMAPINFOHEADER, because the struct
			/// is passed by ref to CreateDIBSection.
			/// </summary>
			public int biSize; 
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		/// <summary>
		/// Mirroring of the blended image.
		/// </summary>
		public enum BlendMirroring
		{
			/// <summary>
			/// The values are bit flags tested with &amp;. Both equals Horizontal | Vertical, so it
			/// flips along both axes.
			/// </summary>
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Both = 3,
		}

		/// <summary>
		/// m_bDisposed guards Dispose so that it only releases once.
		/// </summary>
		private bool m_bDisposed;
		private PixelFormat m_pixelFormat;
		private int m_width, m_height;
		private int m_stride;
		/// <summary>
		/// m_scan0 is filled in by CreateDIBSection and is never freed on its own; it goes away
		/// with m_hBitmap.
		/// </summary>
		private IntPtr m_scan0;
		private IntPtr m_hBitmap;
		/// <summary>
		/// m_hOldObj is the object the memory DC held before the bitmap was selected into it.
		/// Dispose selects it back before deleting the DC.
		/// </summary>
		private IntPtr m_hDC, m_hOldObj;

		private delegate IntPtr AllocBmpDelegate(ref BITMAPINFO bi, int stride, ref IntPtr bits);
		private delegate bool FreeBmpDelegate(IntPtr hBitmap, IntPtr bits);

		/// <summary>
		/// Every allocation and release goes through these static delegates, which the static
		/// constructor sets.
		/// </summary>
		private static AllocBmpDelegate _AllocBmp;
		private static FreeBmpDelegate _FreeBmp;

		internal const int SRCCOPY = unchecked((int)0x00CC0020); /* dest = source */

		/// <summary>
		/// These are the biCompression values: BI_RGB for plain pixels, BI_BITFIELDS when explicit
		/// channel masks follow the header.
		/// </summary>
		private const int BI_RGB = 0;
		private const int BI_BITFIELDS = 3;

		/// <summary>
		/// Each GDI entry point is declared twice: once from coredll.dll for Windows CE, and once
		/// from gdi32.dll or user32.dll for desktop Windows. The wrapper methods below choose
		/// between them.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CreateDIBSection")] extern private static IntPtr CreateDIBSection_CE(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset);
		[DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")] extern private static IntPtr CreateDIBSection_DK(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset);
		[DllImport("coredll.dll")] extern private static IntPtr CreateBitmapFromPointer(ref BITMAPINFO pbmi, int iStride, IntPtr pvBits);

		[DllImport("coredll.dll", EntryPoint = "DeleteObject")] extern private static bool DeleteObject_CE(IntPtr hObject);
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")] extern private static bool DeleteObject_DK(IntPtr hObject);

		[DllImport("coredll.dll", EntryPoint = "CreateCompatibleDC")] extern private static IntPtr CreateCompatibleDC_CE(IntPtr hdc);
		[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")] extern private static IntPtr CreateCompatibleDC_DK(IntPtr hdc);

		[DllImport("coredll.dll", EntryPoint = "DeleteDC")] extern internal static bool DeleteDC_CE(IntPtr hdc);
		[DllImport("gdi32.dll", EntryPoint = "DeleteDC")] extern internal static bool DeleteDC_DK(IntPtr hdc);

		[DllImport("coredll.dll", EntryPoint = "GetDC")] extern private static IntPtr GetDC_CE(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint = "GetDC")] extern private static IntPtr GetDC_DK(IntPtr hWnd);

		[DllImport("coredll.dll", EntryPoint = "ReleaseDC")] extern private static int ReleaseDC_CE(IntPtr hWnd, IntPtr hDC);
		[DllImport("user32.dll", EntryPoint = "ReleaseDC")] extern private static int ReleaseDC_DK(IntPtr hWnd, IntPtr hDC);

		[DllImport("coredll.dll", EntryPoint = "SelectObject")] extern internal static IntPtr SelectObject_CE(IntPtr hdc, IntPtr hgdiobj);
		[DllImport("gdi32.dll", EntryPoint = "SelectObject")] extern internal static IntPtr SelectObject_DK(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("coredll.dll", EntryPoint = "BitBlt")] extern internal static bool BitBlt_CE(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
		[DllImport("gdi32.dll", EntryPoint = "BitBlt")] extern internal static bool BitBlt_DK(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

		[DllImport("coredll.dll", EntryPoint = "StretchBlt")] extern internal static bool StretchBlt_CE(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop);
		[DllImport("gdi32.dll", EntryPoint = "StretchBlt")] extern internal static bool StretchBlt_DK(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop);

		static VirtualBitmap()
		{
			// The delegates are bound once for each type, before any instance is built.
			_AllocBmp = new AllocBmpDelegate(AllocBmpAtProcessMem);
			_FreeBmp = new FreeBmpDelegate(FreeBmpProcessMem);
		}

		/// <summary>
		/// The masks give each channel's bits within a 16-bit pixel, in red, green, blue order. In
		/// 5:6:5, red is the top 5 bits (0xF800), green the middle 6 (0x07E0) and blue the low 5
		/// (0x001F).
		/// </summary>
		private void SetMask(ref BITMAPINFO pbmi, PixelFormat pixelFormat)
		{
			// mask for 16bpp RGB 5:6:5
			switch (pixelFormat)
			{
				case PixelFormat.Format16bppRgb555:
					pbmi.bmiHeader.biCompression = BI_BITFIELDS;
					pbmi.mask1 = 0x7C00; pbmi.mask2 = 0x03E0; pbmi.mask3 = 0x001F;
					break;
				case PixelFormat.Format16bppRgb565:
					pbmi.bmiHeader.biCompression = BI_BITFIELDS;
					pbmi.mask1 = 0xF800; pbmi.mask2 = 0x07E0; pbmi.mask3 = 0x001F;
					break;
				default:
					pbmi.bmiHeader.biCompression = BI_RGB;
					pbmi.mask1 = 0; pbmi.mask2 = 0; pbmi.mask3 = 0;
					break;
			}
		}

		private static IntPtr AllocBmpAtProcessMem(ref BITMAPINFO bi, int stride, ref IntPtr bits)
		{
			// The screen DC only supplies a device context for CreateDIBSection, and it is
			// released at once. Usage 0 means the colour table holds RGB values, and a zero
			// section handle lets the system allocate the pixel memory.
			IntPtr hdc = GetDC(IntPtr.Zero);
			IntPtr hBitmap = CreateDIBSection(hdc, ref bi, 0, ref bits, IntPtr.Zero, 0);
			ReleaseDC(IntPtr.Zero, hdc);
			return hBitmap;
		}

		private static bool FreeBmpProcessMem(IntPtr hBitmap, IntPtr bits)
		{
			// Only the handle is needed, because deleting the DIB section releases its pixel
			// memory as well.
			return DeleteObject(hBitmap);
		}

		private static IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset)
		{
			// Each wrapper checks the platform on every call and forwards to the CE or desktop
			// import with the same arguments.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return CreateDIBSection_CE(hdc, ref pbmi, iUsage, ref ppvBits, hSection, dwOffset);
			}
			else
			{
				return CreateDIBSection_DK(hdc, ref pbmi, iUsage, ref ppvBits, hSection, dwOffset);
			}
		}

		private static bool DeleteObject(IntPtr hObject)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return DeleteObject_CE(hObject);
			}
			else
			{
				return DeleteObject_DK(hObject);
			}
		}

		private static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return CreateCompatibleDC_CE(hdc);
			}
			else
			{
				return CreateCompatibleDC_DK(hdc);
			}
		}

		internal static bool DeleteDC(IntPtr hdc)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return DeleteDC_CE(hdc);
			}
			else
			{
				return DeleteDC_DK(hdc);
			}
		}

		private static IntPtr GetDC(IntPtr hWnd)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return GetDC_CE(hWnd);
			}
			else
			{
				return GetDC_DK(hWnd);
			}
		}

		private static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return ReleaseDC_CE(hWnd, hDC);
			}
			else
			{
				return ReleaseDC_DK(hWnd, hDC);
			}
		}

		internal static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return SelectObject_CE(hdc, hgdiobj);
			}
			else
			{
				return SelectObject_DK(hdc, hgdiobj);
			}
		}

		internal static bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return BitBlt_CE(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
			}
			else
			{
				return BitBlt_DK(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
			}
		}
		internal static bool StretchBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return StretchBlt_CE(hdcDest, nXDest, nYDest, nWidthDest, nHeightDest, hdcSrc, nXSrc, nYSrc, nWidthSrc, nHeightSrc, dwRop);
			}
			else
			{
				return StretchBlt_DK(hdcDest, nXDest, nYDest, nWidthDest, nHeightDest, hdcSrc, nXSrc, nYSrc, nWidthSrc, nHeightSrc, dwRop);
			}
		}

		internal IntPtr GetHdc()
		{
			// The DC is created on first use and cached, so repeated calls return the same handle.
			// If creation fails, zero is returned and the next call tries again.
			if (m_hDC == IntPtr.Zero)
			{
				IntPtr hdcScreen = GetDC(IntPtr.Zero);
				try
				{
					m_hDC = CreateCompatibleDC(hdcScreen);
					if (m_hDC != IntPtr.Zero)
					{
						// Selecting the bitmap makes GDI drawing on m_hDC write into this bitmap's
						// pixel memory. The previous object is kept for Dispose.
						m_hOldObj = SelectObject(m_hDC, this.HBitmap);
					}
				}
				finally
				{
					// The screen DC is only needed to create the compatible DC, so it is released
					// even if creation throws.
					ReleaseDC(IntPtr.Zero, hdcScreen);
				}
			}
			return m_hDC;
		}

		/// <summary>
		/// Blit from specified Graphics object to this bitmap
		/// </summary>
		/// <param name="gr"></param>
		/// <param name="xPos"></param>
		/// <param name="yPos"></param>
		public void BlitFrom(Graphics gr, Rectangle srcRect, int x, int y)
		{
			// GetHdc locks the Graphics object until ReleaseHdc, so the release sits in finally
			// and no GDI+ drawing on gr can happen in between.
			IntPtr hdc = gr.GetHdc();
			try
			{
				// The source rectangle is copied 1:1, with its top-left corner placed at (x, y) in
				// this bitmap.
				BitBlt(this.GetHdc(), x, y, srcRect.Width, srcRect.Height, hdc,
					srcRect.Left, srcRect.Top, SRCCOPY);
			}
			finally
			{
				if (hdc != IntPtr.Zero)
				{
					gr.ReleaseHdc(hdc);
				}
			}
		}

        /// <summary>
        /// Blit from specified Graphics object to this bitmap
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="xPos"></param>
        /// <param name="yPos"></param>
        public void BlitFrom(Graphics gr, Rectangle srcRect, Rectangle dstRect)
        {
            // When the sizes match, no scaling is needed and the plain BitBlt overload does the
            // work. Otherwise StretchBlt scales; for example a 100x50 source into a 200x100 target
            // doubles both axes.
            if (srcRect.Size == dstRect.Size)
            {
                this.BlitFrom(gr, srcRect, dstRect.X, dstRect.Y);
                return;
            }

            IntPtr hdc = gr.GetHdc();
            try
            {
                StretchBlt(this.GetHdc(), dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height, hdc,
                    srcRect.Left, srcRect.Top, srcRect.Width, srcRect.Height, SRCCOPY);
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                {
                    gr.ReleaseHdc(hdc);
                }
            }
        }

		/// <summary>
		/// Draws color semi-transparent rectangle into the bitmap.
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="color"></param>
		public void BlendRect(Rectangle rect, Color color)
		{
			this.BlendRect(rect.X, rect.Y, rect.Width, rect.Height, color);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="xPos"></param>
		/// <param name="yPos"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="color"></param>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="ref variables pUsed, pDest can't be freed earlier")]
		public void BlendRect(int xPos, int yPos, int width, int height, Color color)
		{
			// Other pixel formats, 555 included, return without drawing.
			if (m_pixelFormat != PixelFormat.Format16bppRgb565 && m_pixelFormat != PixelFormat.Format32bppRgb)
				return;

			bool rgb565 = m_pixelFormat == PixelFormat.Format16bppRgb565;
			// This is the stride counted in pixels rather than bytes. For example a 3-pixel-wide
			// 16bpp row has an 8-byte stride, so 4 ushorts.
			int addSizePerRow = this.Stride / (rgb565 ? 2 : 4);
			unsafe
			{
				ushort* pUsed = null;
                uint* pDest = null;
                if (rgb565)
				{
					// The rectangle is not clipped here, so callers must keep it inside the
					// bitmap. Only one of the two pointers is set, matching the format.
					pUsed = ((ushort*)Scan0) + (xPos + yPos * addSizePerRow);
				}
				else
				{
					pDest = ((uint*)Scan0) + (xPos + yPos * addSizePerRow);
				}

				uint rgb565R, rgb565G, rgb565B;
				rgb565R = (uint)color.R;
				rgb565G = (uint)color.G;
				rgb565B = (uint)color.B;

				uint a, invA, rgb565Ra, rgb565Ga, rgb565Ba;
				// a is the fill colour's own alpha and invA is the weight kept
				// from the existing pixel. For example, A = 128, red 255 over red 0 gives 255 *
				// 128 / 255 = 128. The largest sum, 255 * 255 = 65025, fits in uint.
				a = (uint)color.A;
				invA = 255 - a;
				rgb565Ra = rgb565R * a;
				rgb565Ga = rgb565G * a;
				rgb565Ba = rgb565B * a;

				if (rgb565)
				{
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							uint val = pUsed[x];
							// The 5:6:5 channels are widened to 8-bit scale with the low bits
							// zero. For example a red field of 0xF800 gives r = 248, and a blue
							// field of 1 gives b = 8.
							uint r = (uint)(val & 0xF800) >> 8;
							uint g = (uint)(val & 0x07E0) >> 3;
							uint b = (uint)(val & 0x001F) << 3;
							// The blended 8-bit values are packed back by keeping their top 5, 6
							// and 5 bits. For example red 255 becomes 0xFF00 after the shift and
							// 0xF800 after the mask.
							pUsed[x] = (ushort)(
								((ushort)((((rgb565Ra + r * invA) / 255) << 8) & 0xF800)) |
								((ushort)((((rgb565Ga + g * invA) / 255) << 3) & 0x07E0)) |
								((ushort)((((rgb565Ba + b * invA) / 255) >> 3) & 0x001F))
								);
						}
						// Only the row pointer moves; x indexes within the row.
						pUsed += addSizePerRow;
					}
				}
				else
				{
                    for (int y = 0; y < height; y++)
					{
                        for (int x = 0; x < width; x++)
						{
							uint val = pDest[x];
							uint r = (uint)(val & 0x00FF0000) >> 16;
							uint g = (uint)(val & 0x0000FF00) >> 8;
							uint b = (uint)(val & 0x000000FF);
                            // The final mask clears the top byte, so the unused alpha byte of
                            // Format32bppRgb is written as zero.
                            pDest[x] = (
								(((rgb565Ra + r * invA) / 255) << 16) |
								(((rgb565Ga + g * invA) / 255) << 8) |
								((rgb565Ba + b * invA) / 255)
                                ) & 0x00FFFFFF;
						}
                        pDest += addSizePerRow;
					}
				}
			}
		}

        /// <summary>
        /// Blend image over semi-transparent to the bitmap.
        /// </summary>
        /// <param name="srcX"></param>
        /// <param name="srcY"></param>
        /// <param name="dstX"></param>
        /// <param name="dstY"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="bmp"></param>
        /// <param name="mirroing"></param>
		public void BlendRect(Rectangle dstRect, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror)
		{
			this.BlendRect(dstRect.Left, dstRect.Top, dstRect.Width, dstRect.Height, bmp, srcX, srcY, mirror);
		}

        /// <summary>
        /// Blend image over semi-transparent to the bitmap.
        /// </summary>
        /// <param name="srcX"></param>
        /// <param name="srcY"></param>
        /// <param name="dstX"></param>
        /// <param name="dstY"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="bmp"></param>
        /// <param name="mirroing"></param>
        public void BlendRect(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror)
        {
            // Formats other than 565 and 32bpp RGB match no case, so nothing is drawn.
            switch (m_pixelFormat)
            {
                case PixelFormat.Format16bppRgb565:
                    this.BlendRect16(dstX, dstY, w, h, bmp, srcX, srcY, mirror);
                    break;

                case PixelFormat.Format32bppRgb:
                    this.BlendRect32(dstX, dstY, w, h, bmp, srcX, srcY, mirror);
                    break;
            }
        }

		/// <summary>
		/// Blend image over semi-transparent to the bitmap.
		/// </summary>
		/// <param name="srcX"></param>
		/// <param name="srcY"></param>
		/// <param name="dstX"></param>
		/// <param name="dstY"></param>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <param name="bmp"></param>
		/// <param name="mirroing"></param>
		public unsafe void BlendRect16(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror)
		{
			if (m_pixelFormat != PixelFormat.Format16bppRgb565)
				return;

			// A target rectangle wholly outside the bitmap is dropped. The clipping below then
			// trims the parts that hang over an edge.
			if (dstX + w <= 0 || dstY + h <= 0 || dstX >= m_width || dstY >= m_height)
				return;

			if (dstX < 0)
			{
				// Trimming on the left also moves the source start by the same amount. For example
				// dstX -5, w 20, srcX 0 becomes dstX 0, w 15, srcX 5.
				int d = -dstX; dstX = 0; w -= d; srcX += d;
			}
			if (dstX + w > m_width)
			{
				// Trimming on the right or bottom only shortens the size. For example width 100,
				// dstX 90, w 20 gives w 10. The source rectangle is not clipped, so it must lie
				// inside bmp.
				int d = dstX + w - m_width; w -= d;
			}
			if (dstY < 0)
			{
				int d = -dstY; dstY = 0; h -= d; srcY += d;
			}
			if (dstY + h > m_height)
			{
				int d = dstY + h - m_height; h -= d;
			}

			// The whole source bitmap is locked as 32bpp and read-only, and it is unlocked in
			// finally. The top byte of each source pixel is read as alpha.
			BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
			try
			{
				// Both steps are per-row element counts: 4-byte source pixels and 2-byte 5:6:5
				// target pixels.
				int srcAdd = bmpData.Stride / 4;
				int dstAdd = this.Stride / 2;
				uint* pSrc = (uint*)bmpData.Scan0;
				ushort* pDst = ((ushort*)(this.Scan0)) + dstX + dstY * dstAdd;

				if ((mirror & BlendMirroring.Vertical) == 0)
				{
					pSrc += srcY * srcAdd;
				}
				else
				{
					// With vertical mirroring, reading starts at row Height - srcY - 1 and moves
					// up one row each step. For example height 10 and srcY 2 start at row 7, then
					// 6, 5 and so on.
					pSrc += (bmp.Height - srcY - 1) * srcAdd;
					srcAdd = -srcAdd;
				}

				int startX, accX;
				if ((mirror & BlendMirroring.Horizontal) == 0)
				{
					startX = srcX;
					accX = 1;
				}
				else
				{
					// With horizontal mirroring, columns are read right to left. For example width
					// 8 and srcX 0 start at column 7 and step -1.
					startX = bmp.Width - srcX - 1;
					accX = -1;
				}
				for (int y = h; y > 0; y--)
				{
					for (int x = 0, xAcc = startX; x < w; ++x, xAcc += accX)
					{
						// The source channels are added without scaling by alpha, and only the
						// target is weighted by 255 - a. So the result is s + d * (255 - a) / 255,
						// which is the over operation for source colours already multiplied by
						// their alpha.
						uint s = pSrc[xAcc];
						uint d = pDst[x];
						uint a = s >> 24 & 0xFF;
						uint invA = 255 - a;
						uint sr = s >> 16 & 0xFF;
						uint sg = s >> 8 & 0xFF;
						uint sb = s & 0xFF;
						// These lines widen the target's 5:6:5 channels to 8-bit scale, as in the
						// colour overload of BlendRect.
						uint dr = d >> 8 & 0xF8;
						uint dg = d >> 3 & 0xFC;
						uint db = d << 3 & 0xF8;
						pDst[x] = (ushort)(((sr + dr * invA / 255) << 8 & 0xF800) | 
							((sg + dg * invA / 255) << 3 & 0x07E0) | 
							((sb + db * invA / 255) >> 3 & 0x001F));
					}
					// srcAdd may be negative after vertical mirroring, so this step walks the
					// source upward while the target walks down.
					pSrc += srcAdd; pDst += dstAdd;
				}
			}
			finally
			{
				bmp.UnlockBits(bmpData);
			}
		}

        /// <summary>
        /// Blend image over semi-transparent to the bitmap.
        /// </summary>
        /// <param name="srcX"></param>
        /// <param name="srcY"></param>
        /// <param name="dstX"></param>
        /// <param name="dstY"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="bmp"></param>
        /// <param name="mirroing"></param>
        public unsafe void BlendRect32(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror)
        {
            // This method repeats the clipping, mirroring and blending of BlendRect16, but for a
            // 4-byte target pixel.
            if (m_pixelFormat != PixelFormat.Format32bppRgb)
                return;

            if (dstX + w <= 0 || dstY + h <= 0 || dstX >= m_width || dstY >= m_height)
                return;

            if (dstX < 0)
            {
                int d = -dstX; dstX = 0; w -= d; srcX += d;
            }
            if (dstX + w > m_width)
            {
                int d = dstX + w - m_width; w -= d;
            }
            if (dstY < 0)
            {
                int d = -dstY; dstY = 0; h -= d; srcY += d;
            }
            if (dstY + h > m_height)
            {
                int d = dstY + h - m_height; h -= d;
            }

            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try
            {
                int srcAdd = bmpData.Stride / 4;
                int dstAdd = this.Stride / 4;
                uint* pSrc = (uint*)bmpData.Scan0;
                uint* pDst = ((uint*)(this.Scan0)) + dstX + dstY * dstAdd;

                if ((mirror & BlendMirroring.Vertical) == 0)
                {
                    pSrc += srcY * srcAdd;
                }
                else
                {
                    pSrc += (bmp.Height - srcY - 1) * srcAdd;
                    srcAdd = -srcAdd;
                }

                int startX, accX;
                if ((mirror & BlendMirroring.Horizontal) == 0)
                {
                    startX = srcX;
                    accX = 1;
                }
                else
                {
                    startX = bmp.Width - srcX - 1;
                    accX = -1;
                }
                for (int y = h; y > 0; y--)
                {
                    for (int x = 0, xAcc = startX; x < w; ++x, xAcc += accX)
                    {
                        uint s = pSrc[xAcc];
                        uint d = pDst[x];
                        uint a = s >> 24 & 0xFF;
                        uint invA = 255 - a;
                        uint sr = s >> 16 & 0xFF;
                        uint sg = s >> 8 & 0xFF;
                        uint sb = s & 0xFF;
                        uint dr = d >> 16 & 0x00FF;
                        uint dg = d >> 8 & 0x00FF;
                        uint db = d & 0x00FF;
                        // Each channel is masked to its own byte, so the top byte of the target
                        // pixel always ends up zero.
                        pDst[x] = (
                            ((sr + dr * invA / 255) << 16 & 0x00FF0000) |
                            ((sg + dg * invA / 255) << 8 & 0x0000FF00) |
                            ((sb + db * invA / 255) & 0x000000FF));
                    }
                    pSrc += srcAdd; pDst += dstAdd;
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }
        }
	}
}
