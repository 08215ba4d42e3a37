using System;
using System.Collections.Generic;

namespace CylaLia.Scales.Events
{
    /// <summary>
    /// The reply lines received from the scale in one read, without their line ends.
    /// </summary>
    public class ScaleMessageEventArgs : EventArgs
    {
        public ScaleMessageEventArgs(List<string> messages)
        {
            Messages = messages;
        }

        public List<string> Messages { get; private set; }
    }
}
