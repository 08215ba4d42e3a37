using System;

namespace CylaLia.Scales.Events
{
    /// <summary>
    /// A reading from the scale: the parsed weight, the reading as the scale sent it, or both.
    /// </summary>
    public class ScaleReadingEventArgs : EventArgs
    {
        public double ScaleReading { get; set; }

        public string ScaleReadingAsString { get; set; }
    }
}
