/*
 * An abstract Android ViewGroup that shows a vertical, scrollable list of rows whose count,
 * heights, views and solid colors come from a subclass. A touch moves the list through ScrollList,
 * which sets a target top and calls LayoutRows. LayoutRows clamps that target in GetTop, sends
 * rows that have left the clip band to a reuse cache, fills the gaps with FillListDown and
 * FillListUp, and stacks the rows with PositionItems. After release, Draw advances a Dynamics
 * object once per frame and keeps invalidating until the fling or the rubber-band return ends.
 * _firstItemPosition, _lastItemPosition and _onScreenViews always move together; in endless mode
 * the positions can leave 0..RowCount-1 and are wrapped by GetPosition and GetPeriod. A nested
 * ScrollBar fades a self-drawn thumb, and separators are drawn between rows.
 */
using System;
using System.Collections.Generic;
using Java.Lang;
using Java.IO;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Views.Animations;

namespace Renvaren.Controls.Tools
{
	public abstract class BaseListView : ViewGroup
	{
		/// <summary>
		/// Passed as the units argument of ComputeCurrentVelocity. Samples are per millisecond, so
		/// multiplying by 1000 gives a velocity in pixels per second, which is the scale
		/// Dynamics.Update expects.
		/// </summary>
		private static int PixelsPerSecond = 1000;

		protected static int InvalidIndex = -1;
		protected static int InvalidPointerId = -1;

		/// <summary>
		/// The part of an overscroll that LayoutRows holds back and does not draw (overshoot minus
		/// the damped amount). EndTouch and ScrollBy use it to start the return, and StartTouch and
		/// Draw add it back into _listTopStart.
		/// </summary>
		private int _overshootOffset;
		/// <summary>
		/// Default fraction of an overscroll that is shown. It is handed to Dynamics, and the
		/// Overshoot property clamps it to 0..1.
		/// </summary>
		private float _overshootCoeficient = 0.33f;

		private TouchState _touchState;
		private int _touchStartX;
		private int _touchStartY;
		internal int _activePointerId = InvalidPointerId;
		/// <summary>
		/// Top of the list when the current drag began. ScrollList adds the drag distance to it to
		/// get _listTop.
		/// </summary>
		private int _listTopStart;

		/// <summary>
		/// _listTop is the requested top of the content. _listTopOffset is the summed height of
		/// rows removed above it (positive) or added above it (negative) since the anchor, so
		/// _listTop + _listTopOffset is where the first on-screen row goes.
		/// </summary>
		private int _listTop;
		private int _listTopOffset;

		protected internal BaseListView(Android.Content.Context context) : base(context)
		{
			Initialize();
		}

		protected TouchState ListState
		{
			get
			{
				return _touchState;
			}
		}

		protected int FirstItem
		{
			get
			{
				return _firstItemPosition;
			}
		}

		protected int FirstItemY
		{
			get
			{
				// Gives 0 when no row is on screen.
				return _onScreenViews.Count > 0 ? _onScreenViews[0].Top : 0;
			}
		}

		protected bool CachingStarted
		{
			get
			{
				return _cachingStarted;
			}
		}

		/// <summary>
		/// Kept in top-to-bottom order; entry i shows logical position _firstItemPosition + i.
		/// Every method that adds or removes rows updates this list and the two position fields
		/// together.
		/// </summary>
		private List<View> _onScreenViews = new List<View>();
		internal List<View> OnScreenViews
		{
			get
			{
				return _onScreenViews;
			}
		}

		/// <summary>
		/// Pool of detached row views. GetCachedView pops the most recently added one and hands it
		/// to GetRowView for reuse.
		/// </summary>
		private List<View> _cachedItemViews = new List<View>();
		/// <summary>
		/// Logical indices of the first and last on-screen rows. _lastItemPosition ==
		/// _firstItemPosition - 1 means no rows, and the fill loops start from that state.
		/// </summary>
		private int _firstItemPosition;
		private int _lastItemPosition;
		private VerticalVelocityTracker _velocityTracker;
		private float _maximumVelocity;
		private Dynamics _dynamics;
		private Color _backgroundColor = Color.Transparent;
		private bool _clipToPadding;

		private RectF _clipTempRect;
		private Path _clipRoundRectPath;
		private float _cornerRadius;
		private int _oldClippingTop;

		private Action _longPressAction;

		/// <summary>
		/// Clamped to 0..1, so a factor of 1.4 reads as 1 and -0.2 reads as 0. GetTop damps
		/// overscroll only when the value is strictly between 0 and 1.
		/// </summary>
		private float Overshoot
		{
			get
			{
				float overshootFactor = _dynamics == null ? _overshootCoeficient : _dynamics.OvershootFactor;
				if(overshootFactor < 0)
					overshootFactor = 0;
				if(overshootFactor > 1)
					overshootFactor = 1;
				return overshootFactor;
			}
		}

		/// <summary>
		/// Set by CreateScrollingCache when a scroll starts; cleared later by the posted
		/// _clearScrollingCache action. PositionItems uses it to turn on the drawing cache of rows
		/// added during the scroll.
		/// </summary>
		private bool _cachingStarted;
		private bool _scrollingCacheEnabled;
		private Action _clearScrollingCache;
		private ScrollBar _scrollCache;
		private int _separatorColorTop;
		private int _separatorColorBottom;
		private int _separatorHeight;
		private bool _endless;

		/// <summary>
		/// Holds a position asked of EnsureVisible while Height was still 0. OnSizeChanged replays
		/// it, and any ScrollList call cancels it.
		/// </summary>
		internal int _delayedEnsureVisiblePosition;

		/// <summary>
		/// Switching mode rebuilds every row. The setter reads _onScreenViews[0], so at least one
		/// row must be on screen when it runs.
		/// </summary>
		protected bool Endless
		{
			get
			{
				return _endless;
			}
			set
			{
				_endless = value;
				_listTopStart = _onScreenViews[0].Top;
				_listTop = _listTopStart;
				_listTopOffset = 0;
				ClearOnScreenViews(null);
				int C = RowCount;

				if(!_endless)
				{
					// Leaving endless mode folds the first position back into 0..RowCount-1.
					_firstItemPosition = GetPosition(_firstItemPosition, C);

					// Walks down from the first row, taking each row height from the visible
					// height. If that reaches the last row with room left, it walks the first row
					// upward to fill the room. Example: height 500, ten 100px rows, first 8. The
					// last row becomes 9 with 300 left, and the first moves up to 5, leaving 0.
					int scrolledDistance = ClippingListBottom - ClippingListTop;
					C--;
					_lastItemPosition = _firstItemPosition - 1;
					for(; scrolledDistance > 0 && _lastItemPosition < C; scrolledDistance -= GetRowHeight(_lastItemPosition))
						_lastItemPosition++;
					if(_lastItemPosition == C)
						for(; _firstItemPosition > 0 && scrolledDistance > 0; scrolledDistance -= GetRowHeight(_firstItemPosition))
							_firstItemPosition--;
					// A negative remainder is how far the counted rows run past the bottom. It
					// becomes the start top, which moves the rows up by that amount.
					_listTopStart = scrolledDistance >= 0 ? 0 : scrolledDistance;
					_listTop = _listTopStart;
				}
				// Resetting the last position makes FillListDown start again at the first row.
				_lastItemPosition = _firstItemPosition - 1;
				FillListDown(_listTopStart, 0);
				PositionItems(_listTop);
				LayoutRows();
			}
		}

		private bool IsDisposed
		{
			get;
			set;
		}

