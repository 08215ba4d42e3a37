/*
 * TimeEditor follows the same pattern as DateEditor, but it formats with the short-time specifier
 * and always edits through a TimePickerPage popup. Value and the inherited Text mirror each other:
 * setting Value writes Text, and OnTextChanged sets Value from Text, or clears it to null when
 * Text is not a DateTime. Only the popup's first button, "done", writes the chosen time back.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Renvaren.Controls
{
    public class TimeEditor : PhoneTextControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimeEditor),
            new PropertyMetadata(null, new PropertyChangedCallback(ValuePropertyChanged)));

        public TimeEditor()
        {
            // Short-time format, so only the time of day is shown even though Value is a full
            // DateTime.
            FormatString = "{0:t}";
            this.MouseLeftButtonDown += new MouseButtonEventHandler(MouseLeftButtonDownHandler);
            NullText = "..............";
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            TimeEditor editor = (TimeEditor)sender;
            DateTime? dt = (DateTime?)args.NewValue;
            // Pushes the new Value into Text; if OnTextChanged then runs, it reassigns the same
            // value, which raises no further callback.
            editor.Text = dt;
        }

        protected override void OnTextChanged()
        {
            base.OnTextChanged();
            // Text of any other type, or null, clears Value.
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
            e.Handled = true;
            EditTime();
        }

        void EditTime()
        {
            var buttons = new string[] { "done", "cancel" };
            var dateDlg = new PopupHost(new Renvaren.Controls.Toolkit.TimePickerPage(), "CHOOSE TIME", true, buttons);
            // DateTime.Today has a time of 00:00, so the picker opens at midnight when Text is
            // null or fails to convert.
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
            ((Renvaren.Controls.Toolkit.TimePickerPage)dateDlg.Content).Value = val;

            dateDlg.Open((p) =>
                {
                    if (p.Result == 0)
                    {
                        DateTime dt = ((Renvaren.Controls.Toolkit.TimePickerPage)p.Content).Value;
                        // Text receives the picker's whole DateTime, date part included, and Value
                        // follows through OnTextChanged.
                        Text = dt;
                    }
                });
        }
    }
}
