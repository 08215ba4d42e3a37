using System;
using NLog;

namespace CylaLia.Tools.Desktop.ExceptionManager
{
    public delegate void LoginFormLoadAgainHandler();

    /// <summary>
    /// Takes the errors the program reports; when the connection to the server is lost, the user has
    /// to sign in again.
    /// </summary>
    public class ExceptionManager
    {
        /// <summary>
        /// The message of the exception the callers report when the server refuses the session.
        /// </summary>
        private const string ErrorConnection = "ErrorConnection";

        private static readonly ExceptionManager _manager = new ExceptionManager();

        private readonly Logger _log = LogManager.GetLogger("ExceptionManager");

        public static ExceptionManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Raised when the session is lost; the program shows the sign-in form again.
        /// </summary>
        public event LoginFormLoadAgainHandler LoginFormLoadAgainEvent;

        /// <summary>
        /// Logs the error (and its cause, when given); an ErrorConnection error raises LoginFormLoadAgainEvent.
        /// </summary>
        public void CatchException(Exception exception, Exception innerException)
        {
            _log.Error(exception);
            if (innerException != null)
                _log.Error(innerException);
            if (exception != null && exception.Message == ErrorConnection)
            {
                LoginFormLoadAgainHandler handler = LoginFormLoadAgainEvent;
                if (handler != null)
                    handler();
            }
        }
    }
}
