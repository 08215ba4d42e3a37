/*
 * Shows a date/time value in a detail-view row and edits it through a DateTimePicker dialog. A
 * click on the active area runs StartEdit, which builds the picker from IsNullable, Parts and the
 * display format, seeds it with the current value, and shows it. Done asks the parent list to
 * finish editing, and FinishEdit dismisses the picker and copies its Date into EditValue. A
 * dismiss without Done discards the picker first, so nothing is saved. NoneDateTime marks "no
 * date" in DateTime and Text, and the Value and IsNullable setters turn null into it unless nulls
 * are allowed.
 */
using System;
using System.Drawing;
using System.Globalization;
using Android.Content.Res;
using Android.Graphics;
using Renvaren.Controls.Tools;

namespace Renvaren.Controls.DetailView
{
	public class DetailItemDateTime : DetailItemDropDown
	{
        /// <summary>
        /// Static and writable, so changing it changes the "no date" marker for every instance.
        /// </summary>
        public static DateTime NoneDateTime = DateTime.MinValue;
        /// <summary>
        /// The Value setter stores null only when this and IsNullable are both true; otherwise null
        /// becomes NoneDateTime.
        /// </summary>
        public static bool AllowNullAsDate = true;

        /// <summary>
        /// Non-null only while a picker is open, which also keeps StartEdit from opening a second
        /// one.
        /// </summary>
        private DateTimePicker EditControl;

		private DateTimePicker.Parts _dateTimePickerStyle;

        private string _noneText;
        private string _todayText;
        private string _doneText;
	    private int _minuteInterval;
        protected string _format = string.Empty;
        
        public DetailItemDateTime()
            : base()
		{
            Initialize();
		}
        
		public DetailItemDateTime(string label)
			: base()
		{
			Label = label;
            Initialize();
		}
        
        public DetailItemDateTime(string label, DetailViewItemStyle style)
            : base(style)
        {
            Label = label;
            Initialize();
        }

        public DetailItemDateTime(string label, DetailViewItemStyle style, DateTimePicker.Parts dtPickerStyle)
            : base(style)
        {
            Label = label;
            Parts = dtPickerStyle;
            Initialize();
        }
        
        /// <summary>
        /// IsNullable is set through base so the override, which would rewrite EditValue, is
        /// skipped; the 30-minute step reaches the picker as TimeIncrement.
        /// </summary>
        private void Initialize()
        {
            EditValue = NoneDateTime;
            base.IsNullable = false;
            _noneText = "None";
            _todayText = "Today";
            _doneText = "Done";
            _minuteInterval = 30;
        }

        protected override void OnActiveAreaClicked(int x, int y)
        {
            StartEdit();
            base.OnActiveAreaClicked(x, y);
		}
        
		public override void StartEdit()
		{
			if (EditControl != null)
				return;

			var list = Parent;
			if (list == null)
				return;

            // Events stay suppressed while the picker is built and are switched back on at both
            // exits.
            DisabledEvents = true;

            var editControl = new DateTimePicker(list.Context, IsNullable, Parts, GetDateTimeFormat());
			if (editControl == null)
			{
				DisabledEvents = false;
				return;
			}
            editControl.SetCanceledOnTouchOutside(true);
			
            editControl.NoneText = NoneText;
			editControl.TodayText = TodayText;
			editControl.DoneText = DoneText;
            editControl.TimeIncrement = _minuteInterval;

		    if (DoneButtonImage != null)
		        editControl.SetDoneButtonImage(DoneButtonImage);
		    if (NoneButtonImage != null)
		        editControl.SetNoneButtonImage(NoneButtonImage);
		    if (TodayButtonImage != null)
		        editControl.SetTodayButtonImage(TodayButtonImage);
            
			// An empty row opens the picker on the current day instead of DateTime.MinValue.
			if (DateTime == NoneDateTime)
				editControl.Date = DateTimePicker.GetStrippedNow(false);
			else
				editControl.Date = DateTime;
            
			// Set by Done so that the dismiss handler skips its discard path when the picker
			// closes after Done.
			var ignoreClean = false;
			
            editControl.Done += (s, e)
                =>
                    {
                        ignoreClean = true;
                        if (list != null)
                            list._FinishEditing(false);
                    };

            // A dismiss without Done (for example a touch outside) clears EditControl first, so a
            // later FinishEdit has no picker to read and nothing is saved.
            editControl.DismissEvent += (s, e) =>
                {
                    if (!ignoreClean)
                    {
                        CleanUpEditControl(false);
                        if (list != null)
                            list._FinishEditing(false);
                    }
                };

            EditControl = editControl;
            editControl.Show();
			DisabledEvents = false;
		}

		/// <summary>
		/// Idempotent: after the first call EditControl is null, so further calls do nothing.
		/// </summary>
		private void CleanUpEditControl(bool saveChanges)
		{
			var editControl = EditControl;
			if (editControl != null)
			{
                editControl.Dismiss();
				if (saveChanges)
					OnControlChanged();
				EditControl = null;
			}
		}
        
		protected override void FinishEdit(bool keepKeyboard)
		{
			CleanUpEditControl(saveChanges: true);
			base.FinishEdit(keepKeyboard);
		}
        
