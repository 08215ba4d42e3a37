using System;

namespace NurApiDotNet
{
    /// <summary>
    /// NurApiException.
    /// </summary>
    public class NurApiException : ApplicationException
    {
        /// <summary>
        /// Error number.
        /// </summary>
        public int error;

        /// <summary>
        /// NurApi specific exception
        /// </summary>
        /// <param name="message">Exception message</param>
        public NurApiException(string message)
            : base(message)
        {
            // Plain-message errors carry no native code, so a fixed default of 16 is stored;
            // callers reading error cannot tell these apart from a native failure that returned
            // 16.
            error = 16;
        }

        /// <summary>
        /// NurApi specific exception
        /// </summary>
        /// <param name="function">function name caused this exception</param>
        /// <param name="error">error code</param>
        public NurApiException(string function, int error)
            : base(function + "; NUR API error " + error + ": " + NurApiDll.NurApiGetErrorMessage(error))
        {
            // The message text is built in the base call before this line runs, so the library's
            // error text is fetched even if construction later fails.
            this.error = error;
        }

        /// <summary>
        /// NurApi specific exception
        /// </summary>
        /// <param name="error">error code</param>
        public NurApiException(int error)
            : base("NUR API error " + error + ": " + NurApiDll.NurApiGetErrorMessage(error))
        {
            this.error = error;
        }
    }
}
