using System.Net;

namespace CylaLia.Connection
{
    /// <summary>
    /// The server's reply to one request: status, headers and body text. Replies of any status
    /// come back this way; only a failed connection throws.
    /// </summary>
    public class ConnectionResult
    {
        public ConnectionResult(HttpStatusCode statusCode, string responseContent, WebHeaderCollection headers)
        {
            StatusCode = statusCode;
            ResponseContent = responseContent;
            Headers = headers;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string ResponseContent { get; private set; }

        /// <summary>
        /// Headers["name"] is null when the reply has no such header.
        /// </summary>
        public WebHeaderCollection Headers { get; private set; }
    }

    /// <summary>
    /// Status codes callers compare ConnectionResult.StatusCode with.
    /// </summary>
    public static class ConnectionResultCode
    {
        public const HttpStatusCode Ok = HttpStatusCode.OK;
    }
}
