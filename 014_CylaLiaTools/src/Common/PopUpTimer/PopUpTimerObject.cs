using System;

namespace CylaLia.Tools.Common.PopUpTimer
{
    /// <summary>
    /// A transaction the server runs for the terminal: running until its finish message comes.
    /// </summary>
    public class PopUpTimerObject
    {
        public string TransactionName { get; set; }

        /// <summary>
        /// True when the transaction has finished.
        /// </summary>
        public bool Status { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime StopDateTime { get; set; }

        public string Message { get; set; }
    }
}