		/// <summary>
		/// IsDisposed is set before anything else so that a _clearScrollingCache action already
		/// posted does nothing when it runs. Each Java peer owned by the list is released, and the
		/// ScrollBar runnable is removed from the queue first.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			IsDisposed = true;
			if(disposing)
			{
				if(_scrollCache != null)
				{
					this.RemoveCallbacks(_scrollCache);
					_scrollCache.Dispose();
					_scrollCache = null;
				}

				if(_clipTempRect != null)
				{
					_clipTempRect.Dispose();
					_clipTempRect = null;
				}

				if(_clipRoundRectPath != null)
				{
					_clipRoundRectPath.Dispose();
					_clipRoundRectPath = null;
				}

				if(_separatorPaint != null)
				{
					_separatorPaint.Dispose();
					_separatorPaint = null;
				}

				RemoveAllViews();
				foreach(View v in _onScreenViews)
				{
					if(v != null)
						v.Dispose();
				}
				foreach(View v in _cachedItemViews)
				{
					if(v != null)
						v.Dispose();
				}
				_onScreenViews.Clear();
				_cachedItemViews.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The base padding clip is switched off while _clipToPadding is set to true, because
		/// DispatchDraw clips to the ClippingListTop..ClippingListBottom band itself. The base
		/// background is made transparent because Draw paints _backgroundColor inside the rounded
		/// clip.
		/// </summary>
		private void Initialize()
		{
			SetScrollContainer(true);
			SetWillNotDraw(false);
			AlwaysDrawnWithCacheEnabled = false;
			ScrollingCacheEnabled = true;
			ScrollEnabled = true;
			base.SetClipToPadding(false);
			_clipToPadding = true;

			var configuration = ViewConfiguration.Get(Context);
			// The touch slop becomes the default scroll threshold. The minimum fling speed becomes
			// the speed below which Dynamics stops, and it loses 3% of its velocity on each
			// Update.
			ScrollThreshold = configuration.ScaledTouchSlop;
			_maximumVelocity = configuration.ScaledMaximumFlingVelocity;
			_dynamics = new Dynamics(0.97f, configuration.ScaledMinimumFlingVelocity, _overshootCoeficient);

			_scrollCache = new ScrollBar(configuration);
			_delayedEnsureVisiblePosition = InvalidIndex;
			base.SetBackgroundColor(Color.Transparent);
		}

		/// <summary>
		/// Only stores the color; Draw paints it, so the rounded-corner clip applies to it.
		/// </summary>
		public override void SetBackgroundColor(Color color)
		{
			_backgroundColor = color;
		}

		/// <summary>
		/// Only stores the flag. The base clip stays off, and DispatchDraw applies its own band
		/// clip when the flag is true.
		/// </summary>
		public override void SetClipToPadding(bool clipToPadding)
		{
			_clipToPadding = clipToPadding;
		}

		public int ScrollThreshold
		{
			get;
			set;
		}

		protected bool ClipToPadding
		{
			get
			{
				return _clipToPadding;
			}
			set
			{
				SetClipToPadding(value);
			}
		}

		/// <summary>
		/// Turning the cache off while it is on posts a clear of any drawing cache already in use.
		/// </summary>
		public bool ScrollingCacheEnabled
		{
			get
			{
				return _scrollingCacheEnabled;
			}
			set
			{
				if(_scrollingCacheEnabled && !value)
					ClearScrollingCache();
				_scrollingCacheEnabled = value;
			}
		}

		/// <summary>
		/// A positive radius builds the clip path. Zero or a negative value leaves the old path in
		/// place, but Draw skips clipping whenever the radius is not positive.
		/// </summary>
		public float CornerRadius
		{
			get
			{
				return _cornerRadius;
			}
			set
			{
				_cornerRadius = value;
				if(_cornerRadius > 0)
					CreateClippingPath();
				Invalidate();
			}
		}

		public virtual int ScrollIndicatorWidth
		{
			get
			{
				return _scrollCache.ScrollBarSize;
			}
			set
			{
				// Negative values become 0. A width of 0 hides the thumb, because DrawScrollBar
				// draws only when the width is positive.
				_scrollCache.ScrollBarSize = value <= 0 ? 0 : value;
			}
		}

		/// <summary>
		/// The corner radius of the new drawable is taken from the current ScrollIndicatorWidth, so
		/// set the width before the color.
		/// </summary>
		public virtual void SetScrollIndicatorColor(int color)
		{
			Drawable d = GetScrollBarDrawer(color);
			_scrollCache.ScrollBarDrawer = d;
		}

		public bool ScrollEnabled
		{
			get;
			set;
		}

		public override void OnWindowFocusChanged(bool hasWindowFocus)
		{
			base.OnWindowFocusChanged(hasWindowFocus);

			// Dropping to Resting also ends a fling, because Draw steps Dynamics only in the Fling
			// state.
			if(!hasWindowFocus)
				_touchState = TouchState.Resting;
		}
		/// <summary>
		/// Acts only when scrolling is enabled and the touch falls inside the clip band. A Down
		/// during a fling becomes Scroll in StartTouch, stops Dynamics and claims the gesture. Any
		/// other Down returns false so the row children get it. A Move in the Click state is
		/// claimed once StartScrollIfNeeded sees the threshold passed.
		/// </summary>
		public override bool OnInterceptTouchEvent(MotionEvent e)
		{
			if(ScrollEnabled)
			{
				int top = ClippingListTop;
				System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, top, Width, ClippingListBottom - top);
				if(rect.Contains(e.GetX(), e.GetY()))
				{
					MotionEventActions action = e.Action;
					switch(action & MotionEventActions.Mask)
					{
						case MotionEventActions.Down:
							StartTouch(e);
							if(ListState == TouchState.Scroll)
							{
								_dynamics.Stop();
								RequestDisallowInterceptTouchEvent(true);
								return true;
							}
							ClearScrollingCache();
							break;

						case MotionEventActions.Move:
							if(ListState == TouchState.Click)
								return StartScrollIfNeeded(e);
							break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false when there are no rows, so the touch goes to the parent. Down has no case
		/// here; StartTouch runs from OnInterceptTouchEvent. A velocity tracker is taken from the
		/// pool on the first event and returned to it in EndTouch.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if(_onScreenViews.Count == 0)
				return false;
			if(Enabled)
			{
				if(_velocityTracker == null)
					_velocityTracker = VerticalVelocityTracker.Obtain();
				_velocityTracker.AddMovement(e);
				MotionEventActions action = e.Action;
				switch(action & MotionEventActions.Mask)
				{
					case MotionEventActions.Move:
					{
						if(ListState == TouchState.Click)
							StartScrollIfNeeded(e);
						if(ScrollEnabled && ListState == TouchState.Scroll)
						{
							// The drag is measured from _touchStartY and added to _listTopStart by
							// ScrollList. LayoutRows moves _touchStartY when it clamps, so
							// dragging back reacts at once.
							int index2 = e.FindPointerIndex(_activePointerId);
							int movedY = (int)e.GetY(index2);
							ScrollList(movedY - _touchStartY);
						}
					}
					break;

					case MotionEventActions.Up:
					{
						float velocity = 0;
						// A release still in Click is a tap on the row under the pointer. A
						// release in Scroll reads the velocity in pixels per second, capped at the
						// system maximum fling speed.
						if(ListState == TouchState.Click)
						{
							int index = e.FindPointerIndex(_activePointerId);
							ClickChildAt((int)e.GetX(index), (int)e.GetY(index), false);
						}
						else if(ScrollEnabled && ListState == TouchState.Scroll)
						{
							_velocityTracker.ComputeCurrentVelocity(PixelsPerSecond, _maximumVelocity);
							velocity = _velocityTracker.GetYVelocity(_activePointerId);
						}
						EndTouch(velocity);
						break;
					}

					case MotionEventActions.Cancel:
						EndTouch(0);
						ClearScrollingCache();
						break;

					case MotionEventActions.PointerUp:
						OnSecondaryPointerUp(e);
						// Re-anchors at the current first row so the next Move delta, which is
						// measured against the new active pointer's start, does not jump.
						_listTopStart = _onScreenViews.Count > 0 ? _onScreenViews[0].Top : 0;
						_listTopOffset = 0;
						break;
				}
			}
			return true;
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureSpecMode heightMode = MeasureSpec.GetMode(heightMeasureSpec);
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			int count = RowCount;
			int separator = SeparatorHeight;
			// int.MinValue is the bit pattern of MeasureSpecMode.AtMost. In that mode the height
			// shrinks to the rows plus separators and stops once the limit is reached. Example:
			// limit 500, three 100px rows and 1px separators give 100 + 101 + 101 = 302.
			if((int)heightMode == int.MinValue && count > 0)
			{
				int index = 0, h = 0;
				for(; h < height && index < count; index++)
				{
					h = h + GetRowHeight(index) + (index > 0 ? separator : 0);
				}
				height = System.Math.Min(h, height);
			}

			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// The given bounds are ignored; rows are always placed from the list's own scroll
			// state.
			LayoutRows();
		}

		protected internal abstract int RowCount { get; }
		protected internal abstract int GetRowHeight(int position);
		/// <summary>
		/// reuseView is null when the cache is empty. position is 0..RowCount-1, and period tells
		/// which copy of the data an endless list is showing.
		/// </summary>
		protected internal abstract View GetRowView(View reuseView, int position, int period);
		/// <summary>
		/// Applied as the row's drawing-cache background color in AddAndMeasureChild.
		/// </summary>
		protected internal abstract int GetRowSolidColor(int position);

		/// <summary>
		/// Any overscroll held back is scrolled away first, so the drag starts from the drawn
		/// position. A touch during a fling catches the list in the Scroll state; any other touch
		/// starts Click and arms the long-press timer.
		/// </summary>
		private void StartTouch(MotionEvent e)
		{
			if(_overshootOffset != 0)
				ScrollList(-_overshootOffset);
			_activePointerId = e.GetPointerId(0);
			_touchStartX = (int)e.GetX();
			_touchStartY = (int)e.GetY();
			_listTopStart = _onScreenViews.Count > 0 ? _onScreenViews[0].Top + _overshootOffset : 0;
			_listTopOffset = 0;
			if(ListState == TouchState.Fling)
			{
				_touchState = TouchState.Scroll;
			}
			else
			{
				StartLongPressCheck();
				_touchState = TouchState.Click;
			}
		}

		/// <summary>
		/// Releasing from Scroll with a velocity, or with overscroll still held, starts Dynamics
		/// and moves to Fling, and Draw then drives the motion. With zero velocity the held
		/// overshoot is passed as the start velocity. The negated OvershootDistance then makes
		/// Update return the bounce-back steps.
		/// </summary>
		private void EndTouch(float velocity)
		{
			if(_velocityTracker != null)
			{
				_velocityTracker.Recycle();
				_velocityTracker = null;
			}

			RemoveCallbacksOrNothing(_longPressAction);
			if(ListState == TouchState.Scroll && _dynamics != null)
			{
				if(velocity != 0 || _overshootOffset != 0)
				{
					_dynamics.Start(velocity == 0 ? _overshootOffset : velocity);
					_dynamics.OvershootDistance = -_overshootOffset;
					_touchState = TouchState.Fling;
					Invalidate();
					_activePointerId = InvalidPointerId;
					return;
				}
			}
			_touchState = TouchState.Resting;
			_activePointerId = InvalidPointerId;
		}

		private void OnSecondaryPointerUp(MotionEvent e)
		{
			int action = (int)e.Action;
			// Pulls the index of the lifted pointer out of the action bits. If it was the active
			// pointer, one of the first two pointers takes over. The start coordinates are
			// re-anchored and the velocity history is cleared so the switch causes no jump or
			// false fling.
			int pointerIndex = (action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
			int pointerId = e.GetPointerId(pointerIndex);
			if(pointerId == _activePointerId)
			{
				// This was our active pointer going up. Choose a new
				// active pointer and adjust accordingly.
				int newPointerIndex = pointerIndex == 0 ? 1 : 0;
				_touchStartX = (int)e.GetX(newPointerIndex);
				_touchStartY = (int)e.GetY(newPointerIndex);
				_activePointerId = e.GetPointerId(newPointerIndex);
				if(_velocityTracker != null)
					_velocityTracker.Clear();
			}
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			// The first time a real width appears, a full layout runs. On later size changes the
			// existing rows are re-measured at the new content width. If the last row then ends
			// above the bottom, a one-shot flag makes LayoutRows accept the current top and
			// refill.
			if(oldw == 0 && w > 0)
			{
				LayoutRows();
			}
			else
			{
				int pos = _firstItemPosition;
				int wSpec = MeasureSpec.MakeMeasureSpec(w - ContentIndentLeft - ContentIndentRight, MeasureSpecMode.Exactly);

				foreach(View v in _onScreenViews)
				{
					int b = GetRowHeight(GetPosition(pos, RowCount));
					v.Measure(wSpec, MeasureSpec.MakeMeasureSpec(b, MeasureSpecMode.Exactly));
					pos++;
				}

				int count = _onScreenViews.Count;
				if(count > 0 && _onScreenViews[count - 1].Bottom < Height)
				{
					_fixPositionAfterResize = true;
					LayoutRows();
				}
			}

			// The clip path depends on Width and Height, so it is rebuilt here, and an
			// EnsureVisible that waited for a height is replayed.
			CreateClippingPath();
			if(_delayedEnsureVisiblePosition != InvalidIndex)
				EnsureVisible(_delayedEnsureVisiblePosition);
		}

		/// <summary>
		/// Builds a square rectangle above ClippingListTop joined to a rounded rectangle from there
		/// to Height, so only the list band gets rounded corners. The top used is stored so that
		/// Draw rebuilds the path when ClippingListTop changes.
		/// </summary>
		private void CreateClippingPath()
		{
			float cornerRadius = _cornerRadius;
			if(cornerRadius > 0)
			{
				if(_clipTempRect == null)
					_clipTempRect = new RectF();
				if(_clipRoundRectPath == null)
					_clipRoundRectPath = new Path();
				int top = ClippingListTop;
				int w = Width;
				_clipRoundRectPath.Reset();
				_clipRoundRectPath.AddRect(0, 0, w, top, Path.Direction.Cw);
				_clipTempRect.Set(0, top, w, Height);
				_clipRoundRectPath.AddRoundRect(_clipTempRect, new float[]{
					cornerRadius, cornerRadius, cornerRadius, cornerRadius,
					cornerRadius, cornerRadius, cornerRadius, cornerRadius

				}, Path.Direction.Cw);
				_oldClippingTop = top;
			}
		}

		/// <summary>
		/// The x value is ignored, and calls made during Scroll or Fling are ignored. From Resting
		/// it re-anchors at the drawn position, moves, and, if the move overscrolled, starts a
		/// zero-velocity Fling that bounces back.
		/// </summary>
		public override void ScrollBy(int x, int y)
		{
			if(_onScreenViews.Count > 0)
			{
				if(ListState == TouchState.Resting)
				{
					_listTopStart = _onScreenViews[0].Top + _overshootOffset;
					_listTopOffset = 0;
					ScrollList(y);

					if(_dynamics != null && _overshootOffset != 0)
					{
						_dynamics.Start(0);
						_dynamics.OvershootDistance = _overshootOffset != 0 ? -_overshootOffset : 0;
						_touchState = TouchState.Fling;
						Invalidate();
					}
				}
				else if(ListState == TouchState.Click)
					ScrollList(y);
			}
		}

		/// <summary>
		/// Intentionally empty: the list moves only through touch, ScrollBy and EnsureVisible.
		/// </summary>
		public override void ScrollTo(int x, int y)
		{
		}

		/// <summary>
		/// Uses a scale on which each row counts as one visible height, matching
		/// ComputeVerticalScrollRange. The parts of the first and last rows hidden outside the band
		/// are taken away as fractions. Example: band 400, five 100px rows from -50 to 450 give
		/// 2000 - 200 - 200 = 1600. The result is 0 when every row fits, which hides the thumb, and
		/// otherwise at least 1.
		/// </summary>
		protected override int ComputeVerticalScrollExtent()
		{
			int count = _onScreenViews.Count;
			if(count > 0)
			{
				int top = ClippingListTop;
				int bottom = ClippingListBottom;
				int viewHeight = bottom - top;
				int extent = count * viewHeight;
				View v = _onScreenViews[0];
				int t = v.Top;
				int h = v.Height;
				if(t < top && h > 0)
					extent -= (top - t) * viewHeight / h;
				else
					extent -= t - top;

				v = _onScreenViews[count - 1];
				int b = v.Bottom;
				h = v.Height;
				if(b > bottom && h > 0)
					extent -= (b - bottom) * viewHeight / h;
				else
					extent -= bottom - b;
				if(count == RowCount && b - t < viewHeight)
					extent = 0;
				else if(extent < 1)
					extent = 1;
				return extent;
			}
			return 0;
		}

		/// <summary>
		/// Uses the same scale: first position times the band height, plus the hidden share of the
		/// first row, plus any gap below the last row. Example: first 3, band 400, first row top
		/// -50 and height 100 give 1200 + 200 = 1400. A negative first position in endless mode
		/// gives 0.
		/// </summary>
		protected override int ComputeVerticalScrollOffset()
		{
			int p = _firstItemPosition;
			int c = _onScreenViews.Count;
			if(p >= 0 && c > 0)
			{
				int top = ClippingListTop;
				int bottom = ClippingListBottom;
				int vHeight = bottom - top;
				int b = 0;
				View v = _onScreenViews[c - 1];
				int vb = v.Bottom;
				if(vb < bottom)
					b = bottom - vb;
				v = _onScreenViews[0];
				int t = v.Top;
				int h = v.Height;
				if(h > 0)
					return System.Math.Max(p * vHeight - t * vHeight / h + b, 0);
			}
			return 0;
		}

		protected override int ComputeVerticalScrollRange()
		{
			return RowCount * (ClippingListBottom - ClippingListTop);
		}

		protected override bool AwakenScrollBars()
		{
			return AwakenScrollBars(_scrollCache.ScrollBarDefaultDelayBeforeFade, true);
		}

		protected override bool AwakenScrollBars(int startDelay)
		{
			return AwakenScrollBars(startDelay, true);
		}

		/// <summary>
		/// Does nothing when fading is off. Otherwise it creates a default drawable if none is set
		/// and marks the bar On. It schedules the fade at least 750 ms out when the bar was Off.
		/// </summary>
		protected override bool AwakenScrollBars(int startDelay, bool invalidate)
		{
			if(!_scrollCache.FadeScrollBars)
				return false;

			if(_scrollCache.ScrollBarDrawer == null)
			{
				Drawable d = GetScrollBarDrawer(int.MinValue);
				_scrollCache.ScrollBarDrawer = d;
			}

			if(invalidate)
				Invalidate();

			if(_scrollCache.State == ScrollBar.ScrollBarState.Off)
				startDelay = System.Math.Max(750, startDelay);
			long fadeStartTime = AnimationUtils.CurrentAnimationTimeMillis() + startDelay;
			_scrollCache.FadeStartTime = fadeStartTime;
			_scrollCache.State = ScrollBar.ScrollBarState.On;
			_scrollCache.Fade(this, startDelay);
			return true;
		}

		/// <summary>
		/// A corner radius of half the bar width gives the thumb round ends.
		/// </summary>
		private Drawable GetScrollBarDrawer(int color)
		{
			int r = _scrollCache.ScrollBarSize / 2;
			var shape = new RoundRectShape(new float[] { r, r, r, r, r, r, r, r }, null, null);
			var ret = new ShapeDrawable(shape);
			ret.Paint.Color = new Color(color);
			return ret;
		}

		/// <summary>
		/// Every scroll sets the target as anchor plus distance and cancels a deferred
		/// EnsureVisible. It returns LayoutRows' result, which is false when the list is empty or
		/// the top had to be clamped; Draw stops a fling on false.
		/// </summary>
		private bool ScrollList(int scrolledDistance)
		{
			_delayedEnsureVisiblePosition = InvalidIndex;
			_listTop = _listTopStart + scrolledDistance;
			if(LayoutRows())
			{
				AwakenScrollBars();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Positions outside 0..RowCount-1 are ignored, and a call made while Height is 0 is
		/// deferred. A row above the view becomes the first row at ClippingListTop. A row below
		/// becomes the last row ending at ClippingListBottom, unless that reaches row 0 with space
		/// left, in which case rows fill down from the top. A partly visible row shorter than the
		/// band is scrolled just enough to show it.
		/// </summary>
		public void EnsureVisible(int position)
		{
			if(position >= 0 && position < RowCount)
			{
				if(Height == 0)
				{
					_delayedEnsureVisiblePosition = position;
					return;
				}
				_delayedEnsureVisiblePosition = InvalidIndex;
				if(position < _firstItemPosition)
				{
					_listTopStart = 0;
					_listTop = ClippingListTop;
					_listTopOffset = 0;
					ClearOnScreenViews(null);
					_firstItemPosition = position;
					_lastItemPosition = _firstItemPosition - 1;
					FillListDown(_listTop, 0);
					PositionItems(_listTop);
					LayoutRows();
				}
				else if(position > 0 && position > _lastItemPosition)
				{
					_listTopStart = 0;
					_listTop = 0;
					_listTopOffset = ClippingListBottom;
					ClearOnScreenViews(null);
					_lastItemPosition = position;
					// Starting one past the target lets FillListUp's first step land on it.
					// _listTopOffset then falls by each row added and ends as the top of the
					// highest row.
					_firstItemPosition = _lastItemPosition + 1;
					FillListUp(_listTopOffset, 0);

					if(_firstItemPosition == 0 && _listTopOffset > ClippingListTop)
					{
						_listTop = ClippingListTop;
						_lastItemPosition = -1;
						ClearOnScreenViews(null);
						FillListDown(_listTop, 0);
					}
					else
					{
						_listTop = _listTopOffset;
					}
					_listTopOffset = 0;
					PositionItems(_listTop);
					LayoutRows();
				}
				else
				{
					View v;
					int index = position - _firstItemPosition;
					if(index >= 0 && index < _onScreenViews.Count)
					{
						v = _onScreenViews[position - _firstItemPosition];
						if(v.Height < ClippingListBottom - ClippingListTop)
						{
							if(v.Top < ClippingListTop)
								ScrollBy(0, ClippingListTop - v.Top);
							else if(v.Bottom > ClippingListBottom)
								ScrollBy(0, ClippingListBottom - v.Bottom);
						}
					}
				}
			}
		}


		/// <summary>
		/// One Action is reused for every touch. If the list is still in Click after the system
		/// long-press timeout, it long-presses at the start point. EndTouch and the start of a
		/// scroll remove it.
		/// </summary>
		private void StartLongPressCheck()
		{
			if(_longPressAction == null)
			{
				_longPressAction = new Action(() => {
					if(ListState == TouchState.Click)
						ClickChildAt(_touchStartX, _touchStartY, true);
				});
			}
			PostDelayed(_longPressAction, ViewConfiguration.LongPressTimeout);
		}

		/// <summary>
		/// Scrolling starts only when the pointer has left the band of threshold pixels around the
		/// start y and has moved more vertically than horizontally. Example: threshold 8, start
		/// (50,100): (53,109) starts a scroll, (62,109) does not. The start point is reset so the
		/// list does not jump, long press is cancelled, and parents are told not to intercept.
		/// </summary>
		private bool StartScrollIfNeeded(MotionEvent e)
		{
			int index = e.FindPointerIndex(_activePointerId);
			int yDiff = (int)e.GetY(index);
			int xDiff = (int)e.GetX(index);
			int threshold = ScrollThreshold;
			if(yDiff < _touchStartY - threshold || yDiff > _touchStartY + threshold)
			{
				if(System.Math.Abs(yDiff - _touchStartY) > System.Math.Abs(xDiff - _touchStartX))
				{
					_touchStartX = (int)e.GetX(index);
					_touchStartY = yDiff;
					RemoveCallbacksOrNothing(_longPressAction);

					if(ScrollEnabled)
						CreateScrollingCache();

					_touchState = TouchState.Scroll;
					RequestDisallowInterceptTouchEvent(true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The index returned is the logical position (first position plus list index), or -1 when
		/// no row contains the point; in endless mode it can lie outside 0..RowCount-1.
		/// </summary>
		protected View GetContainingChild(int x, int y, out int index)
		{
			index = 0;
			foreach(View child in _onScreenViews)
			{
				if(x >= child.Left && x < child.Right && y >= child.Top && y < child.Bottom)
				{
					index = index + _firstItemPosition;
					return child;
				}
				index++;
			}
			index = InvalidIndex;
			return null;
		}

		/// <summary>
		/// When a row is hit, the coordinates become relative to that row. A miss passes null, -1
		/// and the unchanged coordinates. A long press the handler accepts drops the state to
		/// Resting, so the later Up does not also click.
		/// </summary>
		private void ClickChildAt(int x, int y, bool longPressed)
		{
			int index;
			View v = GetContainingChild(x, y, out index);
			if(v != null)
			{
				x -= v.Left;
				y -= v.Top;
			}
			if(longPressed)
			{
				if(OnItemLongPress(index, v, x, y))
					_touchState = TouchState.Resting;
			}
			else
				OnItemClick(index, v, x, y);
		}

		/// <summary>
		/// Background and children are drawn inside the rounded path when there is a radius. During
		/// a fling each frame re-anchors at the drawn position and scrolls by the Dynamics step. A
		/// clamp stops the fling, and the remaining overshoot is passed back as the bounce
		/// distance. When motion ends, the state returns to Resting, row drawing caches are turned
		/// off, and a generation-0 collection runs.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
			if(_cornerRadius > 0)
			{
				if(_oldClippingTop != ClippingListTop)
					CreateClippingPath();
				int sc = canvas.Save();
				canvas.ClipPath(_clipRoundRectPath);
				canvas.DrawColor(_backgroundColor);
				base.Draw(canvas);
				canvas.RestoreToCount(sc);
			}
			else
			{
				canvas.DrawColor(_backgroundColor);
				base.Draw(canvas);
			}

			if(_touchState == TouchState.Fling && _onScreenViews.Count > 0 && _dynamics != null && _dynamics.CanScroll)
			{
				_listTopStart = _onScreenViews[0].Top + _overshootOffset;
				_listTopOffset = 0;
				int step = _dynamics.Update();
				if(!ScrollList(step))
					_dynamics.Stop();
				_dynamics.OvershootDistance = _overshootOffset != 0 ? -_overshootOffset : 0;

				if(_dynamics.CanScroll)
					Invalidate();
				else
				{
					_touchState = TouchState.Resting;
					foreach(View v in _onScreenViews)
						v.DrawingCacheEnabled = false;
					foreach(View v in _cachedItemViews)
						v.DrawingCacheEnabled = false;
					System.GC.Collect(0);
				}
			}
		}

		protected internal abstract void OnItemClick(int position, View item, int x, int y);

		protected internal abstract bool OnItemLongPress(int position, View item, int x, int y);

		private Paint _separatorPaint;

		/// <summary>
		/// Separators are drawn before the children, one above the first row and one below each
		/// row, all within the band. The scroll bar is drawn last, still inside the padding clip
		/// when that is on.
		/// </summary>
		protected override void DispatchDraw(Canvas canvas)
		{
			int sc = 0;
			bool clip = _clipToPadding;
			if(clip)
			{
				sc = canvas.Save();
				canvas.ClipRect(0, ClippingListTop, Width, ClippingListBottom);
			}

			if(_separatorHeight > 0 && _onScreenViews.Count > 0)
			{
				if(_separatorPaint == null)
					_separatorPaint = new Paint();
				int sc2 = canvas.Save();
				canvas.ClipRect(0, ClippingListTop, Width, ClippingListBottom);

				// The extra 0.5 centers each 1px line on a pixel row.
				float y = _onScreenViews[0].Top - (_separatorHeight) + 0.5f;
				DrawSeparator(canvas, y);

				foreach(View v in _onScreenViews)
				{
					y = v.Bottom + 0.5f;
					DrawSeparator(canvas, y);
				}
				canvas.RestoreToCount(sc2);
			}

			base.DispatchDraw(canvas);

			DrawScrollBar(canvas);
			if(clip)
				canvas.RestoreToCount(sc);
		}

		/// <summary>
		/// The second line, in the bottom color, is drawn only when SetupSeparators chose a height
		/// of 2.
		/// </summary>
		private void DrawSeparator(Canvas canvas, float y)
		{
			_separatorPaint.Color = new Color(_separatorColorTop);
			canvas.DrawLine(0, y, Width, y, _separatorPaint);
			if(_separatorHeight == 2)
			{
				_separatorPaint.Color = new Color(_separatorColorBottom);
				canvas.DrawLine(0, y + 1, Width, y + 1, _separatorPaint);
			}
		}

		/// <summary>
		/// While Fading, the alpha comes from the interpolator's key frames, and the state goes to
		/// Off when it reports FreezeEnd. The thumb height follows extent/range with a minimum of
		/// twice the width, and the offset follows the scroll offset. Example: band 400, extent
		/// 1600, range 8000, offset 1400 give a thumb of 80 at 320 * 1400 / 6400 = 70. Only the
		/// thumb area is invalidated, to carry on the fade.
		/// </summary>
		protected virtual void DrawScrollBar(Canvas canvas)
		{
			ScrollBar.ScrollBarState state = _scrollCache.State;
			if(state != ScrollBar.ScrollBarState.Off)
			{
				bool invalidate = false;
				float[] values;
				if(state == ScrollBar.ScrollBarState.Fading)
				{
					if(_scrollCache.InterpolatorValues == null)
						_scrollCache.InterpolatorValues = new float[1];

					values = _scrollCache.InterpolatorValues;
					if(_scrollCache.ScrollBarInterpolator.TimeToValues(values) == Interpolator.Result.FreezeEnd)
						_scrollCache.State = ScrollBar.ScrollBarState.Off;
					else
						_scrollCache.ScrollBarDrawer.SetAlpha((int)System.Math.Round(values[0]));
					invalidate = true;
				}
				else
					_scrollCache.ScrollBarDrawer.SetAlpha(255);

				int scrollExtent = ComputeVerticalScrollExtent();
				int scrollRange = ComputeVerticalScrollRange();
				int width = _scrollCache.ScrollBarSize;

				if(scrollExtent > 0 && scrollRange > scrollExtent && width > 0)
				{
					int top = ClippingListTop;
					int hrange = ClippingListBottom - top;
					int thumbHeight = (int)System.Math.Round((float)hrange * (float)scrollExtent / scrollRange);
					int thumbOffset = (int)System.Math.Round((float)(hrange - thumbHeight) * (float)ComputeVerticalScrollOffset() / (scrollRange - scrollExtent));
					int minThumbHeight = width * 2;
					if(thumbHeight < minThumbHeight)
						thumbHeight = minThumbHeight;
					if((thumbOffset + thumbHeight) > hrange)
						thumbOffset = hrange - thumbHeight;

					//always to the right
					int right = Width - 1;
					int left = right - width;
					top += thumbOffset;
					int bottom = top + thumbHeight;
					_scrollCache.ScrollBarDrawer.SetBounds(left, top, right, bottom);
					_scrollCache.ScrollBarDrawer.Draw(canvas);
					if(invalidate)
						Invalidate(left, top, right, bottom);
				}
			}
		}

		/// <summary>
		/// With no rows on screen it fills down from ClippingListTop + ContentIndentTop and returns
		/// true. Otherwise GetTop clamps the target, and offset is how far the first row must move.
		/// Rows that leave are recycled, gaps are filled, and the stack is placed. It returns false
		/// when the target was clamped.
		/// </summary>
		protected virtual bool LayoutRows()
		{
			if(RowCount <= 0)
				return false;
			int top = ClippingListTop;
			int overshoot = 0;
			bool indexFirstItem = true;
			if(_onScreenViews.Count == 0)
			{
				top += ContentIndentTop;

				_lastItemPosition = -1;
				_listTop = top;
				_listTopOffset = 0;
				_overshootOffset = 0;
				FillListDown(_listTop, 0);
			}
			else
			{
				top = GetTop(out overshoot);

				if(_fixPositionAfterResize)
				{
					_fixPositionAfterResize = false;
					_listTop = top;
					overshoot = 0;
				}
				// Only the damped share of an overscroll is drawn. Example: 90px past the end with
				// factor 0.33 draws 29px and keeps 61px in _overshootOffset while a finger or
				// fling is active.
				int over = (int)(overshoot * Overshoot);
				int offset = top + _listTopOffset - _onScreenViews[0].Top + over;
				int rowCount = RowCount;
				int firstPeriod = GetPeriod(_firstItemPosition, rowCount);
				int lastPeriod = GetPeriod(_lastItemPosition, rowCount);

				RemoveNonVisibleViews(offset);
				FillList(offset);

				// When removing or filling carries the first or last row into another copy of the
				// data, both positions shift back by one RowCount. Example: RowCount 5, first
				// going from 4 to 5 changes period 0 to 1, so the positions move down by 5.
				if(_endless)
				{
					if(firstPeriod < GetPeriod(_firstItemPosition, rowCount))
					{
						_firstItemPosition -= rowCount;
						_lastItemPosition -= rowCount;
					}
					else if(lastPeriod > GetPeriod(_lastItemPosition, rowCount))
					{
						_firstItemPosition += rowCount;
						_lastItemPosition += rowCount;
					}
				}

				// Moving _touchStartY by the clamped amount makes a drag in the other direction
				// move the list at once.
				if(top + overshoot != _listTop)
				{
					_touchStartY += _listTop - top;
					indexFirstItem = false;
				}

				top = top + _listTopOffset;

				if(ListState != TouchState.Resting)
				{
					top = top + over;
					_overshootOffset = overshoot - over;
				}
				else
					_overshootOffset = 0;
			}

			PositionItems(top);
			Invalidate();
			return indexFirstItem;
		}

		/// <summary>
		/// offset is the pending shift. Rows whose bottom would fall above the band go to the
		/// cache, advancing the first position and growing _listTopOffset. Rows whose top would
		/// fall below it go too, lowering the last position. Each side keeps at least one row. Rows
		/// above are kept when the last data row is shown, and rows below when row 0 is shown
		/// (except in endless mode).
		/// </summary>
		private void RemoveNonVisibleViews(int offset)
		{
			int a = _onScreenViews.Count;
			int f = RowCount;
			if(_endless || _lastItemPosition != f - 1)
			{
				if(a > 1)
				{
					View v = _onScreenViews[0];
					int t1 = ClippingListTop;
					while(v != null && v.Bottom + offset < t1)
					{
						_onScreenViews.RemoveAt(0);
						a--;

						AddViewToCache(v);
						_firstItemPosition++;
						_listTopOffset += v.Height + _separatorHeight;

						if(a > 1)
							v = _onScreenViews[0];
						else
							v = null;
					}
				}
			}
			if(_endless || _firstItemPosition != 0)
			{
				if(a > 1)
				{
					View v = _onScreenViews[a - 1];
					int t1 = ClippingListBottom;
					while(v != null && v.Top + offset > t1)
					{
						a--;
						_onScreenViews.RemoveAt(a);

						AddViewToCache(v);
						_lastItemPosition--;
						if(a > 1)
							v = _onScreenViews[a - 1];
						else
							v = null;
					}
				}
			}
		}

		/// <summary>
		/// Fills below the last row, then above the first; both edges are moved by the pending
		/// offset.
		/// </summary>
		private void FillList(int offset)
		{
			int bottomEdge = _onScreenViews[_onScreenViews.Count - 1].Bottom;
			FillListDown(bottomEdge, offset);
			int topEdge = _onScreenViews[0].Top;
			FillListUp(topEdge, offset);
		}

		/// <summary>
		/// Appends rows until the bottom edge passes ClippingListBottom or, outside endless mode,
		/// the data ends. Each logical index is wrapped into range, and a cached view is offered
		/// for reuse.
		/// </summary>
		private void FillListDown(int bottomEdge, int offset)
		{
			int t1 = ClippingListBottom;
			bottomEdge += offset;
			while(bottomEdge < t1 && (_endless || _lastItemPosition < RowCount - 1))
			{
				_lastItemPosition++;
				int rowCount = RowCount;
				int pos = GetPosition(_lastItemPosition, rowCount);
				View item = GetRowView(GetCachedView(), pos, GetPeriod(_lastItemPosition, rowCount));
				bottomEdge += AddAndMeasureChild(item, pos, false);
			}
		}

		/// <summary>
		/// Prepends rows until the top edge passes ClippingListTop or row 0 is reached.
		/// _listTopOffset drops by each row's height plus separator so the stack's top stays put.
		/// </summary>
		private void FillListUp(int topEdge, int offset)
		{
			int rowCount = RowCount;
			int t1 = ClippingListTop;
			topEdge += offset;
			while(topEdge > t1 && (_endless || _firstItemPosition > 0))
			{
				_firstItemPosition--;
				int pos = GetPosition(_firstItemPosition, rowCount);
				View item = GetRowView(GetCachedView(), pos, GetPeriod(_firstItemPosition, rowCount));
				int h = AddAndMeasureChild(item, pos, true);
				topEdge -= h;
				_listTopOffset -= h;
			}
		}

		/// <summary>
		/// One-shot flag set in OnSizeChanged; LayoutRows then accepts the current top without
		/// overshoot and clears it.
		/// </summary>
		private bool _fixPositionAfterResize;

		/// <summary>
		/// A view already parented here (the row kept by DataSetChanged) is not added again.
		/// Otherwise focus is cleared and restored around AddViewInLayout. The row is measured
		/// exactly at content width and row height, and re-laid in place if it already has a size.
		/// The returned height plus separator is the step the fill loops use.
		/// </summary>
		private int AddAndMeasureChild(View child, int position, bool asFirst)
		{
			child.DrawingCacheBackgroundColor = new Color(GetRowSolidColor(position));

			ViewGroup.LayoutParams p = child.LayoutParameters;
			if(p == null)
				p = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

			int e = !asFirst ? _onScreenViews.Count : 0;

			if(child.Parent != this)
			{
				View focusedChild = child.FindFocus();
				if(focusedChild != null)
					focusedChild.ClearFocus();
				AddViewInLayout(child, e, p, true);
				if(focusedChild != null)
					focusedChild.RequestFocus();
			}
			_onScreenViews.Insert(e, child);

			int l = Width - ContentIndentLeft - ContentIndentRight;
			int b = GetRowHeight(position);
			child.Measure(MeasureSpec.MakeMeasureSpec(l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b, MeasureSpecMode.Exactly));

			if(child.Width > 0)
				child.Layout(child.Left, child.Top, child.Right, child.Bottom);

			child.Invalidate();

			return b + _separatorHeight;
		}

		/// <summary>
		/// Wraps any logical index into 0..count-1; count must be positive. Example with count 5: 7
		/// gives 2, and -3 gives -3 + 5 = 2.
		/// </summary>
		private int GetPosition(int index, int count)
		{
			int a = index % count;
			return a >= 0 ? a : a + count;
		}

		/// <summary>
		/// Says which copy of the list a logical index falls in. With count 5: index 7 is period 1,
		/// index -3 is period -1. For an exact negative multiple such as -5, C# division already
		/// gives -1, so nothing is subtracted.
		/// </summary>
		private int GetPeriod(int index, int count)
		{
			int a = index / count;
			return index % count >= 0 ? a : a - 1;
		}


		/// <summary>
		/// Stacks the rows downward from top with a separator gap after each. A full Layout is done
		/// only for an unlaid or resized row; otherwise the cheaper OffsetTopAndBottom moves it.
		/// </summary>
		private void PositionItems(int top)
		{
			int l = ContentIndentLeft;
			foreach(View v in _onScreenViews)
			{
				if(_cachingStarted && !v.DrawingCacheEnabled)
					v.DrawingCacheEnabled = true;
				
				int vw = v.MeasuredWidth;
				int vh = v.MeasuredHeight;
				if(v.Width == 0 || v.Width != vw || v.Height != vh)
					v.Layout(l, top, l + vw, top + vh);
				else
				{
					int o = top - v.Top;
					v.OffsetTopAndBottom(o);
				}
				top = top + vh + _separatorHeight;
			}
		}

		/// <summary>
		/// Every row except doNotRemove is detached and pooled. doNotRemove stays a child of the
		/// group and is only dropped from the list.
		/// </summary>
		private void ClearOnScreenViews(View doNotRemove)
		{
			foreach(View v in _onScreenViews)
			{
				if(v != doNotRemove)
					AddViewToCache(v);
			}
			_onScreenViews.Clear();
		}

		/// <summary>
		/// Detaches without requesting layout, so the pool can be refilled during a layout pass.
		/// </summary>
		protected internal virtual void AddViewToCache(View child)
		{
			RemoveViewInLayout(child);
			_cachedItemViews.Add(child);
		}

		/// <summary>
		/// Returns null when the pool is empty.
		/// </summary>
		private View GetCachedView()
		{
			if(_cachedItemViews.Count > 0)
			{
				int c = _cachedItemViews.Count - 1;
				View v = _cachedItemViews[c];
				_cachedItemViews.RemoveAt(c);
				return v;
			}
			return null;
		}

		/// <summary>
		/// Outside endless mode, measures how far the target top would push content past its
		/// indented bounds. When everything fits, the bottom bound shrinks to the content, so any
		/// move is an overscroll. Moving down, the gap above row 0 is the overscroll. Moving up,
		/// the last row's new bottom is extended by row heights until it reaches the bound or the
		/// last data row, leaving a negative gap. The top is pulled back by the gap, which is
		/// reported as overshoot only for a factor below 1.
		/// </summary>
		private int GetTop(out int overshoot)
		{
			int top = _listTop;
			overshoot = 0;
			float overshootFactor = Overshoot;

			if(!_endless && overshootFactor > 0)
			{
				int t = ClippingListTop + ContentIndentTop;
				int b = ClippingListBottom - ContentIndentBottom;
				int rowCount = RowCount - 1;
				int startY = _onScreenViews[0].Top;
				int endY = _onScreenViews[_onScreenViews.Count - 1].Bottom;
				int scrolledDistance = _listTopOffset + endY - startY;
				if(scrolledDistance <= b - t && _firstItemPosition == 0 && _lastItemPosition == rowCount)
					b = t + scrolledDistance;
				int offset = top + _listTopOffset - startY;
				int o = 0;
				if(top > t)
				{
					int temp = startY + offset;
					if(temp > t && _firstItemPosition == 0)
						o = temp - t;
				}
				else
				{
					int temp = endY + offset;
					int pos = _lastItemPosition;
					while(temp < b)
					{
						if(pos == rowCount)
						{
							o = temp - b;
							break;
						}
						int h = GetRowHeight(pos);
						temp += h;
						pos++;
					}
				}
				top -= o;
				if(overshootFactor < 1)
					overshoot = o;
			}
			return top;
		}

		/// <summary>
		/// A reset, or a call with no rows, returns every row to the pool, starts again at row 0
		/// and lets LayoutRows refill. Otherwise the rows are rebuilt from the same first position
		/// and top. If doNotRemove is on screen it stays attached, becomes the first row, and its
		/// Top seeds _listTopOffset before rows are filled around it.
		/// </summary>
		protected internal void DataSetChanged(bool reset, View doNotRemove = null)
		{
			if(reset || _onScreenViews.Count == 0)
			{
				_touchState = TouchState.Resting;
				ClearOnScreenViews(null);
				_firstItemPosition = 0;
				_lastItemPosition = -1;
				Invalidate();
			}
			else
			{
				int count = _onScreenViews.Count;
				_listTopStart = _onScreenViews[0].Top;
				_listTop = _listTopStart;
				_listTopOffset = 0;

				int doNotRemoveIndex = _onScreenViews.IndexOf(doNotRemove);
				if(doNotRemoveIndex > -1)
					_listTopOffset = _onScreenViews[doNotRemoveIndex].Top;

				ClearOnScreenViews(doNotRemove);

				if(doNotRemoveIndex > -1)
				{
					_firstItemPosition += doNotRemoveIndex;
					_lastItemPosition = _firstItemPosition;
					AddAndMeasureChild(doNotRemove, _firstItemPosition, true);
					FillList(0);
				}
				else
				{
					_lastItemPosition = _firstItemPosition - 1;
					FillListDown(_listTop, 0);
				}
				PositionItems(_listTop);
				if(_onScreenViews.Count == 0 && count > 0)
					Invalidate();
			}
			LayoutRows();
		}
	
		/// <summary>
		/// Turns on child drawing caches once per scroll, and only when the scrolling cache is
		/// enabled.
		/// </summary>
		private void CreateScrollingCache()
		{
			if(_scrollingCacheEnabled && !_cachingStarted)
			{
				ChildrenDrawnWithCacheEnabled = true;
				SetChildrenDrawingCacheEnabled(true);
				_cachingStarted = true;
			}
		}

		abstract internal void _EnsureVisible(object item);

		/// <summary>
		/// The clearing is posted rather than done at once, and one Action is reused. Child caches
		/// are kept when PersistentDrawingCache includes ScrollingCache. The action re-checks
		/// IsDisposed when it runs.
		/// </summary>
		private void ClearScrollingCache()
		{
			if(_clearScrollingCache == null)
			{
				_clearScrollingCache = new Action(() => {
					if(_cachingStarted && !IsDisposed)
					{
						_cachingStarted = false;
						ChildrenDrawnWithCacheEnabled = false;
						if((PersistentDrawingCache & PersistentDrawingCache.ScrollingCache) == 0)
							SetChildrenDrawingCacheEnabled(false);
						if(!AlwaysDrawnWithCacheEnabled)
							Invalidate();
					}
				});
			}
			if(!IsDisposed)
				Post(_clearScrollingCache);
		}

		/// <summary>
		/// The band between ClippingListTop and ClippingListBottom drives clipping, touch
		/// interception, filling, overshoot and the scroll bar. Subclasses can narrow it; the
		/// ContentIndent values below only shift row placement.
		/// </summary>
		protected virtual int ClippingListTop
		{
			get
			{
				return 0;
			}
		}

		protected virtual int ClippingListBottom
		{
			get
			{
				return Height;
			}
		}

		protected virtual int ContentIndentLeft
		{
			get
			{
				return 0;
			}
		}

		protected virtual int ContentIndentTop
		{
			get
			{
				return 0;
			}
		}

		protected virtual int ContentIndentRight
		{
			get
			{
				return 0;
			}
		}

		protected virtual int ContentIndentBottom
		{
			get
			{
				return 0;
			}
		}

		protected int SeparatorHeight
		{
			get
			{
				return _separatorHeight;
			}
		}

		/// <summary>
		/// Equal colors give a 1px separator, or none when both are 0; different colors give a 2px
		/// line with top and bottom colors. The rows are rebuilt because their spacing changes.
		/// </summary>
		protected void SetupSeparators(int top, int bottom)
		{
			_separatorColorTop = top;
			_separatorColorBottom = bottom;
			if(top == bottom)
				_separatorHeight = top == 0 ? 0 : 1;
			else
				_separatorHeight = 2;
			DataSetChanged(false);
		}

		/// <summary>
		/// Returns the logical position of a row view, or -1 when it is not on screen.
		/// </summary>
		internal int RowViewPosition(View rowView)
		{
			int position = _onScreenViews.IndexOf(rowView);
			if(position != -1)
				position += _firstItemPosition;
			return position;
		}

		/// <summary>
		/// Returns null for a position not currently on screen.
		/// </summary>
		internal View RowViewAtPosition(int position)
		{
			position -= _firstItemPosition;
			if(position >= 0 && position < _onScreenViews.Count)
			{
				return _onScreenViews[position];
			}
			return null;
		}

		internal bool RemoveCallbacksOrNothing(Action action)
		{
			return action != null && RemoveCallbacks(action);
		}

		internal abstract object _SelectedItem
		{
			get;
			set;
		}

		internal abstract void _FinishEditing(bool moveToNext);

		/// <summary>
		/// Resting becomes Click on a touch, Scroll once the threshold is passed, Fling after a
		/// release with speed or held overshoot, and Resting again when Dynamics stops.
		/// </summary>
		protected enum TouchState
		{
			Resting,
			Click,
			Scroll,
			Fling
		}

		/// <summary>
		/// A runnable posted on the host view. When it runs at or after FadeStartTime, it sets two
		/// key frames, opaque to transparent over ScrollBarFadeDuration, and switches to Fading. An
		/// early run posts itself again for the remaining time.
		/// </summary>
		private class ScrollBar : Java.Lang.Object, Java.Lang.IRunnable
		{
			public enum ScrollBarState
			{
				Off,
				On,
				Fading
			}

			/// <summary>
			/// Remembered so that a new Fade removes the run still queued on the previous host.
			/// </summary>
			private View _hostView;
			/// <summary>
			/// Alpha values for the two key frames.
			/// </summary>
			private float[] _opaque = { 255 };
			private float[] _transparent = new float[1];

			public ScrollBar(ViewConfiguration configuration)
			{
				ScrollBarInterpolator = new Interpolator(1, 2);
				State = ScrollBarState.Off;
				FadeScrollBars = true;
				ScrollBarSize = configuration.ScaledScrollBarSize;
				ScrollBarDefaultDelayBeforeFade = ViewConfiguration.ScrollDefaultDelay;
				ScrollBarFadeDuration = ViewConfiguration.ScrollBarFadeDuration;
			}
			public ScrollBar(System.IntPtr handle, Android.Runtime.JniHandleOwnership handleOwner) : base(handle, handleOwner)
			{
			}
			public bool FadeScrollBars
			{
				get;
				set;
			}

			public int ScrollBarDefaultDelayBeforeFade
			{
				get;
				set;
			}

			public int ScrollBarFadeDuration
			{
				get;
				set;
			}

			public int ScrollBarSize
			{
				get;
				set;
			}

			public Drawable ScrollBarDrawer
			{
				get;
				set;
			}

			public float[] InterpolatorValues
			{
				get;
				set;
			}

			public Interpolator ScrollBarInterpolator
			{
				get;
				set;
			}

			public long FadeStartTime
			{
				get;
				set;
			}

			public ScrollBarState State
			{
				get;
				set;
			}

			protected override void Dispose(bool disposing)
			{
				_hostView = null;
				base.Dispose(disposing);
			}

			public void Fade(View inView, long delay)
			{
				if(_hostView != null)
				{
					_hostView.RemoveCallbacks(this);
				}
				if(inView != null)
				{
					inView.RemoveCallbacks(this);
					inView.PostDelayed(this, delay);
				}
				_hostView = inView;
			}

			public void Run()
			{
				if(_hostView != null)
				{
					long now = AnimationUtils.CurrentAnimationTimeMillis();
					if(now >= FadeStartTime)
					{
						// Android's Interpolator takes key-frame times as int milliseconds.
						int nextFrame = (int)now;
						int framesCount = 0;
						Interpolator interpolator = ScrollBarInterpolator;
						if(interpolator != null)
						{
							interpolator.SetKeyFrame(framesCount++, nextFrame, _opaque);
							nextFrame += ScrollBarFadeDuration;
							interpolator.SetKeyFrame(framesCount, nextFrame, _transparent);
						}
						State = ScrollBarState.Fading;
						_hostView.Invalidate();
					}
					else
						_hostView.PostDelayed(this, FadeStartTime - now);
				}
			}
		}

		/// <summary>
		/// velocity is in pixels per second. Update returns the pixels to move since its last call,
		/// and the velocity is multiplied by the friction factor once per call, not per unit of
		/// time. While overscroll is being undone, OvershootDistance, the negated held amount, is
		/// set by the list after each step.
		/// </summary>
		class Dynamics
		{
			public Dynamics(float frictionFactor, float velocityTolerance, float overshootFactor)
			{
				_frictionFactor = frictionFactor;
				_velocityTolerance = velocityTolerance;
				this.OvershootFactor = overshootFactor;
				_scrolling = false;
			}

			public float OvershootFactor
			{
				get;
				set;
			}

			private float _velocity;
            private float _velocityTolerance;
			private bool _scrolling;
			private long _time;
			private float _frictionFactor;

            public int OvershootDistance
            {
                private get;
                set;
            }

            public void Start(float velocity)
			{
				OvershootDistance = 0;

				_velocity = velocity;
				_scrolling = true;
				_time = AnimationUtils.CurrentAnimationTimeMillis();
			}

			public void Stop()
			{
				_scrolling = false;
			}

			public bool CanScroll
			{
				get
				{
					return _scrolling;
				}
			}

			/// <summary>
			/// With overscroll held and no velocity, the step is the OvershootFactor share of the
			/// distance, or the whole distance when that rounds to 0. Example: -60 * 0.33 gives
			/// -19, and -2 gives -2. With velocity, the step is v * elapsed / 1000, for example
			/// 1000 px/s over 16 ms gives 16. The overshoot acts as a pull on the next velocity,
			/// and a velocity smaller than the pull is zeroed.
			/// </summary>
			public int Update()
			{
				int ds = OvershootDistance;
				if(ds != 0 && _velocity == 0)
				{
                    int d = (int)(ds * OvershootFactor);
                    return d != 0 ? d : ds;
                }
                long now = AnimationUtils.CurrentAnimationTimeMillis();
				int elapsed = (int)(now - _time);
				int dy = (int)System.Math.Round(_velocity * elapsed / 1000.0f);

				float absVelocity = _velocity;

				if(System.Math.Abs(absVelocity) < System.Math.Abs(ds))
					_velocity = 0;
				else
				{
                    absVelocity += ds;
					absVelocity *= _frictionFactor;
					_velocity = absVelocity;
				}
				_time = now;
				// Motion continues while overscroll remains or the speed is above the tolerance.
				_scrolling = (OvershootDistance != 0 || System.Math.Abs(absVelocity) > _velocityTolerance);
				return dy;
			}
		}

		/// <summary>
		/// Ring buffer of the last ten y samples for each of up to ten pointer ids. Instances are
		/// pooled in a static list through Obtain and Recycle, and Recycle does not clear old
		/// samples.
		/// </summary>
		class VerticalVelocityTracker
		{
			private static List<VerticalVelocityTracker> _cache = new List<VerticalVelocityTracker>();

			static int NUM_PAST = 10;
			static int LONGEST_PAST_TIME = 200;
			static int BASE_AVAIL_POINTERS = 10;

			struct Past
			{
				public float Y { get; set; }
				public long Time { get; set; }

				public void Clear()
				{
					// long.MinValue marks an empty slot, which ends the backward walk in
					// ComputeCurrentVelocity.
					Time = long.MinValue;
				}
			}

			private int _lastTouch = 0;
            private Past[][] _past = new Past[BASE_AVAIL_POINTERS][];
            private float[] _values = new float[BASE_AVAIL_POINTERS];

            public VerticalVelocityTracker()
            {
                for (int i = 0; i < BASE_AVAIL_POINTERS; i++)
                    _past[i] = new Past[NUM_PAST];
                Clear();
            }

			public static VerticalVelocityTracker Obtain()
			{
				int count = _cache.Count;
				if(count > 0)
				{
					VerticalVelocityTracker result = _cache[count - 1];
					_cache.RemoveAt(count - 1);
					return result;
				}
				return new VerticalVelocityTracker();
			}

			public void Recycle()
			{
				_cache.Add(this);
			}

            public void Clear()
            {
                foreach (Past[] array in _past)
                    for (int i = 0; i < array.Length; i++)
                        array[i].Clear();
            }

            /// <summary>
            /// Each historical batch, then the current sample, goes into the next ring slot, and
            /// all pointers share the slot index. The slot is cleared for every pointer first, so a
            /// pointer absent from the event leaves an empty slot. Pointer ids of 10 or more are
            /// dropped.
            /// </summary>
            public void AddMovement(MotionEvent ev)
			{
                int histSize = ev.HistorySize;
                int pointerCount = ev.PointerCount;

                int lastTouch = (_lastTouch + 1) % NUM_PAST;
                for (int h = 0; h < histSize; h++)
                {
                    foreach (Past[] array in _past)
                        array[lastTouch].Clear();
                    for (int p = 0; p < pointerCount; p++)
                    {
                        int id = ev.GetPointerId(p);
                        if (id < BASE_AVAIL_POINTERS)
                        {
                            _past[id][lastTouch].Y = ev.GetHistoricalY(p, h);
                            _past[id][lastTouch].Time = ev.GetHistoricalEventTime(h);
                        }
                    }
                    lastTouch = (lastTouch + 1) % NUM_PAST;
                }
                foreach (Past[] array in _past)
                    array[lastTouch].Clear();
				{
                    long time = ev.EventTime;
                    for (int p = 0; p < pointerCount; p++)
                    {
                        int id = ev.GetPointerId(p);
                        if (id < BASE_AVAIL_POINTERS)
                        {
                            _past[id][lastTouch].Y = ev.GetY(p);
                            _past[id][lastTouch].Time = time;
                        }
                    }
                    _lastTouch = lastTouch;
                }
			}

			public void ComputeCurrentVelocity(int units)
			{
				ComputeCurrentVelocity(units, float.MaxValue);
			}

			/// <summary>
			/// For each pointer, the walk goes back from the newest sample while samples are within
			/// 200 ms of it. From the oldest kept sample, velocities to each later sample are
			/// averaged half-and-half with the running value; with more than three samples the
			/// newest is left out. Example: y 100, 120, 150 at 0, 10 and 20 ms with units 1000 give
			/// 2000 and 2500, so 2250. The result is clamped to ±maxVelocity.
			/// </summary>
			public void ComputeCurrentVelocity(int units, float maxVelocity)
			{
				for (int i = 0; i < BASE_AVAIL_POINTERS; i++)
                {
					Past[] pasts = _past[i];
                    int lastTouch = _lastTouch;
                    int oldestTouch = lastTouch;
                    if (pasts[lastTouch].Time != long.MinValue)
                    {
                        float oldestPossibleTime = pasts[lastTouch].Time - LONGEST_PAST_TIME;
                        int acceptableTouch = (NUM_PAST + oldestTouch - 1) % NUM_PAST;
                        while (pasts[acceptableTouch].Time >= oldestPossibleTime && acceptableTouch != lastTouch)
                        {
                            oldestTouch = acceptableTouch;
                            acceptableTouch = (NUM_PAST + oldestTouch - 1) % NUM_PAST;
                        }
                    }

                    float oldestY = pasts[oldestTouch].Y;
                    long oldestTime = pasts[oldestTouch].Time;
                    float accumY = 0;
                    int N = (lastTouch - oldestTouch + NUM_PAST) % NUM_PAST + 1;
                    if (N > 3) N--;
                    for (int j = 1; j < N; j++)
                    {
                        int t = (oldestTouch + j) % NUM_PAST;
                        int dur = (int)(pasts[t].Time - oldestTime);
                        if (dur == 0) continue;
                        float vy = (pasts[t].Y - oldestY) / (dur) * units;
                        if (accumY != 0)
                        {
                            accumY = (accumY + vy) * 0.5f;
                        }
                        else
                        {
                            accumY = vy;
                        }
                    }
                    _values[i] = (accumY < 0) ? System.Math.Max(accumY, -maxVelocity) : System.Math.Min(accumY, maxVelocity);
                }
			}

			public float GetYVelocity()
			{
                return _values[0];
            }

			/// <summary>
			/// Ids of 10 or more were never recorded and read as 0.
			/// </summary>
			public float GetYVelocity(int id)
			{
				if(id < BASE_AVAIL_POINTERS)
					return _values[id];
				return 0;
			}
		}
    }
}
