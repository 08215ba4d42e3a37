using System;

namespace Renvaren.Net
{
    /// <summary>
    /// The result of an asynchronous folder enumeration.
    /// </summary>
    public abstract class NetEnumResult
    {
        protected NetEnumResult(Exception exception, object state)
        {
            Exception = exception;
            State = state;
        }

        /// <summary>
        /// Gets the exception that ended the enumeration, or null when it succeeded.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Gets the state object given to the request.
        /// </summary>
        public object State { get; private set; }

        /// <summary>
        /// Returns the next file or directory of the enumerated folder, or null when there is none left.
        /// </summary>
        public abstract NetFile GetNextFile();
    }
}
