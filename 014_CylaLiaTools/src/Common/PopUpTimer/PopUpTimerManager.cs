using System.Collections.Generic;

namespace CylaLia.Tools.Common.PopUpTimer
{
    /// <summary>
    /// The timer history: the transactions the message queue service has reported, oldest first.
    /// </summary>
    public class PopUpTimerManager
    {
        private static readonly PopUpTimerManager _manager = new PopUpTimerManager();

        private readonly List<PopUpTimerObject> _timerObjects = new List<PopUpTimerObject>();

        public static PopUpTimerManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// A copy of the history, safe to walk while messages come in.
        /// </summary>
        public List<PopUpTimerObject> ListTimerObject
        {
            get
            {
                lock (_timerObjects)
                    return new List<PopUpTimerObject>(_timerObjects);
            }
        }

        /// <summary>
        /// A start message adds a running transaction; a finish message finishes the last running one of
        /// that name (or adds it finished when its start was not seen).
        /// </summary>
        internal void Register(PopUpTimerObject message, System.DateTime received)
        {
            lock (_timerObjects)
            {
                if (!message.Status)
                {
                    message.StartDateTime = received;
                    _timerObjects.Add(message);
                    return;
                }
                PopUpTimerObject running = _timerObjects.FindLast(t => !t.Status && t.TransactionName == message.TransactionName);
                if (running == null)
                {
                    running = message;
                    running.StartDateTime = received;
                    _timerObjects.Add(running);
                }
                running.Status = true;
                running.StopDateTime = received;
                running.Message = message.Message;
            }
        }
    }
}
