using System;

namespace CylaLia.Connection
{
    public static class ConnectionTools
    {
        /// <summary>
        /// A server address without a query gets a closing '/', so addresses relative to it keep
        /// its path: "http://host:8080" and "http://host:8080/wms" become "http://host:8080/" and
        /// "http://host:8080/wms/". Addresses with a query (paging links) and empty ones come back
        /// unchanged.
        /// </summary>
        public static string CorrectServerAddress(string address)
        {
            if (string.IsNullOrEmpty(address) || address.Contains("?") || address.EndsWith("/"))
                return address;
            return address + "/";
        }

        /// <summary>
        /// Value of the reply header, "" when the reply does not have it.
        /// </summary>
        public static string GetHeaderValue(this ConnectionResult result, string name)
        {
            if (result.Headers == null)
                return "";
            return result.Headers[name] ?? "";
        }
    }
}
