/*
 * A ListBox that stays collapsed at the height of one item. Once it is both loaded and measured,
 * it grows to show up to five items, and it shrinks back after a tap or a loss of focus. The item
 * height comes from the first container during arrange. Expanding runs an eased Storyboard on
 * Height, and collapsing runs ElementHeightAnimator. Collapsing sets IsClosed for good, so after
 * one expand and one collapse the control ignores further taps and raises DropDownClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Renvaren.Controls.Internal
{
	public class ListPicker : ListBox
	{
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ListPicker), null);

		private double m_itemHeight;

		public event EventHandler DropDownClosed;

		public ListPicker()
		{
			// Registered with handledEventsToo set, so the handler still runs when an inner
			// element has already marked the manipulation handled.
			AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(ListPicker_ManipulationCompleted), true);
			SizeChanged += ListPicker_SizeChanged;
			Loaded += ListPicker_Loaded;
		}

		private bool IsLoaded { get; set; }

		private bool IsAnimating { get; set; }

		public bool IsClosed { get; private set; }

		public bool IsExpanded { get; private set; }

		public new object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		private void ListPicker_Loaded(object sender, RoutedEventArgs e)
		{
			// Expanding needs both the load and a measured item height; whichever of this handler
			// and ArrangeOverride runs second starts it.
			if (m_itemHeight > 0)
				Expand();
			IsLoaded = true;
		}

		private void ListPicker_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (SelectedItem != null)
			{
				try
				{
					ScrollIntoView(SelectedItem);
				}
				catch
				{
				}
			}
		}

		private void ListPicker_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			if (e.IsInertial)
				return;

			Vector translation = e.TotalManipulation.Translation;
			// A tap is a gesture with no inertia that moved less than 5 on each axis; the tapped
			// element's DataContext becomes SelectedItem.
			if (Math.Abs(translation.X) < 5 && Math.Abs(e.TotalManipulation.Translation.Y) < 5 && e.OriginalSource is FrameworkElement && !IsAnimating)
			{
				SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
				HandleExpandCollapse();
			}
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			if (IsExpanded)
			{
				// If focus moved to an element that has this control among its visual ancestors,
				// the list stays open; otherwise it collapses.
				DependencyObject element = Keyboard.FocusedElement as DependencyObject;
				while (element != null)
				{
					element = VisualTreeHelper.GetParent(element);
					if (element == this)
						return;
				}
				Collapse();
			}
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Size size = base.ArrangeOverride(finalSize);
			if (m_itemHeight == 0)
			{
				// The first container's ActualHeight is measured only once. The control is then
				// pinned to one item plus its top and bottom border, e.g. 40 + 1 + 1 = 42.
				ListBoxItem item = ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
				if (item != null)
				{
					m_itemHeight = item.ActualHeight;
					double height = CalculateListHeight(1);
					Height = height;
					size.Height = height;
					if (IsLoaded)
						Expand();
				}
			}
			return size;
		}

		private double CalculateListHeight(int itemsVisible)
		{
			return m_itemHeight * itemsVisible + BorderThickness.Top + BorderThickness.Bottom;
		}

		public void Collapse()
		{
			if (IsExpanded && !IsAnimating)
				HandleExpandCollapse();
		}

		public void Expand()
		{
			if (!IsExpanded && !IsAnimating)
				HandleExpandCollapse();
		}

		private void HandleExpandCollapse()
		{
			if (IsClosed)
				return;

			if (!IsExpanded)
			{
				if (Items != null)
				{
					int index = Items.IndexOf(SelectedItem);
					if (index >= 0)
						SelectedIndex = index;
				}
				// Visible rows are Items.Count clamped to 1..5. For example, 3 items 40 high with
				// 1-unit borders expand to 3*40 + 2 = 122, and 8 items stop at 5 rows.
				int itemsVisible = Math.Min(Math.Max(1, Items.Count), 5);
				Storyboard storyboard = GetDropDownAnimation(Height, CalculateListHeight(itemsVisible));
				storyboard.Completed += storyboard_Completed;
				storyboard.Begin();
			}
			else
			{
				// Set before collapsing, so no later tap or Expand call can reopen the list.
				IsClosed = true;
				int itemsVisible = Math.Min(Math.Max(1, Items.Count), 5);
				ElementHeightAnimator animator = new ElementHeightAnimator();
				// The event goes through the Dispatcher queue, so it runs after the timer tick
				// that ended the animation.
				animator.Completed += (sender, e) => Dispatcher.BeginInvoke((Action)(() => OnDropDownClosed()));
				// The step count is the visible rows minus one, e.g. 4 for five rows, which gives
				// 75 ms ticks over 300 ms.
				animator.BeginAnimation(this, CalculateListHeight(1), 300, itemsVisible - 1);
			}
			IsAnimating = true;
			IsExpanded = !IsExpanded;
		}

		private void storyboard_Completed(object sender, EventArgs e)
		{
			Storyboard storyboard = (Storyboard)sender;
			storyboard.Completed -= storyboard_Completed;
			// Stopping the storyboard drops the held animated value, so the current height is read
			// first and written back as a local value. Calling Focus afterwards lets a later loss
			// of focus collapse the list.
			double height = Height;
			storyboard.Stop();
			Height = height;
			IsAnimating = false;
			Focus();
		}

		private Storyboard GetDropDownAnimation(double from, double to)
		{
			double duration = 0.4;
			CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseInOut };
			DoubleAnimation animation = new DoubleAnimation
			{
				Duration = new Duration(TimeSpan.FromSeconds(duration)),
				From = from,
				To = to,
				FillBehavior = FillBehavior.HoldEnd,
				EasingFunction = ease
			};
			Storyboard.SetTarget(animation, this);
			Storyboard.SetTargetProperty(animation, new PropertyPath("Height"));
			Storyboard storyboard = new Storyboard();
			storyboard.Children.Add(animation);
			return storyboard;
		}

		protected virtual void OnDropDownClosed()
		{
			IsAnimating = false;
			EventHandler handler = DropDownClosed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
