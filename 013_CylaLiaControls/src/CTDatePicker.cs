using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Renvaren.Controls.CommonControls;

using CylaLia.Controls.Tools;
using CylaLia.WebAPI.Model;

namespace CylaLia.Controls
{
    /// <summary>
    /// Date box made of a text box and a calendar button. The date is shown and typed in the
    /// application's date format with its separator (e.g. "2024-05-31"); the button drops a
    /// calendar below the box, and picking a day writes it into the box. An empty box means no
    /// date.
    /// </summary>
    public class CTDatePicker : UserControl
    {
        private IContainer components = null;

        private readonly string _dateFormat;
        private readonly string _dateSeparator;
        private readonly int _twoDigitYearMax;

        protected TouchTextBox textBox;
        protected Renvaren.Controls.OutlookControls.ImageButton imageButton;
        protected MonthCalendar calendar;

        public CTDatePicker(string dateFormat, string dateSeparator, int twoDigitYearMax)
        {
            _dateFormat = dateFormat;
            _dateSeparator = dateSeparator;
            _twoDigitYearMax = twoDigitYearMax;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// The date in the box; text that is no date in the format reads as the OLE zero date
        /// (30 Dec 1899), as DateTimeParser.CTParse gives.
        /// </summary>
        public DateTime Value
        {
            get { return DateTimeParser.CTParse(textBox.Text, _dateFormat, _dateSeparator, DateTools.GetCultureInfo(_twoDigitYearMax)); }
            set { textBox.Text = value.CTToShortDateString(_dateFormat, _dateSeparator); }
        }

        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>
        /// Empties the box, so the picker holds no date.
        /// </summary>
        public void ClearValue()
        {
            textBox.Text = "";
        }

        /// <summary>
        /// Closes the calendar if it is open.
        /// </summary>
        public void HideCalendar()
        {
            if (calendar.Parent != null)
                calendar.Parent.Controls.Remove(calendar);
            calendar.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HideCalendar();
                calendar.Dispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "CTDatePicker";
            this.ResumeLayout(false);
        }

        private void Init()
        {
            this.BorderStyle = BorderStyle.FixedSingle;

            textBox = new TouchTextBox();
            textBox.Location = new Point(0, 0);
            textBox.Text = "";
            textBox.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.None;

            imageButton = new Renvaren.Controls.OutlookControls.ImageButton();
            imageButton.ButtonStyle = Renvaren.Controls.OutlookControls.ImageButton.ButtonType.Standard;
            imageButton.AutoTransparent = false;
            imageButton.ImageDefault = CylaLia.Controls.Properties.Resources.calendar_icon;
            imageButton.ImagePressed = CylaLia.Controls.Properties.Resources.calendar_icon_down;
            imageButton.ImageAlignment = Renvaren.Controls.OutlookControls.Alignment.MiddleCenter;
            imageButton.Click += new EventHandler(_imageButton_Click);

            calendar = new MonthCalendar();
            // Mono makes a day's cell Font.Height high and draws no day whose line is higher: at
            // the default 8.25 pt the line is 14 pixels and the cell 13. At 12 pt both are 19.
            calendar.Font = new Font(calendar.Font.FontFamily, 12F);
            calendar.MaxSelectionCount = 1;
            calendar.Visible = false;
            calendar.DateSelected += new DateRangeEventHandler(_calendar_DateSelected);

            this.Controls.Add(textBox);
            this.Controls.Add(imageButton);
        }

        /// <summary>
        /// Opens the calendar on the date in the box (today when empty), or closes it when open.
        /// It is placed on the parent below the box, or above it when there is no room below.
        /// </summary>
        private void _imageButton_Click(object sender, EventArgs e)
        {
            if (calendar.Visible || Parent == null)
            {
                HideCalendar();
                return;
            }
            DateTime date = string.IsNullOrEmpty(textBox.Text) ? DateTime.Today : Value;
            if (date >= calendar.MinDate && date <= calendar.MaxDate)
                calendar.SetDate(date);
            Parent.Controls.Add(calendar);
            int top = Bottom;
            if (top + calendar.Height > Parent.ClientSize.Height)
                top = Math.Max(0, Top - calendar.Height);
            calendar.Location = new Point(Math.Max(0, Math.Min(Left, Parent.ClientSize.Width - calendar.Width)), top);
            calendar.Visible = true;
            calendar.BringToFront();
        }

        private void _calendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            Value = e.Start;
            HideCalendar();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (textBox != null)
            {
                // Leaves 25 pixels on the right for the 20-pixel button, as CTComboPicker does.
                textBox.Size = new Size(this.Width - 25, this.Height);
            }
            if (imageButton != null)
            {
                imageButton.Location = new Point(this.Width - 22, 2);
                imageButton.Size = new System.Drawing.Size(20, this.Height - 4);
            }
        }
    }
}
