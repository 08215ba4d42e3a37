/*
 * A detail-item editor that shows a value as separate date and time parts and edits each part
 * through a modal picker popup. After the template is built, OnConstructed hooks taps on the two
 * parts. A tap with no vertical drag calls OnClick, which reuses or creates the matching picker,
 * loads it from EditorValue through ConvertValueToDateTime and opens it. OnPopupClosed then writes
 * either the picked value or null back to EditorValue, depending on which button closed the popup.
 * Each of the two pickers is shared across instances through a static weak reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Renvaren.Controls.Toolkit;

namespace Renvaren.Controls
{
	[TemplatePart(Name = "m_grid", Type = typeof(Grid))]
	[TemplatePart(Name = "DateControl", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "TimeControl", Type = typeof(FrameworkElement))]
	public class DetailItemDateTime : DetailItem
	{
		/// <summary>
		/// Button order is significant: OnClick toggles Buttons[1] ("none"), and OnPopupClosed maps
		/// result 0 to "done" and 1 to "none".
		/// </summary>
		static string[] EnButtons = new string[] { "done", "none", "cancel" };

		/// <summary>
		/// The defaults are composite format strings: "{0:d}" gives the short date pattern and
		/// "{0:t}" gives the short time pattern.
		/// </summary>
		public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat", typeof(string), typeof(DetailItemDateTime), new PropertyMetadata("{0:d}"));
		public static readonly DependencyProperty TimeFormatProperty = DependencyProperty.Register("TimeFormat", typeof(string), typeof(DetailItemDateTime), new PropertyMetadata("{0:t}"));
		public static readonly DependencyProperty TimeVisibilityProperty = DependencyProperty.Register("TimeVisibility", typeof(Visibility), typeof(DetailItemDateTime), new PropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty DateVisibilityProperty = DependencyProperty.Register("DateVisibility", typeof(Visibility), typeof(DetailItemDateTime), new PropertyMetadata(Visibility.Visible));

		public DetailItemDateTime() : base()
		{
			this.DefaultStyleKey = typeof(DetailItemDateTime);
		}

		protected override void OnConstructed()
		{
			// If the template has no DateControl part, nothing is hooked and base.OnConstructed is
			// skipped as well.
			FrameworkElement dateElement = GetChild(m_editor, "DateControl");
			if(dateElement == null) return;
			// Passing true as handledEventsToo makes the handler run even when an inner control
			// has already handled the press. Marking the press handled keeps ancestors that listen
			// only for unhandled events from reacting to it.
			dateElement.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.OnEditorMouseDown), true);
			dateElement.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(this.OnDateManipulationCompleted), true);
			dateElement = GetChild(m_editor, "TimeControl");
			dateElement.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(this.OnTimeManipulationCompleted), true);
			// Column 0 holds the date part and column 1 holds the time part. A collapsed part gets
			// zero width, so the grid needs at least two columns.
			Grid rootGrid = (Grid) GetChild(m_editor, "m_grid");
			if (rootGrid != null)
			{
				if (DateVisibility == Visibility.Collapsed)
				{
					rootGrid.ColumnDefinitions[0].Width = new GridLength(0);
				}
				if (TimeVisibility == Visibility.Collapsed)
				{
					rootGrid.ColumnDefinitions[1].Width = new GridLength(0);
				}
			}
			base.OnConstructed();
		}

		void OnEditorMouseDown(object sender, MouseButtonEventArgs args)
		{
			args.Handled = true;
		}

		void OnDateManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
		{
			// A zero vertical translation counts as a tap. A vertical drag, such as scrolling the
			// page, does not open the picker.
			if (args.TotalManipulation.Translation.Y == 0)
			{
				OnClick(true);
			}
		}

		void OnTimeManipulationCompleted(object sender, ManipulationCompletedEventArgs args)
		{
			if (args.TotalManipulation.Translation.Y == 0)
			{
				OnClick(false);
			}
		}

		/// <summary>
		/// DateTime.Now is the fallback. A DateTime value wins over it, and a non-empty string
		/// overrides it only when it parses. Null, any other type, or an unparseable string all
		/// yield the current time.
		/// </summary>
		protected virtual DateTime ConvertValueToDateTime()
		{
			var value = DateTime.Now;
			var date = EditorValue as DateTime?;
			if (date.HasValue) value = date.Value;
			var dateStr = EditorValue as String;
			if (!String.IsNullOrEmpty(dateStr))
			{
				DateTime parsedDate;
				if (DateTime.TryParse(dateStr, out parsedDate))
					value = parsedDate;
			}
			return value;
		}

		PopupHost m_datePopup;
		PopupHost m_timePopup;

		/// <summary>
		/// A static weak reference lets every instance reuse one picker without keeping it alive by
		/// itself. Each instance's own field holds a strong reference once it has opened a picker.
		/// </summary>
		static WeakReference DatePopupReference;
		static WeakReference TimePopupReference;

		/// <summary>
		/// Target is read into a local before IsAlive is checked, so a true result carries a
		/// reference that cannot be collected in between.
		/// </summary>
		private static bool TryGetTarget<T>(WeakReference weak, out T target) where T : class
		{
			if (weak != null)
			{
				Object rawTarget = weak.Target;
				if (weak.IsAlive)
				{
					target = (T)rawTarget;
					return true;
				}
			}
			target = default(T);
			return false;
		}

		protected virtual void OnClick(bool showDate)
		{
			if (!IsEnabled) return;
			OnPrepareEdit();

			PopupHost popup = null;
			if (showDate)
			{
				// When the field is unset and the shared picker was collected, TryGetTarget leaves
				// the field null, and a new picker is built and published.
				if (m_datePopup == null && !TryGetTarget(DatePopupReference, out m_datePopup))
				{
					m_datePopup = new PopupHost(new DatePickerPage(), "CHOOSE DATE", true, EnButtons);
					DatePopupReference = new WeakReference(m_datePopup);
				}
				popup = m_datePopup;
			}
			else
			{
				if (m_timePopup == null && !TryGetTarget(TimePopupReference, out m_timePopup))
				{
					m_timePopup = new PopupHost(new TimePickerPage(), "CHOOSE TIME", true, EnButtons);
					TimePopupReference = new WeakReference(m_timePopup);
				}
				popup = m_timePopup;
			}
			// A picker that is already open is left alone, which stops a second tap from reopening
			// it or overwriting its value.
			if (popup.IsOpen) return;
			popup.Buttons[1].Visibility = IsNullable ? Visibility.Visible : Visibility.Collapsed;
			((IDateTimePicker)popup.Content).Value = ConvertValueToDateTime();
			popup.Open(OnPopupClosed);
		}


		/// <summary>
		/// Result 0 ("done") stores the picker value and result 1 ("none") clears the value. Any
		/// other result, including cancel or null, leaves EditorValue unchanged.
		/// </summary>
		private void OnPopupClosed(PopupHost popup)
		{
			int? result = popup.Result;
			if (result == 0 && result != null)
			{
				EditorValue = ((IDateTimePicker)popup.Content).Value;
				return;
			}
			if (result == 1 && result != null)
			{
				EditorValue = null;
				return;
			}
		}

		#region DependencyProperty setters and getters
		
		/// <summary> Date format. </summary>
		public string DateFormat
		{
			get { return (string)GetValue(DateFormatProperty); }
			set { SetValue(DateFormatProperty, value); }
		}

		/// <summary> Time format. </summary>
		public string TimeFormat
		{
			get { return (string)GetValue(TimeFormatProperty); }
			set { SetValue(TimeFormatProperty, value); }
		}

		/// <summary> Determines the visibility of the time portion of the editor.</summary>
		public Visibility TimeVisibility
		{
			get { return (Visibility)GetValue(TimeVisibilityProperty); }
			set { SetValue(TimeVisibilityProperty, value); }
		}

		/// <summary>Determines the visibility of the date portion of the editor.</summary>
		public Visibility DateVisibility
		{
			get { return (Visibility)GetValue(DateVisibilityProperty); }
			set { SetValue(DateVisibilityProperty, value); }
		}

		#endregion
	}
}
