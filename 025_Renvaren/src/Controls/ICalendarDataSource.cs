using System;
using System.Collections.Generic;
using System.Collections;


namespace Renvaren.Controls
{
	/// <summary>
	/// Interface for data source support of the calendar control.
	/// </summary>
	public interface ICalendarDataSource
	{
    
        /// <summary>
        /// This method is fired when the data source should provide the range of items to be shown in the calendar
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        IEnumerable GetRange(DateTime start, DateTime end);
        
        /// <summary>
        /// This method is fired when the data source should provide item's range
        /// </summary>
        /// <param name="element">The calendar element.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        void GetElementRange(object element, out DateTime start, out DateTime end);
    }
}
