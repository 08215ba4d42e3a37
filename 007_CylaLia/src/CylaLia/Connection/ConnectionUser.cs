using System;

namespace CylaLia.Connection
{
    /// <summary>
    /// The signed-in user, registered as a service after sign-in.
    /// </summary>
    public class ConnectionUser
    {
        public ConnectionUser(string userNameWMS, string userNameSAP)
        {
            UserNameWMS = userNameWMS;
            UserNameSAP = userNameSAP;
        }

        public string UserNameWMS { get; private set; }

        public string UserNameSAP { get; private set; }

        /// <summary>
        /// Lines for the about box, each starting on a new line.
        /// </summary>
        public override string ToString()
        {
            return Environment.NewLine + "WMS user: " + UserNameWMS + Environment.NewLine + "SAP user: " + UserNameSAP;
        }
    }
}
