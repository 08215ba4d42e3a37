/*
 * Supplies the appointments that fall in a date range, plus each appointment's start, end, title
 * and drawing attributes.
 */
using System;
using System.Collections;
namespace Renvaren.Controls.Calendar
{
	public interface IAppointmentDataSource
	{
		IEnumerable GetAppointments(DateTime start, DateTime end);
		void GetAppointmentDuration(Object appointment, out DateTime start, out DateTime end);
		AppointmentDrawingAttributes GetAppointmentDrawingAttributes(Object appointment, out string title);
	}
}
