/*
 * Implements the key/value configuration contract by handing each call to a new
 * ConfigurationManager, so no manager state is kept between calls. ConfigPath is built on its own
 * from the application directory.
 */
using CylaLia.Tools.Config;
using PelvoTec;
using System.IO;

namespace CylaLia.Tools.CF.Configuration
{
    public class ConfigReader : IWMSConfiguration
    {

        #region IWMSCOnfiguration Members

        public  bool ContainsKey(string key)
        {
            var cfgManager = new ConfigurationManager();

            return cfgManager.ExistsAppSetting(key);

        }

        /// <summary>
        /// Checks that the key exists first, so a missing key returns an empty string and never
        /// reaches GetAppSetting.
        /// </summary>
        public  string ReadValue(string key)
        {
            var cfgManager = new ConfigurationManager();
            if (cfgManager.ExistsAppSetting(key))
            {
                return cfgManager.GetAppSetting(key);
            }

            return "";
        }

        public  void SetValue(string key, string value)
        {
            var cfgManager = new ConfigurationManager();
            cfgManager.SetAppSettings(key, value, "");
        }

        #endregion

        public string ConfigPath
        {
            get
            {
                return System.IO.Path.Combine(Utils.GetApplicationDirectory(), "app.config");
            }
        }
    }
}
