/*
 * Supplies neighbouring date and time values to a looping selector, with one source per field.
 * GetNext and GetPrevious unwrap a DateTimeWrapper, ask the subclass for the value one step
 * forward or back, and wrap the result. A null result means there is no item in that direction.
 * Each subclass changes only its own field and keeps the others, clamping the day where needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Renvaren.Controls.Toolkit
{
	internal abstract class DataSource : ILoopingSelectorDataSource
	{
		#region ILoopingSelectorDataSource Members

		public object GetNext(object relativeTo)
		{

			// relativeTo must be a DateTimeWrapper; any other type fails the cast.
			DateTime? val = GetRelativeTo(((DateTimeWrapper)relativeTo).DateTime, 1);
			return val == null ? null : new DateTimeWrapper((DateTime)val);
		}

		public object GetPrevious(object relativeTo)
		{
			DateTime? val = GetRelativeTo(((DateTimeWrapper)relativeTo).DateTime, -1);
			return val == null ? null : new DateTimeWrapper((DateTime)val);
		}


		private DateTimeWrapper _selectedItem;
		public object SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				if (value != _selectedItem)
				{
					DateTimeWrapper newValue = (DateTimeWrapper)value;
					// A different wrapper that holds the same DateTime is not stored and raises no
					// event. SelectionChanged fires only when the value really changes or changes
					// to or from null.
					if (newValue == null || _selectedItem == null || newValue.DateTime != _selectedItem.DateTime)
					{
						object oldValue = _selectedItem;
						_selectedItem = newValue;
						var handler = SelectionChanged;
						if (handler != null)
							handler(this, new SelectionChangedEventArgs(new[] { oldValue }, new[] { _selectedItem }));
					}
				}
			} 
		}
		
			

		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		#endregion


		protected abstract DateTime? GetRelativeTo(DateTime relativeDate, int delta);
		
	}

	internal class YearDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			// clamp to date to an existing value for the year
			if (((relativeDate.Year + delta) > DateTime.MinValue.Year) && ((relativeDate.Year + delta) < DateTime.MaxValue.Year))
			{
				int year = relativeDate.Year + delta;
				// Feb 29 moved one year forward becomes Feb 28. Target years at the DateTime
				// bounds give null, which ends the list.
				int day = Math.Min(relativeDate.Day, DateTime.DaysInMonth(year, relativeDate.Month));
				return new DateTime(year, relativeDate.Month, day, relativeDate.Hour, relativeDate.Minute, relativeDate.Second);
			}
			return null;
		}
	}
	internal class MonthDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int monthsInYear = 12;
			// Wraps within the same year: December plus one gives January, and January 31 plus one
			// clamps to the last day of February.
			int month = ((monthsInYear + relativeDate.Month - 1 + delta) % monthsInYear) + 1;
			// clamp to date to an existing value for the month
			int day = Math.Min(relativeDate.Day, DateTime.DaysInMonth(relativeDate.Year, month));
			return new DateTime(relativeDate.Year, month, day, relativeDate.Hour, relativeDate.Minute, relativeDate.Second);
		}
	}
	internal class DayDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int daysInMonth = DateTime.DaysInMonth(relativeDate.Year, relativeDate.Month);
			// Wraps inside the current month, so day 31 plus one gives day 1 of the same month.
			int day = ((daysInMonth + relativeDate.Day - 1 + delta) % daysInMonth ) + 1;
			return new DateTime(relativeDate.Year, relativeDate.Month, day, relativeDate.Hour, relativeDate.Minute, relativeDate.Second);
		}
	}
	internal class TwelveHourDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int hoursInHalfDay = 12;
			// Stays in the same half of the day: hour 11 plus one gives 0, and hour 23 plus one
			// gives (12+23+1)%12 = 0, then +12 = 12. Seconds are reset to 0.
			int hour = (hoursInHalfDay + relativeDate.Hour + delta) % hoursInHalfDay;
			hour += hoursInHalfDay <= relativeDate.Hour ? hoursInHalfDay : 0;
			return new DateTime(relativeDate.Year, relativeDate.Month, relativeDate.Day, hour, relativeDate.Minute, 0);
		}
	}
	internal class MinuteDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int minutesInHour = 60;
			// Minute 59 plus one gives 0 without touching the hour; seconds are reset to 0.
			int minute = (minutesInHour + relativeDate.Minute + delta) % minutesInHour;
			return new DateTime(relativeDate.Year, relativeDate.Month, relativeDate.Day, relativeDate.Hour, minute, 0);
		}
	}
	internal class AmPmDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int hoursInDay = 24;
			// Shifts by 12 hours, and any result outside 0..23 returns null, so only the two
			// halves of the day can be reached.
			int hour = relativeDate.Hour + (delta * (hoursInDay / 2));
			if (hour < 0 || hoursInDay <= hour)
				return null;
			else
				return new DateTime(relativeDate.Year, relativeDate.Month, relativeDate.Day, hour, relativeDate.Minute, 0);
		}
	}
	internal class TwentyFourHourDataSource : DataSource
	{
		protected override DateTime? GetRelativeTo(DateTime relativeDate,int delta)
		{
			int hoursInDay = 24;
			// Hour 23 plus one wraps to 0 on the same date.
			int hour = (hoursInDay + relativeDate.Hour + delta) % hoursInDay;
			return new DateTime(relativeDate.Year, relativeDate.Month, relativeDate.Day, hour, relativeDate.Minute, 0);
		}
	}
	
}
