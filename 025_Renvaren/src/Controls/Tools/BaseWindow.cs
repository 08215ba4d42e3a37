/*
 * Shows a popup by adding a full-screen translucent RelativeLayout, holding a content view, to a
 * window manager: the static PopupViewManager if set, else the system window service. A subclass
 * calls Show(view, ...), which attaches the layout, pushes it on a static stack of open popups and
 * starts InAnimation; Dismiss plays OutAnimation, and when it ends OnDismiss removes the layout,
 * pops the stack and raises DismissEvent. Back presses and touches on the layout pass through
 * BackPressed and DismissingEvent, either of which can keep the window open, and close it only if
 * it is cancelable. The _isShown and _isInOutAnimation flags keep show and dismiss from running
 * twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Graphics.Drawables;

namespace Renvaren.Controls.Tools
{
	public abstract class BaseWindow : Disposable
	{
		bool _cancelable = false;
		bool _canceledOnTouchOutside = false;
		Android.Views.IViewManager _windowManager;
		WindowLayout _windowLayout;
		/// <summary>
		/// _isShown spans from Show until OnDismiss; _isInOutAnimation is set while the out
		/// animation runs, and back and touch input is ignored meanwhile.
		/// </summary>
		volatile bool _isShown;
		volatile bool _isInOutAnimation;
		bool _downEventOutOfBounds;

		View _contentView;
		/// <summary>
		/// Shared by all windows: an optional replacement view manager, and the stack of shown
		/// layouts with the topmost at the end.
		/// </summary>
		static IViewManager _popupViewManager;
		static List<View> _popupWindowStack = new List<View>();

		public abstract void Show();

		public BaseWindow(Context context)
		{
			Context = context;

			// A PopupViewManager set before construction wins over the system window manager;
			// changing it later does not move existing windows.
			_windowManager = PopupViewManager ?? context.GetSystemService("window").JavaCast<IWindowManager>();

			_windowLayout = new WindowLayout(context);
			_windowLayout.Touch += new EventHandler<View.TouchEventArgs>(OnTouch);
			_windowLayout.BackPressed += new EventHandler(OnBackPressed);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Tears down any shown window first, then unhooks and removes the layout.
				OnDismiss();

				if (_windowLayout != null)
				{
					_windowLayout.Touch -= new EventHandler<View.TouchEventArgs>(OnTouch);
					_windowLayout.BackPressed -= new EventHandler(OnBackPressed);
					_windowLayout.RemoveFromParent();
					_windowLayout.Dispose();
					_windowLayout = null;

				}
			}

			// These references are cleared on both the dispose and the finalizer paths.
			_windowManager = null;
			_contentView = null;
			Context = null;

			base.Dispose(disposing);
			GC.Collect();
		}

		public static IViewManager PopupViewManager
		{
			get { return _popupViewManager; }
			set
			{
				_popupViewManager = value;
				// Setting a manager empties the popup stack, so CurrentPopup is null until another
				// window is shown.
				_popupWindowStack.Clear();
			}
		}

		public static View CurrentPopup
		{
			get
			{
				int count = _popupWindowStack.Count;
				return count > 0 ? _popupWindowStack[count - 1] : null;
			}
		}

		public Context Context { get; protected set; }
		public event EventHandler DismissEvent;
		public event CancelEventHandler DismissingEvent;


		/// <summary>
		/// Root layout added to the window manager; it turns a tracked Back press, a down followed
		/// by an uncanceled up, into its BackPressed event.
		/// </summary>
		class WindowLayout : RelativeLayout
		{
			public WindowLayout(Context context)
				: base(context)
			{
			}

			public event EventHandler BackPressed;

			public override bool DispatchKeyEvent(KeyEvent e)
			{
				// Dispatch routes the Back key through this view's OnKeyDown and OnKeyUp with its
				// dispatcher state, which lets StartTracking and IsTracking pair the down and up
				// events.
				if (e.KeyCode == Keycode.Back && e.Dispatch(this, this.KeyDispatcherState, this))
				{
					return true;
				}

				return base.DispatchKeyEvent(e);
			}

			public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back)
				{
					e.StartTracking();
					return true;
				}
				return false;
			}

			public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
			{
				if (keyCode == Keycode.Back && e.IsTracking && !e.IsCanceled)
				{
					return HandleBackKey();
				}

				base.OnKeyUp(keyCode, e);
				return false;
			}

			/// <summary>
			/// Reports the key as handled whether or not anything listens.
			/// </summary>
			public bool HandleBackKey()
			{
				if (BackPressed != null)
				{
					BackPressed(this, EventArgs.Empty);
				}

				return true;
			}
		}

		public class BackPressedEventArgs : EventArgs
		{
			public BackPressedEventArgs()
			{
			}

			public bool Handled { get; set; }
		}


		/// <summary>
		/// Runs once per out animation: the handler detaches itself, the layout is hidden, and
		/// OnDismiss is posted to the layout's queue; the animation flag is cleared only after
		/// that, so input stays blocked until removal is done.
		/// </summary>
		void OnOutAnimationEnd(object sender, Animation.AnimationEndEventArgs args)
		{
			Animation animation = (Animation)sender;
			animation.AnimationEnd -= new EventHandler<Animation.AnimationEndEventArgs>(OnOutAnimationEnd);

			if (_contentView != null)
			{
				_contentView.ClearAnimation();
			}

			if (_windowLayout != null)
			{
				_windowLayout.Visibility = ViewStates.Gone;
				_windowLayout.Post(delegate
				{
					OnDismiss();
					_isInOutAnimation = false;
				});
			}
			else
			{
				_isInOutAnimation = false;
			}
		}

		bool OnDismissing()
		{
			if (DismissingEvent != null)
			{
				CancelEventArgs ce = new CancelEventArgs();
				DismissingEvent(this, ce);
				// Any handler that sets Cancel keeps the window open; with no handlers the dismiss
				// goes ahead.
				return !ce.Cancel;
			}
			return true;
		}

		public void Dismiss()
		{
			// Does nothing if nothing is shown or an out animation is already running; without an
			// OutAnimation the window is removed at once.
			if (_contentView != null && _isShown && !_isInOutAnimation)
			{
				_contentView.ClearAnimation();
				Animation animation = OutAnimation;
				if (animation != null)
				{
					_isInOutAnimation = true;
					animation.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>(OnOutAnimationEnd);
					// FillAfter holds the content in its final animated state until the layout is
					// hidden.
					animation.FillAfter = true;
					_contentView.StartAnimation(OutAnimation);
				}
				else
				{
					OnDismiss();
				}
			}
		}

		public void SetCancelable(bool cancelable)
		{
			_cancelable = cancelable;
		}

		public void SetCanceledOnTouchOutside(bool cancel)
		{
			_canceledOnTouchOutside = cancel;

			// Touch-outside cancel turns on back-key cancel too, but turning it off leaves
			// _cancelable as it was.
			if (cancel)
			{
				SetCancelable(true);
			}
		}

		public Animation InAnimation { get; set; }
		public Animation OutAnimation { get; set; }

		public void SetOuterBackgroundDrawable(Drawable drawable)
		{
			_windowLayout.SetBackgroundDrawable(drawable);
		}

		public void SetOuterBackgroundColor(int color)
		{
			_windowLayout.SetBackgroundColor(new Color(color));
		}

		public void SetOuterBackgroundColor(Color color)
		{
			_windowLayout.SetBackgroundColor(color);
		}

		protected void Show(View view, RelativeLayout.LayoutParams layoutParams, WindowManagerFlags flags = default(WindowManagerFlags))
		{
			// One content view per window; a call while one is shown is ignored.
			if (_contentView == null && !_isShown)
			{
				_isShown = true;
				_windowLayout.Visibility = ViewStates.Visible;
				_windowLayout.AddView(view, layoutParams);

				WindowManagerLayoutParams p = new WindowManagerLayoutParams();
				p.Gravity = GravityFlags.Center;
				p.Width = Android.Views.ViewGroup.LayoutParams.FillParent;
				p.Height = Android.Views.ViewGroup.LayoutParams.FillParent;
				p.Flags = flags;
				p.Format = Format.Translucent;

				// The newest window goes on top of the stack, which CurrentPopup and the static
				// HandleBackKey read.
				_popupWindowStack.Add(_windowLayout);
				_windowManager.AddView(_windowLayout, p);

				_contentView = view;

				Animation animation = InAnimation;
				if (animation != null)
				{
					_contentView.StartAnimation(animation);
				}
			}
		}

		protected void GetViewLocation(View view, int[] location)
		{
			view.GetLocationOnScreen(location);
			// When the window manager is itself a View, the location is made relative to it; e.g.
			// a view at screen (100, 300) inside a manager view at (0, 80) gets (100, 220).
			View wm = _windowManager as View;
			if (wm != null)
			{
				int[] wml = new int[2];
				wm.GetLocationOnScreen(wml);
				location[0] -= wml[0];
				location[1] -= wml[1];
			}
		}

		protected virtual bool IsOutOfBounds(MotionEvent e)
		{
			int x = (int)e.RawX;
			int y = (int)e.RawY;

			int[] location = new int[2];
			_contentView.GetLocationOnScreen(location);

			int left = location[0];
			int right = left + _contentView.Width;
			int top = location[1];
			int bottom = top + _contentView.Height;

			// Edges count as inside, so a touch exactly on the border does not dismiss.
			return x < left || x > right || y < top || y > bottom;
		}

		/// <summary>
		/// Forwards a Back press to the topmost popup; returns false when no popup is shown.
		/// </summary>
		public static bool HandleBackKey()
		{
			WindowLayout layout = CurrentPopup as WindowLayout;
			return layout != null && layout.HandleBackKey();
		}

		void OnBackPressed(object sender, EventArgs e)
		{
			// A handler that sets Handled keeps the window open; otherwise a cancelable window
			// asks DismissingEvent before dismissing.
			if (!_isInOutAnimation)
			{
				if(BackPressed != null)
				{
					BackPressedEventArgs args = new BackPressedEventArgs();
					BackPressed(this, args);
					if (args.Handled)
					{
						return;
					}
				}

				if(_cancelable && OnDismissing())
				{
					Dismiss();
				}
			}
		}

		public event EventHandler BackPressed;

		protected int Scale(int value, ComplexUnitType unit)
		{
			// e.g. 48 in Dip at density 2 gives 96 pixels; system resources are used once Context
			// has been cleared.
			return (int)TypedValue.ApplyDimension(unit, value, (Context == null ? Resources.System : Context.Resources).DisplayMetrics);
		}

		void OnTouch(object sender, View.TouchEventArgs e)
		{
			if (_canceledOnTouchOutside && !_isInOutAnimation)
			{
				MotionEvent ev = e.Event;
				// A dismiss needs both the down and the up outside the content, so a drag that
				// starts inside and ends outside keeps the window open.
				if (ev.Action == MotionEventActions.Down)
				{
					if (IsOutOfBounds(ev))
					{
						_downEventOutOfBounds = true;
					}
					else
					{
						_downEventOutOfBounds = false;
					}
				}
				else if (ev.Action == MotionEventActions.Up)
				{
					if (_downEventOutOfBounds && IsOutOfBounds(ev) && OnDismissing())
					{
						Dismiss();
					}
					_downEventOutOfBounds = false;
				}
			}
		}

		void OnDismiss()
		{
			// Guarded by _isShown so the posted call from the out animation and a Dispose call
			// cannot remove the window twice.
			if (_isShown)
			{
				_isShown = false;
				_popupWindowStack.Remove(_windowLayout);

				// RemoveView is called only while the layout is still attached to a parent.
				if (_windowLayout.Parent != null)
				{
					_windowManager.RemoveView(_windowLayout);
				}
				_windowLayout.RemoveAllViews();

				// A running content animation is cleared before the content view reference is
				// dropped.
				if (_contentView.Animation != null && _contentView.Animation.HasStarted && !_contentView.Animation.HasEnded)
				{
					_contentView.ClearAnimation();
				}
				_contentView = null;

				if (DismissEvent != null)
				{
					DismissEvent(this, new EventArgs());
				}
			}
		}
	}
}
