/*
 * Carries a service status code alongside the message and inner exception of a failed service
 * request.
 */
using System;

namespace Renvaren.Location.Services
{
    public class ServiceRequestException : Exception
    {
        internal Internals.eServiceStatus ServiceStatusCode { get; private set; }
        /// <summary>
        /// A null or empty message falls back to the status code's name.
        /// </summary>
        internal ServiceRequestException(string msg, Internals.eServiceStatus serviceStatusCode, Exception innerException)
            : base(string.IsNullOrEmpty(msg) ? serviceStatusCode.ToString() : msg, innerException)
        {
            ServiceStatusCode = serviceStatusCode;
        }
    }
}