		/// <summary>
		/// Only affects an open picker. A null value becomes null or the stripped current time
		/// depending on IsNullable, an unparsable string becomes the current time, and any other
		/// type is ignored.
		/// </summary>
		protected override void UpdateControl(object value)
		{
			if (EditControl == null)
				return;
            if (value == null)
            {
                if (IsNullable) EditControl.Date = null;
                else EditControl.Date = DateTimePicker.GetStrippedNow(false);
            }
			else if (value is DateTime)
				EditControl.Date = (DateTime)value;
			else if (value is string)
			{
				try
				{
				    EditControl.Date = Convert.ToDateTime(value);
				}
				catch
				{
				    EditControl.Date = DateTimePicker.GetStrippedNow(false);
				}
			}
		}
        
		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? "DetailItemDateTime" : Name;
		}
        
		/// <summary>
		/// The getter assumes EditValue holds a DateTime; null reads as NoneDateTime.
		/// </summary>
		public DateTime DateTime
		{
		    get
		    {
                var evalue = EditValue;
                if (evalue == null)
                    return NoneDateTime;
		        return (DateTime) evalue;
		    }
			set { EditValue = value; }
        }

        /// <summary>
        /// An explicit Format wins; otherwise the current culture's patterns apply, e.g. for en-US
        /// Parts.Date gives "M/d/yyyy" and the default case "M/d/yyyy h:mm tt".
        /// </summary>
        private string GetDateTimeFormat()
        {
            if (String.IsNullOrEmpty(_format))
            {
                switch (Parts)
                {
                    case DateTimePicker.Parts.Date:
                        return DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                    case DateTimePicker.Parts.Time:
                        return DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
                    default:
                        return DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " " + DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
                }
            }
            else
            {
                return _format;
            }
        }
			
		/// <summary>
		/// Copies the picker's Date into EditValue only while a picker is still attached.
		/// </summary>
		private void OnControlChanged()
		{
			if (EditControl != null)
                EditValue = EditControl.Date;
		}

        public virtual string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                OnPropertyChanged();
            }
        }

		public DateTimePicker.Parts Parts
		{
			get { return _dateTimePickerStyle; }
			set
			{
			    if (value == _dateTimePickerStyle) return;

			    _dateTimePickerStyle = value;
			    OnPropertyChanged();
			}
		}
        
        /// <summary>
        /// NoneDateTime displays as NoneText; a custom Format that throws falls back to the default
        /// ToString output.
        /// </summary>
        public override string Text
        {
            get
            {
                var dt = DateTime;
                if (dt == NoneDateTime)
                    return NoneText;
                try
                {
                    return DateTime.ToString(GetDateTimeFormat(), DateTimeFormatInfo.CurrentInfo);
                }
                catch
                {
                    return DateTime.ToString();
                }
            }
            // Empty text or NoneText clears the value. Parsing tries the current culture and then
            // the invariant one, and if both fail the exception propagates.
            set
            {
                if (String.IsNullOrEmpty(value) || value == NoneText)
                {
                    EditValue = null;
                }
                else
                {
                    try
                    {
                        EditValue = Convert.ToDateTime(value, DateTimeFormatInfo.CurrentInfo);
                    }
                    catch
                    {
                        EditValue = Convert.ToDateTime(value, DateTimeFormatInfo.InvariantInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Non-DateTime values are converted with the current culture; null is stored only if nulls
        /// are allowed, else NoneDateTime.
        /// </summary>
        public override object Value
        {
            get { return base.Value; }
            set
            {
                if(value != null)
                {
                    if (value is DateTime)
                    {
                        base.Value = value;
                    }
                    else
                    {
                        base.Value = Convert.ToDateTime(value, DateTimeFormatInfo.CurrentInfo);
                    }
                }
                else
                {
                    if(IsNullable && AllowNullAsDate)
                        base.Value = value;
                    else
                    {
                        base.Value = NoneDateTime;
                    }
                }
            }
        }

        /// <summary>
        /// Turning nullability off replaces a stored null with NoneDateTime.
        /// </summary>
        public override bool IsNullable
        {
            get { return base.IsNullable; }
            set
            {
                base.IsNullable = value;
                if (!value && Value == null)
                    EditValue = NoneDateTime;
            }
        }

		/// <summary>
		/// These text setters also update an open picker, so the new caption shows at once.
		/// </summary>
		public string NoneText
		{
			get { return _noneText; }
			set
			{
                _noneText = value;
				if (EditControl != null)
					EditControl.NoneText = value;
			}
		}

		public string TodayText
		{
			get { return _todayText; }
			set
			{
                _todayText = value;
				if (EditControl != null)
					EditControl.TodayText = value;
			}
		}

		public string DoneText
		{
			get { return _doneText; }
			set
			{
                _doneText = value;
				if (EditControl != null)
					EditControl.DoneText = value;
			}
        }

        /// <summary>
        /// The button images are applied only when StartEdit opens a picker; changing them later
        /// does not affect an open one.
        /// </summary>
        public Bitmap TodayButtonImage { get; set; }

        public Bitmap NoneButtonImage { get; set; }

        public Bitmap DoneButtonImage { get; set; }

        /// <summary>
        /// Read only when a picker is opened, so an open picker keeps its previous increment.
        /// </summary>
        public int TimeIncrement
        {
            get { return _minuteInterval; }
            set 
            { 
                if(_minuteInterval != value)
                {
                    _minuteInterval = value;
                }
            }
        }

        [Obsolete("Use TimeIncrement property")]
        public int DateTimePickerMinuteInterval
        {
            get { return TimeIncrement; }
            set { TimeIncrement = value; }
        }
	}
}
