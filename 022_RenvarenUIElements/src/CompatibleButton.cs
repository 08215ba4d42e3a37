/*
 * Blends a translucent colour or bitmap region onto a Graphics target by one of three routes. The
 * first is the 16-bit RGB565 virtual back buffer registered as "BackBuffer". The second is the
 * native AlphaBlend export from coredll.dll on Windows CE 5 or later. The colour overload
 * otherwise falls back to GraphicsEx.BlendRectangle. Both overloads share one cached platform
 * flag, and a MissingMethodException from the native call clears it so later calls skip that
 * route. AppearanceObjects pairs a background brush with text, and its copy constructor duplicates
 * both.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements
{
	class AlphaBlendWorker
	{
		private enum BlendOperation : byte
		{
			AC_SRC_OVER = 0
		}

		private enum AlphaFormat : byte
		{
			AC_SRC_ALPHA_NO_ALPHA = 0,
			AC_SRC_ALPHA = 1,
			AC_SRC_ALPHA_NONPREMULT = 2
		}

		private struct BlendFunction
		{
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}        

		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern private int AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest,IntPtr hdcSrc, int xSrc, int ySrc, int cxSrc, int cySrc, BlendFunction blendFunction);

		/// <summary>
		/// Null until the first BlendRect call tests the platform; once it is set to false, by that
		/// test or by a MissingMethodException, the native route is skipped for the rest of the
		/// process.
		/// </summary>
		private static bool? _AlphaBlendSupported = null;

		public static void BlendRect(Graphics g, Rectangle rect, Color c)
		{
			// The back-buffer route is taken only when that bitmap is RGB565; the method then
			// returns without touching the native or managed routes.
			if (Renvaren.Drawing.VirtualBackBufferManager.BackBuffers.ContainsKey("BackBuffer"))
			{
				Renvaren.Drawing.VirtualBackBuffer b = Renvaren.Drawing.VirtualBackBufferManager.GetBackBuffer("BackBuffer");
				if (b != null)
				{
					Renvaren.Drawing.VirtualBitmap image = b.GetImage(g);
					if (image != null && image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppRgb565)
					{
						image.BlendRect(rect, c);
						return;
					}
				}
			}
			if (!_AlphaBlendSupported.HasValue)
				_AlphaBlendSupported = System.Environment.OSVersion.Platform == PlatformID.WinCE && System.Environment.OSVersion.Version.Major >= 5;

			if (_AlphaBlendSupported.Value)
			{
				try
				{
					// AlphaBlend stretches this 1x1 source pixel over the whole destination
					// rectangle. Translucency comes only from SourceConstantAlpha = c.A, since
					// AC_SRC_ALPHA_NO_ALPHA ignores per-pixel alpha; for example, c.A = 128 mixes
					// the colour in at about half strength.
					using (Bitmap srcBmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
					{
						srcBmp.SetPixel(0,0,c);
						using (Graphics srcgr = Graphics.FromImage(srcBmp))
						{
							IntPtr dstHdc = g.GetHdc();
							IntPtr srcHdc = srcgr.GetHdc();

							BlendFunction blendFunction = new BlendFunction();
							blendFunction.BlendOp = (byte)BlendOperation.AC_SRC_OVER;
							blendFunction.BlendFlags = 0;
							blendFunction.SourceConstantAlpha = c.A;
							blendFunction.AlphaFormat = (byte)AlphaFormat.AC_SRC_ALPHA_NO_ALPHA;

							// The finally releases both device contexts even when AlphaBlend
							// throws, so neither Graphics is left holding its HDC.
							try
							{
								AlphaBlend(dstHdc, rect.Left, rect.Top, rect.Width, rect.Height, srcHdc, 0, 0, 1, 1, blendFunction);
							}
							finally
							{
								srcgr.ReleaseHdc(srcHdc);
								g.ReleaseHdc(dstHdc);
							}
						}
						// Only a completed native blend returns here; a MissingMethodException
						// lands in the catch and then reaches the GraphicsEx fallback in the same
						// call.
						return;
					}
				}
				catch (MissingMethodException )
				{
					// Clearing the flag makes later calls skip the native attempt.
					_AlphaBlendSupported = false;
				}
			}
			Renvaren.Drawing.GraphicsEx.BlendRectangle(g, rect, c);
		}

		/// <summary>
		/// Copies a w×h block of bmp starting at (srcX, srcY) to (dstX, dstY) without scaling.
		/// AC_SRC_ALPHA uses the bitmap's per-pixel alpha, further scaled by srcAlpha. There is no
		/// managed fallback: when the native route is unavailable, the method returns without
		/// drawing.
		/// </summary>
		public static void BlendRect(Graphics g, int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, byte srcAlpha)
		{
			if (!_AlphaBlendSupported.HasValue)
				_AlphaBlendSupported = System.Environment.OSVersion.Platform == PlatformID.WinCE && System.Environment.OSVersion.Version.Major >= 5;

			if (_AlphaBlendSupported.Value)
			{
				try
				{
					using (Graphics srcgr = Graphics.FromImage(bmp))
					{
						IntPtr dstHdc = g.GetHdc();
						IntPtr srcHdc = srcgr.GetHdc();

						BlendFunction blendFunction = new BlendFunction();
						blendFunction.BlendOp = (byte)BlendOperation.AC_SRC_OVER;
						blendFunction.BlendFlags = 0;
						blendFunction.SourceConstantAlpha = srcAlpha;
						blendFunction.AlphaFormat = (byte)AlphaFormat.AC_SRC_ALPHA;

						try
						{
							AlphaBlend(dstHdc, dstX, dstY, w, h, srcHdc, srcX, srcY, w, h, blendFunction);
						}
						finally
						{
							srcgr.ReleaseHdc(srcHdc);
							g.ReleaseHdc(dstHdc);
						}
					}
				}
				catch (MissingMethodException)
				{
					_AlphaBlendSupported = false;
				}
			}
		}

	}

	#region AppearanceObjects
	class AppearanceObjects
	{
		public AppearanceObjects(){}

		/// <summary>
		/// Background is copied into a fresh UIBrush only when UIBrush.IsNull rejects it as null,
		/// and Text is cloned only when present; any field skipped stays null.
		/// </summary>
		public AppearanceObjects(AppearanceObjects obj)
		{
			if (!UIBrush.IsNull(obj.Background))
			{
				this.Background = new UIBrush();
				Background.Copy(obj.Background);
			}

			if (obj.Text != null)
				this.Text = (UIText) obj.Text.Clone();
		}

		public UIBrush Background;
		public UIText Text;
	}
	#endregion

}
