using System;

namespace CylaLia.Scales.Events
{
    /// <summary>
    /// An error reported by the scale, with its (translated) message.
    /// </summary>
    public class ScaleErrorEventArgs : EventArgs
    {
        public ScaleErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
