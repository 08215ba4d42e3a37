using CylaLia.Tools.Config;

namespace CylaLia.Tools.Common.Tools
{
    /// <summary>
    /// The company (database on a server) the user works in, kept in the settings beside the program.
    /// </summary>
    public class CompanyManager
    {
        private const string CompanyNameKey = "companyName";
        private const string DatabaseNameKey = "databaseName";
        private const string ServerNameKey = "serverName";

        private static CompanyManager _manager;

        private CompanyManager()
        {
            var config = new ConfigReader();
            CompanyName = config.ReadValue(CompanyNameKey);
            DatabaseName = config.ReadValue(DatabaseNameKey);
            ServerName = config.ReadValue(ServerNameKey);
        }

        public static CompanyManager Manager
        {
            get
            {
                if (_manager == null)
                    _manager = new CompanyManager();
                return _manager;
            }
        }

        public string CompanyName { get; private set; }

        public string DatabaseName { get; private set; }

        public string ServerName { get; private set; }

        /// <summary>
        /// Chooses the company and saves it. needSessionRelogin tells that the database or the server
        /// changed, so the session of the old one has to end.
        /// </summary>
        public void SetCompany(string companyName, string databaseName, string serverName, out bool needSessionRelogin)
        {
            needSessionRelogin = databaseName != DatabaseName || serverName != ServerName;
            CompanyName = companyName;
            DatabaseName = databaseName;
            ServerName = serverName;
            var config = new ConfigReader();
            config.SetValue(CompanyNameKey, companyName);
            config.SetValue(DatabaseNameKey, databaseName);
            config.SetValue(ServerNameKey, serverName);
        }
    }
}
