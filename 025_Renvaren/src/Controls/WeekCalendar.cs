/*
 * A vertically scrolled calendar in which each list entry is a Plane covering DaysPerPlane days,
 * either 1 or 7. On Loaded, the range from Minimum to Maximum is cut into planes that a
 * VirtualList fills through LoadPlane. Plane.Load asks GetPlaneItems for the hour-based items,
 * groups overlapping ones with RowDef, and places controls on a canvas. The list's vertical offset
 * is bound to ScrollPosition, and its whole part, read as a plane index, drives Date and
 * DateChanged. A tap without movement on an item ends in SelectItem and SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using Renvaren.Controls.Tools;
using Renvaren.Controls.Internal;

namespace Renvaren.Controls
{
    public partial class WeekCalendar : UserControl
    {
        /// <summary>
        /// Bound in WeekCalendar_Loaded to the ScrollViewer's VerticalOffset. The code reads the
        /// offset in planes: its whole part is a plane index, as ScrollTo and
        /// OnScrollPositionChanged both assume.
        /// </summary>
        public static readonly DependencyProperty ScrollPositionProperty =
            DependencyProperty.Register("ScrollPosition", typeof(double), typeof(WeekCalendar), new PropertyMetadata((double)0, ScrollPositionPropertyChanged));

        /// <summary>
        /// Stays false until Loaded has built the plane list, and while it is false the Date setter
        /// stores into m_delayedDate instead of calling ScrollTo.
        /// </summary>
        bool m_isLoaded;
        DateTime m_minimum;
        DateTime m_date;
        DateTime? m_delayedDate;

        public WeekCalendar()
        {
            InitializeComponent();
            WorkHoursShow = false;
            WorkHoursStart = new TimeSpan(8, 0, 0);
            WorkHoursEnd = new TimeSpan(16, 30, 0);
            // The default work-hour band runs from 8:00 to 16:30 and is hidden until WorkHoursShow
            // is set.
            WorkHoursBrush = new SolidColorBrush(new Color() { R = 218, G = 165, B = 32, A = 255 });

            // DaysPerPlane is still 1 when Minimum is assigned below, so the default minimum is
            // not aligned to a week start.
            DaysPerPlane = 1;
            WeekStartDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            Minimum = DateTime.Today.AddDays(-3);
            Maximum = DateTime.Today.AddDays(7);
            InitialHour = 8;
            MaxHeight = 1000; // soft keyboard issues
            BorderBrush = (Brush)Resources["PhoneForegroundBrush"];
            Loaded += new RoutedEventHandler(WeekCalendar_Loaded);
        }

        #region Public propertes
        
        /// <summary>
        /// Sets how many day columns one plane shows, and it divides both the date range and the
        /// scroll offset. IsDayCalendar only ever sets it to 1 or 7.
        /// </summary>
        internal int DaysPerPlane { get; set; }

        private void WeekCalendar_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the list's first visual child as its ScrollViewer, which the ScrollPosition
            // binding and ScrollTo both need.
            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(m_list, 0) as ScrollViewer;
            SetBinding(ScrollPositionProperty, new Binding("VerticalOffset") { Source = scrollViewer });

            // Partial days are dropped by the int cast, and the count of planes rounds up. With
            // the default range of 10 days and 7 days per plane, planeCount = (10 + 6) / 7 = 2, so
            // a partial week still gets a plane.
            int dayCount = (int)(Maximum - Minimum).TotalDays;
            int planeCount = (dayCount + DaysPerPlane - 1) / DaysPerPlane;
            
            m_list.ItemsSource = new VirtualList<Plane>(planeCount, 10, LoadPlane);
            m_isLoaded = true;
            // A Date set before loading is applied later through the dispatcher, after this
            // handler has returned, and is then cleared.
            if (m_delayedDate != null)
                Dispatcher.BeginInvoke(() =>
                {
                    Date = m_delayedDate.Value;
                    m_delayedDate = null;
                });
        }

        #region ItemTemplate
        public DataTemplate ItemTemplate { get; set; }
        #endregion
        #region DisplayMemberPath
        public string DisplayMemberPath { get; set; }
        #endregion

        #region IsDayCalendar
        /// <summary>
        /// Setting this to false selects seven-day planes. It must come before Minimum, because the
        /// Minimum setter aligns to WeekStartDay only when DaysPerPlane is already above 1.
        /// </summary>
        public bool IsDayCalendar
        {
            get { return DaysPerPlane == 1; }
            set { DaysPerPlane = value ? 1 : 7; }
        }
        #endregion
        #region HeaderFormat
        /// <summary>
        /// When set, it replaces all of GetPlaneLabel's built-in header text.
        /// </summary>
        public Func<WeekCalendar, DateTime, string> HeaderFormat { get; set; }
        #endregion
        #region WeekStartDay
        public DayOfWeek WeekStartDay { get; set; }
        #endregion

        #region InitialHour
        /// <summary>
        /// ScrollTo adds InitialHour / 25 of a plane to the offset, so the default of 8 adds 0.32.
        /// </summary>
        public double InitialHour { get; set; }
        #endregion
        #region WorkHoursStart
        /// <summary>
        /// The TypeConverter attribute lets XAML string values set this TimeSpan, and the same
        /// holds for WorkHoursEnd.
        /// </summary>
        [TypeConverter(typeof(StringToTimeSpanConverter))]
        public TimeSpan WorkHoursStart { get; set; }
        #endregion
        #region WorkHoursEnd
        [TypeConverter(typeof(StringToTimeSpanConverter))]
        public TimeSpan WorkHoursEnd { get; set; }
        #endregion
        #region WorkHoursShow
        /// <summary>
        /// When true, AddItems draws a band in the hour-label column from WorkHoursStart to
        /// WorkHoursEnd. In day mode, Saturday and Sunday planes get no band.
        /// </summary>
        public bool WorkHoursShow { get; set; }
        #endregion
        #region WorkHoursBrush
        public Brush WorkHoursBrush { get; set; }
        #endregion

        #region Minimum
        [TypeConverter(typeof(StringToDateTimeConverter))]
        public DateTime Minimum
        {
            get { return m_minimum; }
            // The change check compares against the stored value, which may already be aligned.
            set
            {
                if (m_minimum != value)
                {
                    m_minimum = value;
                    // Shifts the date to the WeekStartDay of its week, and the shift can go either
                    // way. Wednesday with a Sunday start moves by 0 - 3 = -3 days, while Sunday
                    // with a Monday start moves forward by 1 - 0 = +1.
                    if (DaysPerPlane > 1)
                    {
                        int days = (int)WeekStartDay;
                        m_minimum = m_minimum.AddDays(days - (int)value.DayOfWeek);
                    }
                }
            }
        }
        #endregion
        #region Maximum
        /// <summary>
        /// Read only in WeekCalendar_Loaded to count the planes, so a later change does not alter
        /// the plane count.
        /// </summary>
        [TypeConverter(typeof(StringToDateTimeConverter))]
        public DateTime Maximum { get; set; }
        #endregion

        #region Date
        [TypeConverter(typeof(StringToDateTimeConverter))]
        public DateTime Date
        {
            get { return m_date; }
            // The getter returns m_date, so a Date that is still waiting in m_delayedDate is not
            // visible through it.
            set
            {
                // The time of day is dropped, so only whole days are scrolled to and stored.
                value = value.Date;
                if (m_isLoaded)
                {
                    ScrollTo(value);
                    // m_date is assigned after ScrollTo. If the scroll change is handled during
                    // ScrollTo, the requested day replaces the plane start that
                    // OnScrollPositionChanged wrote.
                    m_date = value;
                }
                else
                    m_delayedDate = value;
            }
        }
 
        #region DateLabel
        public string DateLabel
        {
            get { return GetPlaneLabel(m_date); }
        }
        #endregion
        #region DateChanged
        /// <summary>
        /// Raised only from scroll changes whose whole plane index differs, and never directly by
        /// the Date setter.
        /// </summary>
        public event EventHandler DateChanged;
        #endregion
        
        private void ScrollTo(DateTime dt)
        {
            // Example: in week mode, a date nine days after Minimum gives floor(9 / 7) = 1. Adding
            // the default 8 / 25 gives an offset of 1.32, which is the second plane.
            double offset = (int)Math.Floor((dt - Minimum).TotalDays / DaysPerPlane);
            // Floor keeps a date inside a week plane on that same plane; with one day per
            // plane the day count is already whole.
            offset += InitialHour / 25;
            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(m_list, 0) as ScrollViewer;
            scrollViewer.ScrollToVerticalOffset(offset);
        }

        #endregion
        #endregion

        
        #region ScrollPosition
        private double ScrollPosition
        {
            get { return (double)GetValue(ScrollPositionProperty); }
            set { SetValue(ScrollPositionProperty, value); }
        }

        /// <summary>
        /// Scrolling within a plane leaves Date unchanged. An offset of 1.32 in week mode floors to
        /// 1, so m_date becomes Minimum plus 7 days, which is the start of that plane.
        /// </summary>
        private void OnScrollPositionChanged(double oldValue, double newValue)
        {
            newValue = Math.Floor(newValue);
            if (Math.Floor(oldValue) != newValue)
            {
                m_date = Minimum.AddDays(newValue * DaysPerPlane);
                if (DateChanged != null)
                    DateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The static property callback forwards the old and new offsets to the instance.
        /// </summary>
        private static void ScrollPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeekCalendar calendar = (WeekCalendar)d;
            calendar.OnScrollPositionChanged((double)e.OldValue, (double)e.NewValue);
        }
        #endregion

        #region DataSource
        /// <summary>
        /// Assigning a new source refreshes the planes that are already built, through
        /// UpdateDataSourceEvents.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(ICalendarDataSource), typeof(WeekCalendar), new PropertyMetadata(null, DataSourcePropertyChanged));

        public ICalendarDataSource DataSource
        {
            get { return (ICalendarDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        private static void DataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeekCalendar calendar = (WeekCalendar)d;
            calendar.UpdateDataSourceEvents();
        }

        /// <summary>
        /// Before Loaded, ItemsSource is null, the cast gives null, and nothing is refreshed.
        /// </summary>
        public void UpdateDataSourceEvents()
        {
            VirtualList<Plane> planes = (VirtualList<Plane>)m_list.ItemsSource;
            if (planes != null)
                planes.UpdateCache();
        }
        #endregion

        /// <summary>
        /// Clips each element to the plane, splits it at each midnight, and expresses times as
        /// hours from planeStart. Example: an element from 22:00 on the plane's first day to 02:00
        /// the next day gives two items, 22–24 and 24–26.
        /// </summary>
        internal List<WeekCalendarItem> GetPlaneItems(DateTime planeStart)
        {
            DateTime planeEnd = planeStart.AddDays(DaysPerPlane);
            // The query range and the clip stop one second before planeEnd. An item's End is
            // therefore below DaysPerPlane * 24, and its Start, being smaller, always maps to a
            // valid day column in AddItems.
            DateTime lastSec = planeEnd.AddSeconds(-1);
            List<WeekCalendarItem> items = new List<WeekCalendarItem>();
            if (DataSource != null)
            {
                foreach (object data in DataSource.GetRange(planeStart, lastSec))
                {
                    DateTime start, end;
                    DataSource.GetElementRange(data, out start, out end);
                    if (start < planeStart)
                        start = planeStart;
                    if (end > lastSec)
                        end = lastSec;
                    // An element that lies wholly outside the plane, or that has no length after
                    // clipping, produces no items.
                    if (start < end)
                    {
                        // create items for each day, apply offset from plane start
                        do
                        {
                            // The next midnight after start, or end if that comes first.
                            DateTime finish = start.Date.AddHours(24);
                            if (finish > end)
                                finish = end;
                            items.Add(new WeekCalendarItem {Start = (start - planeStart).TotalHours, End = (finish - planeStart).TotalHours, Data = data });
                            start = finish;
                        }
                        while (end > start);
                    }
                }
            }
            return items;
        }

        #region Internal methods
        /// <summary>
        /// A header from HeaderFormat takes priority. Otherwise, day mode gives "Today" or a long
        /// date, and week mode gives month and year plus a week number. That week number is counted
        /// with the culture's first day of week, not WeekStartDay.
        /// </summary>
        internal string GetPlaneLabel(DateTime dt)
        {
            if (HeaderFormat != null)
                return HeaderFormat(this, dt);
            if (DaysPerPlane == 1)
            {
                return dt.Date == DateTime.Today ? "Today" : dt.ToString("dddd, MMMM d, yyyy");
            }
            CultureInfo ciCurr = CultureInfo.CurrentCulture;
            int week = ciCurr.Calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek);
            return dt.ToString("MMMM yyyy") + ", Week " + week;
        }
        #endregion
        void LoadPlane(Plane plane)
        {
            plane.Load(this);
        }

        #region SelectionChanged
        public event EventHandler SelectionChanged;
        #endregion
        #region SelectedItem
        public object SelectedItem { get; set; }
        #endregion
        /// <summary>
        /// Plane calls this on a tap with the tapped control's DataContext. SelectedItem is set
        /// before SelectionChanged fires, so handlers can read it.
        /// </summary>
        internal void SelectItem(object item)
        {
            SelectedItem = item;
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
        
    }

    /// <summary>
    /// One list entry: a header row holding the plane label, above a canvas of 24 hour rows of
    /// RowHeight each. The canvas is 480 wide, with an 80-pixel label column. Load may run again on
    /// the same instance, in which case the layout is kept and only the items are rebuilt.
    /// </summary>
    class Plane : ContentControl, IVirtualItem<Plane>
    {
        private const double RowHeight = 70;
        private const double HeaderWidth = 80;
        private const int HoursInPlane = 24;
        private const double WidthPerPlane = 480;

        private PhoneTextControl m_header;
        private Canvas m_plane;
        private Canvas m_dayGrid;

        /// <summary>
        /// The plane's index counted from Minimum, from which Load derives the plane's first day.
        /// </summary>
        public int VirtualIndex { get; set; }
        public Plane Next { get; set; }

        #region Constructor
        public Plane()
        {
            // Registering with handledEventsToo set to true means taps still arrive when a child
            // item control has already handled the manipulation.
            AddHandler(ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(PlaneManipulationCompleted), true);
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
        }
        #endregion

        private WeekCalendar Calendar { get; set; }
        private DateTime Date { get; set; }

        /// <summary>
        /// Draws the vertical separators between day columns, DaysPerPlane - 1 lines in all. In
        /// week mode each column is 400 / 7 ≈ 57.1 wide. The canvas is built once and cached.
        /// </summary>
        private FrameworkElement GetDayGrid()
        {
            if (m_dayGrid == null)
            {
                Brush brush = Calendar.BorderBrush;
                Canvas grid = new Canvas();
                int colCount = Calendar.DaysPerPlane;
                double width = (WidthPerPlane - HeaderWidth) / colCount;
                for (int col = 1; col < colCount; col++)
                {
                    Line line = new Line { StrokeThickness = 1, Stroke = brush, Y1 = 0, Y2 = HoursInPlane * RowHeight, X1 = col * width, X2 = col * width, Opacity = 0.1 };
                    grid.Children.Add(line);
                }
                // Placed in grid column 1 so that its x positions start after the label column.
                Grid.SetRowSpan(grid, HoursInPlane);
                Grid.SetColumn(grid, 1);
                m_dayGrid = grid;
            }
            return m_dayGrid;
        }

        #region Canvas creation
        private object InitializeGrid()
        {
            m_plane = new Canvas();
            // 24 rows of 70 give a canvas height of 1680.
            m_plane.Height = RowHeight * HoursInPlane;
            m_plane.Width = WidthPerPlane;
            m_plane.Background = new SolidColorBrush(Colors.Transparent);

            Grid grid = new Grid();
            // The grid must stay child 0 of m_plane, because Load removes every later child when
            // it reloads.
            m_plane.Children.Add(grid);
            grid.Width = WidthPerPlane;
            IList<string> labels = GetHourLabels();

            Brush brush = Calendar.BorderBrush;
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(HeaderWidth, GridUnitType.Pixel)});
            grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            Thickness thickness = new Thickness(5, 1, 0, 0);
            for (int i = 0; i < HoursInPlane; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(RowHeight, GridUnitType.Pixel) });
                // Each row gets a line across both columns at its top edge, marking the start of
                // that hour.
                Line line = new Line { X1 = 0, X2 = WidthPerPlane, Height = 1, StrokeThickness = 1, Stroke = brush, VerticalAlignment = VerticalAlignment.Top };
                Grid.SetColumn(line, 0);
                Grid.SetColumnSpan(line, 2);
                Grid.SetRow(line, i);
                grid.Children.Add(line);
                TextBlock textblock = new TextBlock { Foreground = brush, FontSize = 20, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, Padding = thickness, Text = labels[i] };
                Grid.SetRow(textblock, i);
                grid.Children.Add(textblock);
            }
            // No column is set, so this line sits at the right edge of column 0, between the
            // labels and the day area.
            Line dayLine = new Line { Y1 = 0, Y2 = RowHeight * HoursInPlane, StrokeThickness = 1, Stroke = brush, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetRowSpan(dayLine, HoursInPlane);
            grid.Children.Add(dayLine);

            if (!Calendar.IsDayCalendar)
                grid.Children.Add(GetDayGrid());

            StackPanel stack = new StackPanel { Orientation = Orientation.Vertical };
            // The header is one row tall, and its placeholder text is replaced in Load.
            m_header = new PhoneTextControl { Text = "TODAY", Foreground = Calendar.Foreground, BorderBrush = brush, BorderThickness = new Thickness(0, 1, 0, 0), HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(25, 20, 0, 0), Height = RowHeight };
            stack.Children.Add(m_header);
            stack.Children.Add(m_plane);
            return stack;
        }
        #endregion

        #region Internal and utility methods

        private IList<string> GetHourLabels()
        {
            // A capital H in the short time pattern is taken to mean 24-hour time.
            bool h24 = (DateTimeFormatInfo.CurrentInfo.ShortTimePattern.IndexOf('H') >= 0);
            if (h24)
            {
                // Range(11, 12) with i % 12 + 1 yields 12, 1, …, 11. The AM set followed by the PM
                // set makes each label's index equal its hour.
                return Enumerable.Range(0, 24).Select(i => i.ToString() + ":00").ToArray();
            }
            else
                return Enumerable.Range(11, 12).Select(i => (i % 12 + 1).ToString() + " " + DateTimeFormatInfo.CurrentInfo.AMDesignator).Concat(Enumerable.Range(11, 12).Select(i => (i % 12 + 1).ToString() + " " + DateTimeFormatInfo.CurrentInfo.PMDesignator)).ToArray();
        }

        /// <summary>
        /// The first call binds the plane to its calendar and builds the layout. Every call
        /// recomputes the date and header and replaces the items.
        /// </summary>
        public void Load(WeekCalendar calendar)
        {
            if (Calendar == null)
            {
                Calendar = calendar;
                Content = InitializeGrid();
                Width = m_plane.ActualWidth;
                // The extra RowHeight makes room for the header row above the canvas.
                Height = m_plane.ActualHeight + RowHeight;
            }
            calendar = Calendar; //. In case removed from the visual tree.
            // Example: index 2 in week mode starts at Minimum plus 14 days.
            Date = calendar.Minimum.AddDays(VirtualIndex * calendar.DaysPerPlane);
            m_header.Text = calendar.GetPlaneLabel(Date).ToUpper();

            // Removes the previous items and any work-hour rectangle, keeping the grid at index 0.
            for (int i = m_plane.Children.Count - 1; i >= 1; i--)
                m_plane.Children.RemoveAt(i);
            List<WeekCalendarItem> items = calendar.GetPlaneItems(Date);
            // Arrange must run first, because AddItems reads the Row, Column and ColumnSpan that
            // it sets.
            Arrange(items);
            AddItems(items);
        }

        /// <summary>
        /// After sorting by Start, items are fed greedily into RowDef groups. A new group begins
        /// when the current one rejects an item, which happens when every column of the group is
        /// already free at that item's start.
        /// </summary>
        private void Arrange(List<WeekCalendarItem> items)
        {
            items.Sort(WeekCalendarItem.Compare);
            RowDef row = new RowDef();
            for (int i = 0; i < items.Count; i++)
            {
                WeekCalendarItem item = items[i];
                if (!row.AddItem(item))
                {
                    row = new RowDef();
                    row.AddItem(item);
                }
            }
        }

        /// <summary>
        /// With no ItemTemplate, a PhoneTextControl in the accent colour with a thick left border
        /// shows the DisplayMemberPath value, and an empty path binds to the data object itself.
        /// DataContext is set in both branches because a tap recovers the data from it.
        /// </summary>
        private Control CreateItem(object content)
        {
            if (Calendar.ItemTemplate == null)
            {
                PhoneTextControl item = new PhoneTextControl();
                item.DataContext = content;
                item.FontSize = 20;
                item.TextWrapping = TextWrapping.Wrap;
                item.SetBinding(PhoneTextControl.TextProperty, new Binding(Calendar.DisplayMemberPath ?? string.Empty));
                item.BorderBrush = (Brush)Resources["PhoneAccentBrush"];
                item.Foreground = item.BorderBrush;
                item.HorizontalContentAlignment = HorizontalAlignment.Left;
                item.VerticalContentAlignment = VerticalAlignment.Top;
                item.BorderThickness = new Thickness(10, 0, 0, 0);
                item.Padding = new Thickness(2, 0, 0, 0);
                return item;
            }
            return new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, ContentTemplate = Calendar.ItemTemplate, Content = content, DataContext = content };
        }

        private void AddItems(List<WeekCalendarItem> items)
        {
            double height = m_plane.ActualHeight;
            // Nothing is drawn while the canvas has no height.
            if (height == 0)
                return;
            double rowHeight = height / HoursInPlane;
            double colWidth = (WidthPerPlane - HeaderWidth) / Calendar.DaysPerPlane; // 1 day unit
            foreach(WeekCalendarItem item in items)
            {
                Control control = CreateItem(item.Data);
                // Items share their day column equally among the group's column count, which is
                // read at drawing time.
                double width = colWidth / item.Row.Columns.Count;
                // Example in week mode: Start 50 gives day column 50 / 24 = 2 and a start of 2:00.
                // With rows of 70, the top is 141, and the left is 80 + 2 × 57.1 plus the item's
                // column offset.
                int col = (int)item.Start / 24;
                double start = item.Start % 24;
                Canvas.SetZIndex(control, 1000);
                Canvas.SetLeft(control, HeaderWidth + col * colWidth + item.Column * width);
                Canvas.SetTop(control, start * rowHeight + 1);
                control.Width = item.ColumnSpan * width;
                // The one pixel added to the top and taken from the height keeps the hour line
                // visible.
                control.Height = item.Length * rowHeight - 1;
                control.Margin = new Thickness(0);
                m_plane.Children.Add(control);
            }
            if (Calendar.WorkHoursShow)
            {
                // In week mode every plane gets the band, while in day mode weekends are skipped.
                if (!Calendar.IsDayCalendar || (Date.DayOfWeek != DayOfWeek.Saturday && Date.DayOfWeek != DayOfWeek.Sunday))
                {
                    // Times become fractions of a day. 8:00 → 0.333 and 16:30 → 0.6875, so on a
                    // canvas of 1680 the band has top 560 and height 595. It is drawn only when
                    // the end falls after the start.
                    double start = Calendar.WorkHoursStart.TotalSeconds / 86400;
                    double finish = Calendar.WorkHoursEnd.TotalSeconds / 86400;
                    if (finish > start)
                    {
                        Rectangle rect = new Rectangle();
                        rect.Width = HeaderWidth - 2;
                        rect.Height = (finish - start) * height;
                        rect.Fill = Calendar.WorkHoursBrush;
                        Canvas.SetZIndex(rect, -1);
                        Canvas.SetLeft(rect, 1);
                        Canvas.SetTop(rect, start * height);
                        m_plane.Children.Add(rect);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from the touched element to the ancestor that is a direct child of m_plane.
        /// Only item controls count as Controls there; the grid and the rectangle do not, so taps
        /// on them give null.
        /// </summary>
        private Control GetItem(DependencyObject source)
        {
            for (; source != null; source = VisualTreeHelper.GetParent(source))
            {
                DependencyObject parent = VisualTreeHelper.GetParent(source);
                if (parent == m_plane)
                    return source as Control;
            }
            return null;
        }
        #endregion
        #region Event handlers
        private void PlaneManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Only a non-inertial manipulation with zero translation is treated as a tap.
            if (!e.IsInertial && e.TotalManipulation.Translation.X == 0 && e.TotalManipulation.Translation.Y == 0)
            {
                Control item = GetItem(e.OriginalSource as DependencyObject);
                if (item != null)
                    Calendar.SelectItem(item.DataContext);
                e.Handled = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// A group of time-overlapping items laid side by side. Columns holds, for each column, the End
    /// of the last item placed there, which is the hour from which that column is free.
    /// </summary>
    class RowDef
    {
        public RowDef()
        {
            Columns = new List<double>();
        }

        /// <summary>
        /// Appending a column widens the whole group, narrowing every item already in it, because
        /// AddItems divides by the column count.
        /// </summary>
        private void AddItemInNewColumn(WeekCalendarItem element)
        {
            element.Column = Columns.Count;
            element.ColumnSpan = 1;
            Columns.Add(element.End);
        }

        // add item, return false if no space left
        public bool AddItem(WeekCalendarItem element)
        {
            // Example: A 9–11 makes columns [11]. B 10–12 finds no free column and gives [11, 12],
            // and C 10.5–11.5 gives [11, 12, 11.5]. D 11–13 fits column 0 alone, leaving [13, 12,
            // 11.5]. E 14–15 finds all three columns free and is rejected, so it starts a new
            // group.
            if (Columns.Count == 0) // first
                AddItemInNewColumn(element);
            else
            {
                // find the column both matching the conditions:
                // 1. the least number of free-space columns in a row
                // 2. the minimum free-space columns that the row may not be extended by
                double pos = element.Start;
                int indexOptimal = -1; // case 2.
                int sizeOptimal = 0; // case 1.
                // Finds runs of adjacent columns that are free at the item's start and keeps the
                // widest. On a tie, the first run wins, because the comparison is strict.
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (pos >= Columns[i])
                    {
                        // get the size (column count) of free space
                        int j;
                        for (j = i + 1; j < Columns.Count && (pos >= Columns[j]); j++) { }
                        int size = j - i;

                        if (sizeOptimal < size)
                        {
                            sizeOptimal = size; // case 1. found column is the best so far
                            indexOptimal = i;
                        }
                        
                        // Continues after the run, so each run is measured only once.
                        i = j - 1;
                    }
                }
                
                // The widest run starting at column 0 and covering every column means nothing in
                // this group overlaps the item, so the caller starts a new group.
                if (indexOptimal == 0 && sizeOptimal >= Columns.Count) // case 2. - can't extend item size by this row (remains free anyway)
                    return false;
                else if (indexOptimal < 0)
                    AddItemInNewColumn(element);
                else
                {
                    // The item spans the whole free run and marks those columns busy until its
                    // End.
                    element.Column = indexOptimal;
                    element.ColumnSpan = sizeOptimal;
                    for (int i = 0; i < sizeOptimal; i++)
                        Columns[i + indexOptimal] = element.End;
                }
            }
            element.Row = this;
            return true;
        }
        public List<double> Columns { get; private set; }
    }

    /// <summary>
    /// Start and End are hours from the plane's first midnight, so 26 means 2:00 on the second day.
    /// Compare orders by Start only, and because List.Sort is unstable, items with equal starts
    /// have no fixed order.
    /// </summary>
    class WeekCalendarItem
    {
        public static int Compare(WeekCalendarItem a, WeekCalendarItem b)
        {
            if (a.Start < b.Start) 
                return -1;
            else if (a.Start > b.Start)
                return 1;
            else 
                return 0;
        }

        public object Data { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        /// <summary>
        /// Multiplied by the row height to give the control's height.
        /// </summary>
        public double Length { get { return End - Start; } }
        public int Column { get; set; }
        public int ColumnSpan { get; set; }
        internal RowDef Row { get; set; }
    }
}
