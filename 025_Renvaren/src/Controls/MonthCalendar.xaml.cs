/*
 * Shows a month as a scrollable grid of 18 week rows: the middle six (items 42 to 83) are the
 * visible weeks, and the six rows above and the six below are off-screen buffers used while
 * swiping. InitializeGrid rebuilds the day items, the border table and the weekday header on each
 * size change. ResetList then fills in dates through LoadMonth, the selection through
 * UpdateSelectedItem and the event marks through UpdateDataSourceEvents. A vertical drag moves the
 * grid through Canvas.Top, and past a third of the height a storyboard scrolls to the next or
 * previous month, after which Date changes and the grid snaps back to StartPosition. A tap with no
 * vertical movement selects the tapped day.
 */
namespace Renvaren.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using System.Globalization;
	using Renvaren.Controls.AdvancedDataGrid.DataInterfaces;

	/// <summary>
	/// Represents control that displays month information.
	/// </summary>
	public partial class MonthCalendar : UserControl
	{
		internal const double CellHeight = 69d;
		private const Int32 cntRowsAbove = 6;
		private const Int32 cntDaysAbove = cntRowsAbove * 7;
		private const Int32 cntRows = (3 * cntRowsAbove);
		/// <summary>
		/// Equals -cntRowsAbove × CellHeight (-6 × 69), the offset that puts the six buffer rows
		/// above the canvas top so grid item 42 starts the first visible row.
		/// </summary>
		private const double StartPosition = -414d;

		private Boolean m_bShowSelected = false;

		public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(ICalendarDataSource), typeof(MonthCalendar), new
		PropertyMetadata(null, new PropertyChangedCallback(DataSourcePropertyChanged)));

		/// <summary>
		/// Set by TryFinishDrag; story_Completed compares its sender with these fields to decide
		/// whether Date moves back a month, moves forward a month or stays (m_centerStory).
		/// </summary>
		private Storyboard m_leftStory;
		private Storyboard m_rightStory;
		private Storyboard m_centerStory;

		/// <summary>
		/// Construct an empty instance of the class.
		/// </summary>
		public MonthCalendar()
		{
			this.m_date = DateTime.Today;
			this.InitializeComponent();
			// Registered with handledEventsToo set to true, so drags and taps still arrive when a
			// child item has already marked the manipulation event handled.
			m_grid.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(List_ManipulationCompleted), true);
			m_grid.AddHandler(UIElement.ManipulationDeltaEvent, new EventHandler<ManipulationDeltaEventArgs>(List_ManipulationDelta), true);
			m_canvas.SizeChanged += new SizeChangedEventHandler(MonthCalendar_SizeChanged);

		}

		private void MonthCalendar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Clipping hides the buffer rows above and below the visible weeks, which lie outside
			// the canvas bounds.
			m_canvas.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height) };
			// Each size change clears and recreates every child, so item state comes only from
			// what ResetList assigns afterwards.
			InitializeGrid();
		}

		/// <summary>
		/// Specifies whether the calendar label is visible.
		/// </summary>
		public Boolean ShowTitle
		{
			get
			{
				return m_label.Visibility == Visibility.Visible;
			}
			set
			{
				m_label.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Specifies whether the selected date should be highlighted in the calendar.
		/// </summary>
		public Boolean ShowSelected
		{
			get
			{
				return m_bShowSelected;
			}
			set
			{
				m_bShowSelected = value;
			}
		}

		/// <summary>
		/// The data source used to search for calendar events.
		/// </summary>
		public ICalendarDataSource DataSource
		{
			get
			{
				return (ICalendarDataSource)GetValue(DataSourceProperty);
			}
			set
			{
				SetValue(DataSourceProperty, value);
			}
		}

		private static void DataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MonthCalendar mc = (MonthCalendar)d;
			// Any new data source, including null, reloads the month and recomputes the event
			// marks.
			mc.ResetList();
		}

		private void InitializeGrid()
		{
			m_grid.ColumnDefinitions.Clear();
			m_grid.RowDefinitions.Clear();
			m_grid.Children.Clear();
			m_table.ColumnDefinitions.Clear();
			m_table.RowDefinitions.Clear();
			m_table.Children.Clear();
			m_header.ColumnDefinitions.Clear();
			m_header.Children.Clear();
			m_grid.Width = this.ActualWidth;

			GridLength columnWidthLength = new GridLength(1, GridUnitType.Star);
			GridLength rowHeightLength = new GridLength(CellHeight, GridUnitType.Pixel);
			for (Int32 i = 0; i < 7; i++)
			{
				m_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = columnWidthLength });
			}
			// cntRows (18) rows of seven items make 126 day cells; because children are added row
			// by row, GetCalendarItem can rely on index = row × 7 + column.
			for (Int32 i = 0; i < cntRows; i++)
			{
				m_grid.RowDefinitions.Add(new RowDefinition() { Height = columnWidthLength });
			}

			for (Int32 i = 0; i < cntRows; i++)
			{
				for (Int32 c = 0; c < 7; c++)
				{
					MonthCalendarItem item = new MonthCalendarItem();
					Grid.SetRow(item, i);
					Grid.SetColumn(item, c);
					m_grid.Children.Add(item);
				}
			}

			// Table borders
			var bb = BorderBrush;
			var thickness = new Thickness(0, 0, 1, 1);
			for (Int32 i = 0; i < 7; i++)
			{
				m_table.ColumnDefinitions.Add(new ColumnDefinition() { Width = columnWidthLength });
			}
			for (Int32 i = 0; i < 6; i++)
			{
				m_table.RowDefinitions.Add(new RowDefinition() { Height = rowHeightLength });
			}

			for (Int32 i = 0; i < 6; i++)
			{
				for (Int32 c = 0; c < 7; c++)
				{
					var item = new Border();
					// The border cells are not hit-testable, so they never take the taps meant for
					// the day items.
					item.IsHitTestVisible = false;
					item.VerticalAlignment = VerticalAlignment.Stretch;
					item.HorizontalAlignment = HorizontalAlignment.Stretch;
					item.BorderThickness = thickness;
					item.BorderBrush = bb;
					Grid.SetRow(item, i);
					Grid.SetColumn(item, c);
					m_table.Children.Add(item);
				}
			}

			// Header labels
			var tt = new Thickness(0, 0, 0, 1);
			var dtfinfo = CultureInfo.CurrentCulture.DateTimeFormat;
			var firstDayInWeek = (int)dtfinfo.FirstDayOfWeek;
			for (int i = 0; i < 7; i++)
			{
				var brd = new Border();
				brd.BorderBrush = bb;
				brd.BorderThickness = tt;
				brd.Background = this.Background;
				brd.Padding = Padding;
				brd.HorizontalAlignment = HorizontalAlignment.Stretch;
				brd.VerticalAlignment = VerticalAlignment.Stretch;
				var label = new TextBlock();
				label.HorizontalAlignment = HorizontalAlignment.Left;	// Header is always left aligned
				label.VerticalAlignment = VerticalContentAlignment;
				label.FontFamily = FontFamily;
				label.FontSize = 20;
				label.FontStretch = FontStretch;
				label.FontStyle = FontStyle;
				label.FontWeight = FontWeight;
				label.Foreground = Foreground;
				// Rotates the culture's Sunday-based day names so column 0 is FirstDayOfWeek; with
				// Monday first (1), column 0 shows index 1 and column 6 wraps round to index 0,
				// Sunday.
				label.Text = dtfinfo.AbbreviatedDayNames[(i + firstDayInWeek) % 7];
				brd.Child = label;

				Grid.SetColumn(brd, i);
				m_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = columnWidthLength });
				m_header.Children.Add(brd);
			}

			ResetList();
		}

		private DateTime m_date;

		/// <summary>
		/// Gets or sets calendar date.
		/// </summary>
		public DateTime Date
		{
			get
			{
				return m_date;
			}
			set
			{
				// Only a real change reloads the month and raises DateChanged; the swipe
				// storyboards depend on this setter to rebuild the grid for the new month.
				if (m_date != value)
				{
					m_date = value;
					ResetList();
					if (DateChanged != null)
						DateChanged(this, EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Occurs when the value of Date property changes.
		/// </summary>
		public event EventHandler DateChanged;

		/// <summary>
		/// Occurs when the value of SelectedDate property changes.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Gets or sets the selected date in the calendar.
		/// </summary>
		public DateTime? SelectedDate
		{
			get
			{
				return (DateTime?)GetValue(SelectedDateProperty);
			}
			set
			{
				// Equal values are skipped, so SelectionChanged fires once per actual change; null
				// never equals a date here.
				if ((DateTime?)GetValue(SelectedDateProperty) != value)
				{
					SetValue(SelectedDateProperty, value);
					UpdateSelectedItem();

					if (SelectionChanged != null)
						SelectionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// DependencyProperty for the SelectedDate Property.
		/// </summary>
		public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate",
			typeof(DateTime?),
			typeof(MonthCalendar), null);

		/// <summary>
		/// Gets date of the first visible day in calendar.
		/// </summary>
		public DateTime FirstVisibleDate
		{
			get
			{
				// Item 42 is the first cell of the visible rows; reading it needs InitializeGrid
				// to have created the items.
				return GetCalendarItem(cntDaysAbove).Date;
			}
		}

		private void UpdateSelectedItem()
		{
			// When ShowSelected is false, the items' IsSelected flags are left as they were.
			if (ShowSelected)
			{
				for (int i = 0; i < m_grid.Children.Count; i++)
				{
					MonthCalendarItem c = GetCalendarItem(i);
					if (c.Date == SelectedDate)
						c.IsSelected = true;
					else
						c.IsSelected = false;
				}
			}
		}

		private MonthCalendarItem GetCalendarItem(int itemInd)
		{
			return (MonthCalendarItem)m_grid.Children[itemInd];
		}

		private void SetListPosition(double pos)
		{
			Canvas.SetTop(m_grid, StartPosition + pos);
		}

		/// <summary>
		/// Marks the visible days that have events in DataSource.
		/// </summary>
		public void UpdateDataSourceEvents()
		{
			// One slot per visible day; a non-null slot means some entry covers that day.
			object[] marked = new object[cntDaysAbove];
			if (DataSource != null)
			{
				var firstDate = FirstVisibleDate;

				foreach (var entry in DataSource.GetRange(firstDate, firstDate.AddDays(cntDaysAbove)))
				{
					DateTime entryStartDate, entryEndDate;
					DataSource.GetElementRange(entry, out entryStartDate, out entryEndDate);
					// Indices are whole days from firstDate (truncated), with the end index made
					// exclusive; an entry from firstDate+3 to firstDate+5 marks slots 3, 4 and 5,
					// and entries that reach outside the window are clamped to 0..42.
					int startIndex = (int)(entryStartDate - firstDate).TotalDays;
					int endIndex = (int)(entryEndDate - firstDate).TotalDays + 1;
					if (startIndex < 0) startIndex = 0;
					if (endIndex > cntDaysAbove) endIndex = cntDaysAbove;
					for (int i = startIndex; i < endIndex; i++)
						marked[i] = entry;
				}
			}
			for (int i = 0; i < marked.Length; i++)
			{
				// Visible slot i maps to grid item 42 + i.
				GetCalendarItem(cntDaysAbove + i).HasEvent = marked[i] != null;
			}
		}

		/// <summary>
		/// Returns 1 to 7, the days back from dt to the first day of its week, using 7 instead of 0
		/// so a month that starts on the first weekday still shows a full week before it. With
		/// Monday first, a Sunday gives 0 − 1 = −1, then 6; a Monday gives 0, then 7.
		/// </summary>
		private static int GetStartingDayOffset(DateTime dt)
		{
			int firstDay = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			int thisDay = (int)dt.DayOfWeek;
			int start = thisDay - firstDay;
			if (start < 0) start += 7;
			if (start == 0) start = 7;
			return start;
		}


		private void LoadMonth()
		{
			m_label.Text = Date.ToString("MMMM, yyyy").ToUpper();
			int year = Date.Year;
			int month = Date.Month;
			DateTime firstDay = new DateTime(year, month, 1);
			int startPos = GetStartingDayOffset(firstDay);

			// Puts item 42 on the week start before the 1st: in a Sunday-first culture, a month
			// that begins on Wednesday gives startPos 3, so items 42–44 are the last days of the
			// previous month and item 45 is the 1st. The 42 buffer cells before and after continue
			// one day per cell.
			int start = -startPos - cntDaysAbove;
			for (int i = 0; i < m_grid.Children.Count; i++)
			{
				MonthCalendarItem item = GetCalendarItem(i);
				DateTime day = firstDay.AddDays(start++);
				item.Assign(day, day.Month == month);
			}
		}

		private void ResetList()
		{
			if (m_grid.Children.Count > 0)
			{
				LoadMonth();
				UpdateSelectedItem();
				UpdateDataSourceEvents();
			}
		}

		private Storyboard CreateStoryboard(double moveTo, bool animateOpacity)
		{
			Int32 animationTime = 200;

			Storyboard story = new Storyboard();
			DoubleAnimation animation = new DoubleAnimation();
			// FillBehavior.Stop drops the animated Canvas.Top when the 200 ms run ends, which is
			// why story_Completed sets the position itself.
			animation.FillBehavior = FillBehavior.Stop;
			Storyboard.SetTarget(animation, m_grid);
			Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Top)"));
			animation.To = moveTo;
			animation.Duration = new Duration(TimeSpan.FromMilliseconds(animationTime));
			story.Children.Add(animation);

			if (animateOpacity)
			{
				DoubleAnimation animationOpacity = new DoubleAnimation();
				// Fades to 0 in 100 ms and then auto-reverses over the next 100 ms, lasting
				// exactly as long as the move.
				animationOpacity.AutoReverse = true;
				Storyboard.SetTarget(animationOpacity, m_grid);
				Storyboard.SetTargetProperty(animationOpacity, new PropertyPath("Opacity"));
				animationOpacity.To = 0d;
				animationOpacity.Duration = new Duration(TimeSpan.FromMilliseconds(animationTime / 2));
				story.Children.Add(animationOpacity);
			}

			// Every storyboard, including the centring one, reports to story_Completed.
			story.Completed += new EventHandler(story_Completed);
			return story;
		}

		private void story_Completed(object sender, EventArgs e)
		{
			if (sender == m_leftStory)
			{
				Date = Date.AddMonths(-1);
			}
			else if (sender == m_rightStory)
			{
				Date = Date.AddMonths(1);
			}
			// Snaps back to StartPosition once the grid holds the new month, or after a plain
			// spring-back.
			SetListPosition(0);
		}

		/// <summary>
		/// Takes the date one month before (up) or after Date, steps back to its week start with
		/// GetStartingDayOffset, and counts whole weeks from grid item 0 to that day. The result in
		/// pixels is the Canvas.Top distance that brings that week row to the top; a week 10 rows
		/// below item 0 gives 690, which is animated to −690.
		/// </summary>
		private double CalculateMove(bool up)
		{
			DateTime prevDay = Date.AddMonths(up ? -1 : 1);
			int dayStart = GetStartingDayOffset(prevDay);
			MonthCalendarItem firstDay = GetCalendarItem(0);
			DateTime firstWeekDay = prevDay.AddDays(-dayStart);
			int moveBy = (firstWeekDay - firstDay.Date).Days / 7;
			return moveBy * CellHeight;
		}

		private bool TryFinishDrag(double distance)
		{
			// The threshold is a third of the control height, 160 px for a 480 px tall calendar; a
			// positive (downward) drag goes to the previous month through m_leftStory.
			if (Math.Abs(distance) > this.ActualHeight / 3)
			{
				double moveTo = CalculateMove(distance > 0);
				if (distance > 0)
				{
					m_leftStory = CreateStoryboard(-moveTo, true);
					m_leftStory.Begin();
				}
				else
				{
					m_rightStory = CreateStoryboard(-moveTo, true);
					m_rightStory.Begin();
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		private MonthCalendarItem GetCell(DependencyObject source)
		{
			// Walks up the visual tree from the touched element; returns null when there is no
			// MonthCalendarItem ancestor, so the tap then selects nothing.
			while (source != null)
			{
				MonthCalendarItem cell = source as MonthCalendarItem;
				if (cell != null)
					return cell;
				source = System.Windows.Media.VisualTreeHelper.GetParent(source);
			}
			return null;
		}

		private void List_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			double distance = e.TotalManipulation.Translation.Y;
			// No vertical movement at all is treated as a tap.
			if (distance == 0)
			{
				DependencyObject source = e.OriginalSource as DependencyObject;
				MonthCalendarItem cell = GetCell(source);
				if (cell != null)
				{
					SelectedDate = cell.Date;
					return;
				}
			}
			else
			{
				// A drag that did not start a month change springs back to StartPosition; the
				// centring storyboard is created once and then reused.
				if (!m_ignoreDelta)
				{
					if (m_centerStory == null)
					{
						m_centerStory = CreateStoryboard(StartPosition, false);
					}
					m_centerStory.Begin();
				}
				// Cleared here so the next gesture starts tracking again.
				m_ignoreDelta = false;
			}
		}

		/// <summary>
		/// Set once a drag has started a month animation, so the rest of that gesture no longer
		/// moves the grid.
		/// </summary>
		private bool m_ignoreDelta = false;

		private void List_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			if (!m_ignoreDelta)
			{
				Point pnt = e.DeltaManipulation.Translation;
				// Frames that move one pixel or less vertically are ignored.
				if (Math.Abs(pnt.Y) > 1)
				{
					double distance = e.CumulativeManipulation.Translation.Y;
					if (TryFinishDrag(distance))
					{
						m_ignoreDelta = true;
					}
					else
					{
						// Below the threshold, the grid follows the finger by the cumulative
						// offset from StartPosition.
						SetListPosition(distance);
					}
				}
			}
			// Marked handled on every frame, including ignored ones, so parent elements do not
			// also act on the drag.
			e.Handled = true;
		}
	};



}
