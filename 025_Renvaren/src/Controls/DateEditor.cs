/*
 * DateEditor is a PhoneTextControl that holds a nullable date and opens a popup to pick one when
 * it is tapped. Value and the inherited Text are kept in step. Setting Value writes Text through
 * ValuePropertyChanged, and OnTextChanged writes Text back to Value, which becomes null unless
 * Text holds a DateTime. UseCalendar chooses which popup opens: the DatePickerPage popup commits
 * by writing Text, while the MonthCalendar popup, fed by CalendarDataSource, commits by writing
 * Value. In both popups only result 0, the first button "done", commits a change.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Renvaren.Controls
{
    public class DateEditor : PhoneTextControl
    {
        public static readonly DependencyProperty UseCalendarProperty = DependencyProperty.Register("UseCalendar",
            typeof(bool), typeof(DateEditor), new PropertyMetadata(false));
        /// <summary>
        /// The property is registered under the name CalendarDataSource, matching the CLR property
        /// rather than this field, so bindings and styles must use that name.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("CalendarDataSource", 
            typeof(ICalendarDataSource), typeof(DateEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(ValuePropertyChanged)));

        public DateEditor()
        {
            // Composite format with the short-date specifier, so the time part of the date is not
            // displayed.
            FormatString = "{0:d}";
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MouseLeftButtonDownHandler);
            NullText = "..............";
        }
        /// <summary>
        /// Determines whether datetimepicker or calendar popup is displayed.
        /// </summary>
        public bool UseCalendar
        {
            get { return (bool)GetValue(UseCalendarProperty); }
            set { SetValue(UseCalendarProperty, value); }
        }

        public ICalendarDataSource CalendarDataSource
        {
            get { return (ICalendarDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DateEditor editor = (DateEditor)sender;
            DateTime? dt = (DateTime?)args.NewValue;
            // If writing Text leads back to OnTextChanged, that assigns the same value again, and
            // a dependency property raises no callback for an unchanged value, so the round trip
            // stops there.
            editor.Text = dt;
        }

        protected override void OnTextChanged()
        {
            base.OnTextChanged();
            // Any Text that is not a DateTime, for example a string or null, clears Value to null.
            if (Text is DateTime)
            {
                Value = (DateTime)Text;
            }
            else
            {
                Value = null;
            }
        }

        void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it bubbling to parent elements, so only this control
            // reacts to the tap.
            e.Handled = true;
            if (UseCalendar)
            {
                ShowCalendar();
            }
            else
            {
                EditDate();
            }
        }

        void EditDate()
        {
            var buttons = new string[] { "done", "cancel" };
            var dateDlg = new PopupHost(new Renvaren.Controls.Toolkit.DatePickerPage(), "CHOOSE DATE", true, buttons);
            // Fallback when Text is null or cannot be converted: Convert.ToDateTime throws on an
            // unparseable string, and the empty catch keeps today's date.
            DateTime val = DateTime.Today;
            try
            {
                if (Text != null)
                {
                    val = Convert.ToDateTime(Text);
                }
            }
            catch (Exception)
            {
            }
            ((Renvaren.Controls.Toolkit.DatePickerPage)dateDlg.Content).Value = val;

            dateDlg.Open((p) =>
                {
                    if (p.Result == 0)
                    {
                        DateTime dt = ((Renvaren.Controls.Toolkit.DatePickerPage)p.Content).Value;
                        // This writes Text, not Value, and Value follows through OnTextChanged.
                        Text = dt;
                    }
                });
        }

        void ShowCalendar()
        {
            // The calendar opens on the current Value, or on today when Value is null.
            DateTime today = Value == null ? DateTime.Today : Value.Value;

            MonthCalendar calendar = new MonthCalendar
            {
                Date = today,
                SelectedDate = today,
                ShowSelected = true,
                DataSource = CalendarDataSource,
            };
            var buttons = new string[] { "done", "cancel" };
            PopupHost host = new PopupHost(calendar, "CHOOSE DATE", true, buttons);
            host.Open((p) =>
                {
                    if (p.Result == 0)
                    {
                        DateTime? d = calendar.SelectedDate;
                        // A "done" with no selected date leaves Value unchanged instead of
                        // clearing it; a non-null date also reaches Text through
                        // ValuePropertyChanged.
                        if (d != null)
                        {
                            Value = d;
                        }
                    }
                });
        }
    }
}
