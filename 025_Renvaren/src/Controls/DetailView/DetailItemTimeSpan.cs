using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Text;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Database;

using Renvaren.Controls.Tools;
using Renvaren.Controls.CommonInterfaces;


namespace Renvaren.Controls.DetailView
{
	/// <summary>
	/// Represents a TimeSpan object editor control
	/// </summary>
	public class DetailItemTimeSpan : DetailItemDropDown
	{
		/// <summary>
		/// Only one picker exists at a time; StartEdit returns early while this is set, and
		/// CleanUpEditControl clears it.
		/// </summary>
		DateTimePicker EditControl;
		private string _noneText = "None";		
		private string _doneText = "Done";
		static string _defaultTimeFormat = "HH:mm";
		private string _format = String.Empty;
		/// <summary>
		/// Minute step for the picker list; 30 gives a list of 00 and 30.
		/// </summary>
		private int _minuteInterval = 30;

        /// <summary>
        /// Creates a DetailItemTimeSpan instance
        /// </summary>
        public DetailItemTimeSpan()
		{
			Initialize();
		}

        /// <summary>
        /// Creates a DetailItemTimeSpan instance
        /// </summary>
		public DetailItemTimeSpan(string label)
		{
			Label = label;
			Initialize();
		}

        /// <summary>
        /// Creates a DetailItemTimeSpan instance
        /// </summary>
		public DetailItemTimeSpan(string label, DetailViewItemStyle style) : base(style)
		{
			Label = label;
			Initialize();
		}

		private void Initialize()
		{
			// Going through the property setter means a new item with no value gets the current
			// time of day as its edit value.
			IsNullable = false;
		}

		protected override void OnActiveAreaClicked(int x, int y)
		{
            StartEdit();
			base.OnActiveAreaClicked(x,y);
		}

        /// <summary>
		/// Starts the editing of the item
		/// </summary>
		public override void StartEdit()
		{
			if (EditControl != null)
				return;
			BaseListView lv = Parent;
			if (lv == null)
				return;
			// Events stay off while the picker is built and seeded, and are switched back on
			// before the method returns, even when no picker was created.
			DisabledEvents = true;
			DateTimePicker dtp = new DateTimePicker(lv.Context, IsNullable, DateTimePicker.Parts.Time, GetFormat());
			EditControl = dtp;
			if (EditControl != null)
			{
                DateTimePicker dtpEditControl = EditControl as DateTimePicker;
                dtpEditControl.SetCanceledOnTouchOutside(true);
				
				dtpEditControl.NoneText = NoneText;
				dtpEditControl.DoneText = DoneText;
                dtpEditControl.TimeIncrement = _minuteInterval;
                
                if(DoneButtonImage != null)
                    dtpEditControl.SetDoneButtonImage(DoneButtonImage);

                if (NoneButtonImage != null)
                    dtpEditControl.SetNoneButtonImage(NoneButtonImage);


				DateTime dt = DateTime.Now;
                try
                {

                    if (this.EditValue == null)
                    {
                        dtpEditControl.Date = dt;
                    }
                    else
                    {
                        // Only hours and minutes are carried into today's date, so seconds are
                        // dropped. For 14:45:20 the picker opens at 14:45:00.
                        dtpEditControl.Date = new DateTime(dt.Year, dt.Month, dt.Day, TimeSpan.Hours, TimeSpan.Minutes, 0);
                    }

                }
                catch
                {
                    // If reading the current value throws, the picker falls back to the current
                    // time instead of failing to open.
                    dtpEditControl.Date = dt;
                }


				// Done finishes editing through the list, which saves the value. The flag stops
				// the dismiss that follows from cleaning up a second time without saving.
				bool ignoreClean = false;
                dtpEditControl.Done += (s, e) =>
                                                    {
                                                        ignoreClean = true;
                                                        if (lv != null)
                                                            lv._FinishEditing(false);

                                                    };
                dtpEditControl.DismissEvent += (s, e) =>
                                                       {
                                                           if (!ignoreClean)
                                                           {
                                                               // Closing the picker any other way, such as touching
                                                               // outside it, discards the picked value.
                                                               CleanUpEditControl(false);
                                                               if (lv != null)
                                                                   lv._FinishEditing(false);
                                                           }
                                                       };
                dtpEditControl.Show();
			}
			
			DisabledEvents = false;
		}

		private void CleanUpEditControl(bool saveChanges)
		{
			var ec = EditControl;
			if (ec != null)
			{
                DateTimePicker dtpEditControl = ec as DateTimePicker;
                // Dismiss runs before the value is read. With saveChanges false, the picked value
                // is discarded.
                dtpEditControl.Dismiss();

                if (saveChanges)
                    OnControlChanged();

                // Clearing the field lets StartEdit open a new picker next time.
                EditControl = null;
			}
		}
		protected override void FinishEdit(bool keepKeyboard)
		{
			CleanUpEditControl(true);
			base.FinishEdit(keepKeyboard);
		}

		//copy the value to the control
		protected override void UpdateControl(object value)
		{
			if (EditControl != null)
			{
				if (value == null)
				{
					if (IsNullable)
					{
					}
				}
				else if (value is TimeSpan || value is string)
				{
					// Both types go through their string form, so a TimeSpan is written out and
					// parsed back. The ticks become a date on day one, so 09:30 gives a DateTime
					// with a time of day of 09:30.
					EditControl.Date = new DateTime(StringToTimeSpan(Convert.ToString(value)).Ticks);
				}
			}
		}

