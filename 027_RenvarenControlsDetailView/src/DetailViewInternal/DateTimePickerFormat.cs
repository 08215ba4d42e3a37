namespace Renvaren.Controls.DetailView.DetailViewInternal
{
    /// <summary>
    /// Specifies the date and time display format of the DVDateTimePicker control.
    /// </summary>
    public enum DateTimePickerFormat
    {
        /// <summary>
        /// The date appears in long format, for example, Wednesday, April 08, 2009.
        /// </summary>
        Long = 1,
        /// <summary>
        /// The date appears in short format, for example, 08.04.2009.
        /// </summary>
        Short = 2,
        /// <summary>
        /// The time appears in the DVDateTimePicker control, for example, 17:06. 
        /// </summary>
        Time = 4,
        /// <summary>
        /// The date or time is displayed in a custom format specified by a custom string. 
        /// </summary>
        Custom = 8,
        /// <summary>
        /// The time is displayed in a 12-hour format, for example, 04:40 PM. 
        /// </summary>
        CustomTime = 16
    }
}
