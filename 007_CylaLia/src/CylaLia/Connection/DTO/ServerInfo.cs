using System;

namespace CylaLia.Connection.DTO
{
    /// <summary>
    /// Reply of api/Settings/ServerInfo; the client fills the company fields from its own
    /// choice. An empty ServerVersion means the server could not be reached.
    /// </summary>
    public class ServerInfo
    {
        public string ServerVersion { get; set; }

        public string CompanyName { get; set; }

        public string CompanyDB { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Lines for the about box, each ending with a new line.
        /// </summary>
        public override string ToString()
        {
            return "Server Version: " + ServerVersion + Environment.NewLine
                + "Company: " + CompanyName + Environment.NewLine
                + "Database: " + CompanyDB + Environment.NewLine
                + "Server: " + ServerName + Environment.NewLine;
        }
    }
}