		public override string ToString()
		{
            if (string.IsNullOrEmpty(Name))
                return "DetailItemTimeSpan";
            else
                return Name;
		}

		private TimeSpan StringToTimeSpan(string value)
		{
            try
            {
                // The plain TimeSpan syntax is tried first, so a value like "1.02:00" still
                // parses. The display format is only used when this throws.
                return TimeSpan.Parse(value);
            }
            catch(Exception)
            {
                string timeFormat = GetFormat();
				try
				{
					// The current culture is tried before the invariant one. A failure in the
					// invariant parse is passed on to the caller.
					DateTime dt = DateTime.ParseExact(value, timeFormat, System.Globalization.DateTimeFormatInfo.CurrentInfo);
					return dt.TimeOfDay;
				}
				catch(Exception)
				{
					return DateTime.ParseExact(value, timeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo).TimeOfDay;
				}
            }
		}

		private string GetFormat()
		{
			// An empty or null Format falls back to "HH:mm".
			return string.IsNullOrEmpty(_format) ? _defaultTimeFormat : _format;
		}

		private void OnControlChanged()
		{
			if (EditControl != null)
			{
                DateTimePicker dtpEditControl = EditControl as DateTimePicker;

                var eDate = dtpEditControl.Date;
                // A cleared picker (no date) is stored as null, so "None" empties the item.
                EditValue = (!eDate.HasValue) ? null : (object)eDate.Value.TimeOfDay;
			}
		}

		#region Properties

		public override bool IsNullable
		{
			get
			{
				return base.IsNullable;
			}
			set
			{
				base.IsNullable = value;
				// Turning nullability off when there is no value fills in the current time, so a
				// non-nullable item always holds a value.
				if (!value && (this.Value == null))
				{
					this.EditValue = DateTime.Now.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Specifies the text displayed on the button that is displayed when the DateTimePicker is bound to a nullable DateTime.
		/// </summary>
		public string NoneText
		{
			get
			{
				return _noneText;
			}
			set
			{
				_noneText = value;
				if (EditControl != null)
				{
					EditControl.NoneText = value;
				}
			}
		}

		/// <summary>
		/// Specifies the text displayed on the "OK" button
		/// </summary>
		public string DoneText
		{
			get
			{
				return _doneText;
			}
			set
			{
				_doneText = value;
				if (EditControl != null)
				{
					EditControl.DoneText = value;
				}
			}
		}

		/// <summary>
		/// Specifies the image displayed on the button that clears the DateTimePicker (NoneText on CE)
		/// </summary>
		public Bitmap NoneButtonImage
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the image displayed on the button that confirms the activity (DoneText on CE)
		/// </summary>
		public Bitmap DoneButtonImage
		{
			get;
			set;
		}
		
		/// <summary>
		/// Specifies the interval in minutes between each minute number in the minute list.
		/// </summary>
		public int TimePickerMinuteInterval
		{
			get
			{
				return _minuteInterval;
			}

			set
			{
				if (_minuteInterval != value)
				{
					_minuteInterval = value;
					if (EditControl != null)
					{
						EditControl.TimeIncrement = _minuteInterval;
					}
				}
			}
		}

		/// <summary>
		/// Returns the TimeSpan value that was set to the DetailItem. If the value was not set, a zero TimeSpan is returned.
		/// </summary>
		public TimeSpan TimeSpan
		{
			get
			{
				object value = EditValue;
				if (value == null)
					return new TimeSpan(0, 0, 0);
				// A stored value must be a TimeSpan. The Value setter converts DateTime and
				// strings to one.
				return (TimeSpan)value;
			}
			set
			{
				EditValue = value;
			}
		}


		/// <summary>
		/// Sets/gets the text format string for editing, that is, for conversion of the Text and EditText properties
		/// </summary>
		public virtual string Format
		{
			get { return _format; }
			set
			{
				_format = value;
				OnPropertyChanged();
			}
		}
		#endregion
		#region Overrides

		#region Value

		/// <summary>
		/// Gets/sets the value of the detail item. The value is internally converted to the TimeSpan type.
		/// </summary>
		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				if (value != null)
				{
					if (value is TimeSpan)
						base.Value = value;
					else if (value is DateTime)
						base.Value = ((DateTime)(value)).TimeOfDay;
					else
						base.Value = StringToTimeSpan(Convert.ToString(value));
				}
				else
					base.Value = value;
			}
		}
		#endregion

		#region Text

		/// <summary>
		/// Returns the screen representation of the TimeSpan object, using the format assigned to the detail item. This property is used for presentation purposes only. 
		/// </summary>
		public override string Text
		{
			get
			{
				if (this.EditValue == null)
					return this.NoneText;
				else
				{
					TimeSpan timeSpan = this.TimeSpan;
					try
					{
						// A TimeSpan is turned into a DateTime so date format strings apply.
						// Negative spans throw and use the plain TimeSpan text instead.
						DateTime dt = new DateTime(timeSpan.Ticks);
						return dt.ToString(GetFormat(), System.Globalization.DateTimeFormatInfo.CurrentInfo);
					}
					catch
					{
						return timeSpan.ToString();
					}
				}
			}
			set
			{
				// An empty string, or text equal to NoneText, clears the value instead of being
				// parsed.
				if (String.IsNullOrEmpty(value) || value == NoneText)
				{
					EditValue = null;
					return;
				}
				EditValue = StringToTimeSpan(value);
			}
		}
		#endregion

		
		#endregion

    }
}
