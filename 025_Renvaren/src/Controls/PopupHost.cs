/*
 * Shows a content element in a full-frame panel with a title row, a content row and a row of
 * buttons, then hands a result back to a callback. The constructor builds a Border around a
 * three-row Grid and prepares open and close storyboards. Open places the Border either in a Popup
 * or in the frame's root Grid, hides the page's application bar and takes over the back key. The
 * open animation starts when the Border loads. Close runs the close animation, which removes the
 * panel, restores the page and invokes the callback once with Result; the static IsAnyPopupOpen
 * flag is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Phone.Controls;

namespace Renvaren.Controls
{
	public class PopupHost : DependencyObject
	{
		/// <summary>
		/// The Border built in the constructor; it is the element that gets inserted, animated and
		/// removed.
		/// </summary>
		private FrameworkElement m_popupContainer;
		private TextBlock m_titleBlock;
		private Popup m_popup;
		/// <summary>
		/// Set by Open and cleared by OnClosed, so it is non-null for the whole time between an
		/// Open and the end of its close.
		/// </summary>
		private PhoneApplicationPage m_ownerPage;
		private bool m_wasMenuVisible;
		private Action<PopupHost> m_onClose;
		private Storyboard m_openStory;
		private Storyboard m_closeStory;
		/// <summary>
		/// Stays true from the start of the close storyboard until it completes, so repeated Close
		/// calls are ignored.
		/// </summary>
		private bool m_bClosing;

		#region Static properties and methods

		/// <summary>
		/// The default brush is looked up in the application resources when the class is first
		/// initialized.
		/// </summary>
		public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(PopupHost), new PropertyMetadata(Application.Current.Resources["PhoneChromeBrush"]));
		/// <summary>
		/// Read by Open to choose between a Popup and direct insertion into the frame's root Grid.
		/// </summary>
		public static bool UsePopupControl = false;

		/// <summary>
		/// Open sets this true and OnClosed sets it false, whichever instance runs them.
		/// </summary>
		public static bool IsAnyPopupOpen { get; set; }

		/// <summary>
		/// Returns the Grid that is the child of the frame's first visual child when that child is
		/// a Border; otherwise returns null.
		/// </summary>
		private static Grid FindRootContainer()
		{
			var frame = Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
			var border = VisualTreeHelper.GetChild(frame, 0) as Border;
			if (border != null)
				return border.Child as Grid;
			return null;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Null after Open; Close sets it to a button index, or to null for the cancel button or
		/// the back key.
		/// </summary>
		public int? Result { get; private set; }
		public IList<Button> Buttons { get; private set; }
		public FrameworkElement Content { get; private set; }

		public string Title
		{
			get { return m_titleBlock.Text; }
			set { m_titleBlock.Text = value; }
		}

		internal TextBlock TitleElement { get { return m_titleBlock; } }
		internal FrameworkElement PopupContainer { get { return m_popupContainer; } set { m_popupContainer = value; } }

		public Brush Background
		{
			get { return (Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}
		#endregion

		#region Constructor and initialization
		public PopupHost(FrameworkElement content, string titleText, params string[] buttons)
			: this(content, titleText, false, buttons)
		{
		}

		/// <summary>
		/// The column count equals the number of buttons, with a minimum of one, so 3 buttons give
		/// 3 columns. The title and the content span all columns, and each button takes one column
		/// in the last row. The Border starts fully transparent so the open animation can fade it
		/// in.
		/// </summary>
		public PopupHost(FrameworkElement content, string titleText, bool lastButtonIsCancel, params string[] buttons)
		{
			var border = new Border() 
			{ 
				Name = "PopupHost", 
				Opacity = 0, 
				Padding = new Thickness(12, 0, 12, 0), 
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, 
				VerticalAlignment = System.Windows.VerticalAlignment.Stretch 
			};
			// Binding the Border to this object's Background property makes later changes to
			// Background repaint the panel.
			border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { Source = this });
			m_popupContainer = border;
			// Loaded fires on every insertion into the tree, so the open animation replays on each
			// Open.
			border.Loaded += border_Loaded;

			var columns = buttons != null ? Math.Max(buttons.Length, 1) : 1;
			Content = content;
			// group everything in one grid
			var grid = new Grid();
			border.Child = grid;
			
			for (int i = 0; i < columns; i++)
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition());
			grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

			// set up title block
			m_titleBlock = new TextBlock();
			m_titleBlock.Text = titleText;
			m_titleBlock.Padding = new Thickness(12, 47, 0, 10);
			m_titleBlock.FontFamily = (FontFamily)Application.Current.Resources["PhoneFontFamilySemiBold"];
			m_titleBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			m_titleBlock.FontSize = 22.67;
			m_titleBlock.Foreground = (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"];
			grid.Children.Add(m_titleBlock);
			Grid.SetColumnSpan(m_titleBlock, columns);

			// add buttons
			AddButtons(grid, lastButtonIsCancel, buttons);

			// put content into grid
			grid.Children.Add(content);
			Grid.SetColumnSpan(content, columns);
			Grid.SetRow(content, 1);	// row "0" is "Title", row "1" is "Content", row "2" is "Buttons"

			// animations are ready
			CreateAnimations(border);
		}

		/// <summary>
		/// Each button's Tag holds its index, and HandleButtonClick passes that Tag to Close as the
		/// result. With null buttons, Buttons stays null.
		/// </summary>
		private void AddButtons(Grid grid, bool lastButtonIsCancel, string[] buttons)
		{
			if (buttons != null)
			{
				var list = Buttons = new Button[buttons.Length];
				Button btn = null;
				for (int i = 0; i < buttons.Length; i++)
				{
					btn = new Button() { Content = buttons[i] };
					btn.Tag = i;
					btn.Click += HandleButtonClick;
					grid.Children.Add(btn);
					Grid.SetColumn(btn, i);
					Grid.SetRow(btn, 2);
					list[i] = btn;
				}
				// The null check covers an empty array, where the loop creates no button.
				if (lastButtonIsCancel && btn != null)
					btn.Tag = null; // so that Cancel button does not return any (success) result
			}
		}
		#endregion
		#region Open, Close

		/// <summary>
		/// Does nothing if the panel is already shown. It throws if an earlier Open has not yet
		/// reached OnClosed. The current frame content must be a PhoneApplicationPage, or the cast
		/// fails.
		/// </summary>
		public void Open(Action<PopupHost> onClose)
		{
			// insert popup container into visual tree: Use popup or replace root element
			if (IsOpen) return; // popup already visible

			if (m_ownerPage != null)
				throw new Exception();	// something bad happened

			Result = null;
			m_onClose = onClose;

			var frame = Application.Current.RootVisual as PhoneApplicationFrame;
			m_ownerPage = (PhoneApplicationPage)frame.Content;
			m_ownerPage.BackKeyPress += Page_BackKeyPress;

			if (UsePopupControl)
			{
				m_popup = new Popup();

				// Closing the Popup by any route ends in OnClosed.
				m_popup.Closed += (object e, EventArgs a) => { OnClosed(); };
				m_popup.VerticalOffset = 0;
				m_popup.Child = m_popupContainer;
				m_popup.Width = frame.ActualWidth;				// NOTE: should be equal to popupContainer.Width
				m_popup.Height = frame.ActualHeight - m_popup.VerticalOffset;		// NOTE: should be equal to popupContainer.Height + popup.VerticalOffset
				// The container is sized to the whole frame, less the zero vertical offset.
				m_popupContainer.Width = m_popup.Width;
				m_popupContainer.Height = m_popup.Height;
			}
			else
			{
				var root = FindRootContainer();
				// When the frame's Border does not hold a Grid, the existing child is moved into a
				// new Grid so the panel can sit beside it as a sibling. Focus is moved to the
				// frame before the current child is detached.
				if (root == null)
				{
					frame.IsTabStop = true;
					frame.Focus();
					var border = (Border)VisualTreeHelper.GetChild(frame, 0);
					var uiElement = border.Child;
					border.Child = null;
					var grid = new Grid() { VerticalAlignment = System.Windows.VerticalAlignment.Stretch, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };

					root = grid;
					// Swap out the XAML root element as phone only supports one element in the root frame:						
					grid.Children.Add(uiElement);
					border.Child = root;
				}
				// Added last, so the Grid draws it above the page content.
				root.Children.Add(m_popupContainer);
			}
			// hide menu
			m_wasMenuVisible = false;
			if (m_ownerPage.ApplicationBar != null)
			{
				// Remembered so that Close can show the application bar again.
				m_wasMenuVisible = m_ownerPage.ApplicationBar.IsVisible;
				m_ownerPage.ApplicationBar.IsVisible = false;
			}
			// show popup container
			m_popupContainer.UpdateLayout();
			if (m_popup != null)
				m_popup.IsOpen = true;
			PopupHost.IsAnyPopupOpen = true;
		}

		/// <summary>
		/// In Popup mode this reports the Popup's state; otherwise it checks whether the container
		/// is still in the root Grid.
		/// </summary>
		public bool IsOpen
		{
			get 
			{
				if (m_popup == null)
				{
					var root = FindRootContainer();
					return root != null && root.Children.Contains(m_popupContainer);
				}
				return m_popup.IsOpen;
			}
		}

		/// <summary>
		/// The Completed handler is removed before it is added so that repeated opens never leave
		/// two subscriptions.
		/// </summary>
		public void Close(int? result)
		{
			if (IsOpen && !m_bClosing)
			{
				m_bClosing = true;
				Result = result;	// valid button index, or null
				// unhide menu
				if (m_wasMenuVisible)
				{
					m_ownerPage.ApplicationBar.IsVisible = m_wasMenuVisible;
					m_wasMenuVisible = false;
				}
				m_closeStory.Completed -= m_closeStory_Completed;
				m_closeStory.Completed += m_closeStory_Completed;
				m_closeStory.Begin();
			}
		}

		/// <summary>
		/// In Popup mode, setting IsOpen to false also raises Closed, which runs OnClosed. The
		/// second OnClosed call finds the fields already cleared, so the callback still runs only
		/// once.
		/// </summary>
		private void m_closeStory_Completed(object sender, EventArgs e)
		{
			// remove popup container from visual tree
			if (m_popup == null)
			{
				var root = FindRootContainer();
				if (root != null)
					root.Children.Remove(m_popupContainer);
			}
			else
			{
				m_popup.IsOpen = false;
			}
			OnClosed();
			m_bClosing = false;
		}

		/// <summary>
		/// Each step checks for and clears its own state, so a repeated call does nothing more. The
		/// callback is cleared before it is invoked, and since m_ownerPage is already null, the
		/// callback may call Open again.
		/// </summary>
		private void OnClosed()
		{
			// remove popup container from visual tree
			if (m_popup != null)
			{
				m_popup.Child = null;
				m_popup = null;
			}
			if (m_ownerPage != null)
			{
				m_ownerPage.BackKeyPress -= Page_BackKeyPress;
				m_ownerPage = null;
			}
			if (m_onClose != null)
			{
				var onClose = m_onClose;
				m_onClose = null;
				onClose(this);
			}
			PopupHost.IsAnyPopupOpen = false;
		}
		#endregion

		#region Animations
		/// <summary>
		/// Builds a one-key-frame animation that sets the property to the given value at keyTime
		/// and holds it there.
		/// </summary>
		private static Timeline CreatePropertySetter(DependencyObject target, string path, TimeSpan keyTime, object value)
		{
			ObjectAnimationUsingKeyFrames timeline = new ObjectAnimationUsingKeyFrames();

			DiscreteObjectKeyFrame keyframe = new DiscreteObjectKeyFrame();
			keyframe.KeyTime = keyTime;
			keyframe.Value = value;

			timeline.KeyFrames.Add(keyframe);
			timeline.FillBehavior = FillBehavior.HoldEnd;

			Storyboard.SetTarget(timeline, target);
			Storyboard.SetTargetProperty(timeline, new PropertyPath(path));

			return timeline;
		}

		/// <summary>
		/// The duration is given in milliseconds, and the animation holds its end value after it
		/// finishes.
		/// </summary>
		private static DoubleAnimation CreateDoubleAnim(DependencyObject target, string path, int duration, double from, double to, EasingFunctionBase ease)
		{
			DoubleAnimation timeline = new DoubleAnimation();
			timeline.From = from;
			timeline.To = to;

			Storyboard.SetTarget(timeline, target);
			Storyboard.SetTargetProperty(timeline, new PropertyPath(path));
			timeline.EasingFunction = ease;
			timeline.Duration = new Duration(new TimeSpan(0, 0, 0, 0, duration));
			timeline.FillBehavior = FillBehavior.HoldEnd;
			return timeline;
		}

		private void CreateAnimations(Border g)
		{
			// Get a reference to the root frame and page on the frame (don't do this in the static constructor or constant will be bound to design time values)
			var frame = Application.Current.RootVisual as PhoneApplicationFrame;
			var page = (PhoneApplicationPage)frame.Content;

			var projection = new System.Windows.Media.PlaneProjection();
			// The rotation pivots at 30% of the panel's width.
			projection.CenterOfRotationX = 0.3;
			g.Projection = projection;

			var titleProjection = new System.Windows.Media.PlaneProjection();
			m_titleBlock.Projection = titleProjection;
			titleProjection.CenterOfRotationX = 1.0;

			const int messageBoxInDuration = 400;
			const double messageBoxInX = 45;
			const double messageBoxInY = 15;
			const double messageBoxOutX = 45;
			const double messageBoxOutY = 10;

			// fade times
			const double fadeDelta = 35;
			// fadeDelta is a double, so this evaluates as 10000 / 35.0 ≈ 285.7, which the cast
			// truncates to 285 ms.
			const int fadeOutDuration = (int)(messageBoxInDuration * 25 / fadeDelta);

			var inEasing = new SineEase { EasingMode = EasingMode.EaseOut };
			// Both storyboards share the same SineEase instance.
			var outEasing = inEasing;

			// animate the swivel in
			m_openStory = new System.Windows.Media.Animation.Storyboard();
			m_openStory.FillBehavior = FillBehavior.HoldEnd;

			// Opening fades in from 0 to 1 while tilting back from 45° around X and 15° around Y
			// to flat, over 400 ms.
			m_openStory.Children.Add(CreateDoubleAnim(g, "Opacity", messageBoxInDuration, 0, 1, inEasing));
			m_openStory.Children.Add(CreateDoubleAnim(projection, "RotationX", messageBoxInDuration, messageBoxInX, 0, inEasing));
			m_openStory.Children.Add(CreateDoubleAnim(projection, "RotationY", messageBoxInDuration, messageBoxInY, 0, inEasing));

			// animate the swivel out
			m_closeStory = new System.Windows.Media.Animation.Storyboard();
			m_closeStory.FillBehavior = FillBehavior.HoldEnd;

			// Closing tilts out to 45° around X and 10° around Y while fading to 0, over 285 ms.
			m_closeStory.Children.Add(CreateDoubleAnim(projection, "RotationX", fadeOutDuration, 0, messageBoxOutX, outEasing));
			m_closeStory.Children.Add(CreateDoubleAnim(projection, "RotationY", fadeOutDuration, 0, messageBoxOutY, outEasing));
			m_closeStory.Children.Add(CreateDoubleAnim(g, "Opacity", fadeOutDuration, 1, 0, outEasing));
		}

		#region event handlers

		private void border_Loaded(object sender, RoutedEventArgs e)
		{
			// Seeking to zero first makes each load replay the animation from its start.
			m_openStory.SeekAlignedToLastTick(TimeSpan.Zero);
			m_openStory.Begin();
		}

		private void HandleButtonClick(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			// The Tag is an int index, or null for the cancel button, so the result is either a
			// button index or null.
			Close((int?)button.Tag);
		}

		private void Page_BackKeyPress(object sender, CancelEventArgs e)
		{
			Close(null);	// close popup host without changing the result
			// Cancelling the event keeps the page from navigating back while the panel closes.
			e.Cancel = true;
		}
		#endregion
		#endregion
	}
}
