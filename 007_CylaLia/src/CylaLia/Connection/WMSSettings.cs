using CylaLia.Tools.Config;
using CylaLia.WebAPI.Model.Interfaces;

namespace CylaLia.Connection
{
    /// <summary>
    /// Settings the server gives the signed-in user (api/Settings/WMSSettings), registered as a
    /// service after sign-in.
    /// </summary>
    public class WMSSettings : IWMSSettting
    {
        private const string PrinterNameKey = "PrinterName";

        public bool ChoosePrinterEachTimeNewUserLogin { get; set; }

        public bool TrialTerminalLicense { get; set; }

        /// <summary>
        /// Days left on the terminal licence; sign-in warns at 30 or fewer.
        /// </summary>
        public int DayLeftTerminalLicense { get; set; }

        /// <summary>
        /// Days left on the server licence; sign-in warns at 30 or fewer.
        /// </summary>
        public int DayLeftPluginLicencse { get; set; }

        /// <summary>
        /// Applies the settings to this terminal: with ChoosePrinterEachTimeNewUserLogin the
        /// printer stored in app.config is cleared, so the user who signs in chooses one.
        /// </summary>
        public void LoadSettingOnClient()
        {
            if (ChoosePrinterEachTimeNewUserLogin)
            {
                var config = new ConfigReader();
                if (config.ContainsKey(PrinterNameKey))
                    config.SetValue(PrinterNameKey, "");
            }
        }
    }
}
