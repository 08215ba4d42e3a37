/*
 * Replaces the standard View drawing cache with its own bitmap: BuildDrawingCache renders the cell
 * into a reused Bitmap, and GetDrawingCache returns it. The _cacheInvalidated flag, set by the
 * invalidation, layout and cache-setting overrides, decides when that bitmap is drawn again.
 * DrawingCacheEnabled must be on for any bitmap to be built, and KeepCacheBitmap decides whether
 * DestroyDrawingCache frees the bitmap or only marks it stale. The bitmap is recycled on disposal.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Renvaren.Controls.Tools
{
	/// <summary>
	/// Base ListView cell which caches drawing and allows custom layout.
	/// </summary>
	public class BaseListCell : ViewGroup
	{
		#region fields and constructors

		Bitmap _drawingCache;
		/// <summary>
		/// Set by invalidation, layout changes and cache-setting changes; cleared only after a
		/// render into the bitmap completes.
		/// </summary>
		bool _cacheInvalidated;
		bool _drawingCacheEnabled;
		/// <summary>
		/// Allows one gen-0 collection after a failed bitmap allocation; a successful allocation
		/// resets it.
		/// </summary>
		bool _gcWasJustCalled;
		bool _keepCacheBitmap = true;

		public BaseListCell(Context context)
			: base(context)
		{
		}

		public BaseListCell(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base(handle, transfer)
		{
		}
		#endregion

		#region public methods

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				DestroyCache();
			}
			base.Dispose(disposing);
		}

		void DestroyCache()
		{
			if(_drawingCache != null)
			{
				_drawingCache.Recycle();
				_drawingCache = null;
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Enables caching of a bitmap instance of this cell rendering.
		/// </summary>
		public bool KeepCacheBitmap
		{
			get
			{
				return _keepCacheBitmap;
			}
			set
			{
				_keepCacheBitmap = value;
				// Turning retention off frees the bitmap only if it is already stale; a current
				// bitmap stays until the next DestroyDrawingCache call.
				if(!_keepCacheBitmap && _cacheInvalidated && _drawingCache != null)
				{
					_drawingCache.Recycle();
					_drawingCache = null;
				}
			}
		}
		#endregion

		#region Drawing cache handling
		public override bool DrawingCacheEnabled
		{
			get
			{
				return _drawingCacheEnabled;
			}
			set
			{
				_drawingCacheEnabled = value;
				// Any assignment, even of the same value, drops the bitmap, so the next build
				// starts with a new one.
				DestroyCache();
			}
		}

		public override Color DrawingCacheBackgroundColor
		{
			get
			{
				return base.DrawingCacheBackgroundColor;
			}
			set
			{
				if(base.DrawingCacheBackgroundColor != value)
				{
					_cacheInvalidated = true;
					base.DrawingCacheBackgroundColor = value;
				}
			}
		}

		public override DrawingCacheQuality DrawingCacheQuality
		{
			get
			{
				return base.DrawingCacheQuality;
			}
			set
			{
				if(base.DrawingCacheQuality != value)
				{
					_cacheInvalidated = true;
					base.DrawingCacheQuality = value;
				}
			}
		}

		public override Bitmap GetDrawingCache(bool autoScale)
		{
			if(!_drawingCacheEnabled)
			{
				return null;
			}

			BuildDrawingCache(autoScale);
			return _drawingCache;
		}

		public override void DestroyDrawingCache()
		{
			// With retention on, the bitmap is kept for the next build to reuse and is only marked
			// for repainting.
			if(KeepCacheBitmap)
			{
				_cacheInvalidated = true;
			}
			else
			{
				DestroyCache();
			}
		}
		public override void BuildDrawingCache(bool autoScale)
		{
			if(_drawingCacheEnabled)
			{
				if(_drawingCache == null || _cacheInvalidated)
				{
					int width = Right - Left;
					int height = Bottom - Top;

					// A view that has not been laid out has no size, so nothing is built and any
					// older bitmap stays as it was.
					if(width <= 0 || height <= 0)
					{
						return;
					}

					// A non-zero background colour fills every pixel, so the bitmap can then be
					// treated as opaque.
					bool opaque = (int)DrawingCacheBackgroundColor != 0 || IsOpaque;
					bool clear = ((int)DrawingCacheBackgroundColor != 0);

					if(_drawingCache != null)
					{
						// A size change forces a new bitmap; a bitmap of the same size is reused.
						if(_drawingCache.Width != width || _drawingCache.Height != height)
						{
							_drawingCache.Recycle();
							_drawingCache = null;
						}
					}
					if(_drawingCache == null)
					{
						Bitmap.Config quality = Bitmap.Config.Argb8888;
						// Low quality picks a 16-bit format: Rgb565 when no alpha is needed and
						// Argb4444 otherwise; every other quality uses Argb8888.
						if(DrawingCacheQuality == DrawingCacheQuality.Low)
						{
							if(!opaque)
							{
								quality = Bitmap.Config.Argb4444;
							}
							else
							{
								quality = Bitmap.Config.Rgb565;
							}
						}
						try
						{
							_drawingCache = Bitmap.CreateBitmap(width, height, quality);
							_drawingCache.Density = (int)Resources.DisplayMetrics.DensityDpi;
							_gcWasJustCalled = false;
						}
						catch(Java.Lang.OutOfMemoryError)
						{
							// If there is not enough memory to create the bitmap cache, just
							// ignore the issue as bitmap caches are not required to draw the
							// view hierarchy

							_drawingCache = null;
							// Only the first failure after a success triggers a collection; later
							// failures return without one and leave no cache.
							if(!_gcWasJustCalled)
							{
								System.GC.Collect(0);
								_gcWasJustCalled = true;
							}
							return;
						}
					}

					Canvas cache = new Canvas(_drawingCache);
					if(clear)
					{
						_drawingCache.EraseColor((int)DrawingCacheBackgroundColor);
					}
					else if(_cacheInvalidated)
					{
						// Without a background colour, a stale reused bitmap still holds the old
						// image, so it is wiped to transparent before redrawing.
						_drawingCache.EraseColor(Color.Transparent.ToArgb());
					}

					ComputeScroll();
					int restoreCount = cache.Save();

					// Shifting by the negative scroll offset makes the cache hold the scrolled
					// content as the view itself shows it.
					cache.Translate(-ScrollX, -ScrollY);

					Draw(cache);

					cache.RestoreToCount(restoreCount);
					_cacheInvalidated = false;
				}
			}
		}
		#endregion

		#region Invalidation methods

		public override void Invalidate()
		{
			_cacheInvalidated = true;
			base.Invalidate();
		}

		/// <summary>
		/// With caching on, a partial invalidation becomes a full one so the whole bitmap is marked
		/// stale.
		/// </summary>
		public override void Invalidate(int l, int t, int r, int b)
		{
			if(_drawingCacheEnabled)
			{
				Invalidate();
			}
			else
			{
				base.Invalidate(l, t, r, b);
			}
		}

		public override void Invalidate(Rect dirty)
		{
			if(_drawingCacheEnabled)
			{
				Invalidate();
			}
			else
			{
				base.Invalidate(dirty);
			}
		}

		#endregion

		#region OnLayout override
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			// Positions no children; a subclass lays out its own content after calling this, which
			// only marks the cache stale when the bounds changed.
			if(changed)
			{
				_cacheInvalidated = true;
			}
		}
		#endregion
	}
}
