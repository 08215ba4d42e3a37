using System.Net;

namespace Renvaren.Net
{
    /// <summary>
    /// Encapsulates a request for network data.
    /// </summary>
    public class NetRequest
    {
        // The underlying WebRequest object.
        public WebRequest WebRequest { get; protected set; }

        #region construction
        internal NetRequest(WebRequest request)
        {
            // Recursive requests pass null here and later swap in the WebRequest of whichever step
            // is currently running.
            WebRequest = request;
        }
        #endregion

        // Aborts the request operation
        virtual public void Abort()
        {
            // The check covers the moments between steps, when no request is in flight.
            if (WebRequest != null)
                WebRequest.Abort();
        }
    }
}
