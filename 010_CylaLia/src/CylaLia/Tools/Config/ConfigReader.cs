/*
 * Maps the key-value settings contract onto the PelvoTec app.config manager. Every call builds a
 * fresh manager, so every call reloads the file from disk.
 */
using CylaLia.Configuration;
using PelvoTec;

namespace CylaLia.Tools.Config
{
    public class ConfigReader:IWMSConfiguration
    {
        public bool ContainsKey(string key)
        {
            var config = new ConfigurationManager();
            return config.ExistsAppSetting(key);
        }

        public string ReadValue(string key)
        {
            var config = new ConfigurationManager();
            if(config.ExistsAppSetting(key))
            {
                return config.GetAppSetting(key);
            }

            // A missing key reads as an empty string, not null.
            return "";
        }

        public void SetValue(string key, string value)
        {
            var config = new ConfigurationManager();
            // The device id is empty. For a new key, the manager also appends a device entry with
            // this empty value.
            config.SetAppSettings(key, value, "");
        }

        public string ConfigPath
        {
            get
            {
                var exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                // Uses the same folder rule as the manager's constructor, so this path names the
                // file it reads and writes.
                return System.IO.Path.Combine(exePath, "app.config");

            }
        }
    }
}
