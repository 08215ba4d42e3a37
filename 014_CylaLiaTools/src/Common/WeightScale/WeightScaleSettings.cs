using CylaLia.Tools.Config;

namespace CylaLia.Tools.Common.WeightScale
{
    /// <summary>
    /// The weighing settings kept beside the program: whether a scale is used (the "scale" setting),
    /// the weight gateway's address and the chosen scale.
    /// </summary>
    public class WeightScaleSettings
    {
        private const string WeightScaleEnabledKey = "scale";
        private const string ServiceAdressIPKey = "weightServiceAddress";
        private const string WeightScaleIdKey = "weightScaleId";
        private const string WeightScaleNameKey = "weightScaleName";

        private static WeightScaleSettings _manager;

        private WeightScaleSettings()
        {
            RefreshManager();
        }

        public static WeightScaleSettings Manager
        {
            get
            {
                if (_manager == null)
                    _manager = new WeightScaleSettings();
                return _manager;
            }
        }

        public bool WeightScaleEnabled { get; private set; }

        public string ServiceAdressIP { get; private set; }

        public string WeightScaleId { get; private set; }

        public string WeightScaleName { get; private set; }

        /// <summary>
        /// Chooses the scale and saves the choice.
        /// </summary>
        public void SetWeightScaleID(string id, string name)
        {
            WeightScaleId = id;
            WeightScaleName = name;
            var config = new ConfigReader();
            config.SetValue(WeightScaleIdKey, id);
            config.SetValue(WeightScaleNameKey, name);
        }

        /// <summary>
        /// Reads the settings again, e.g. after the settings form saved them.
        /// </summary>
        public void RefreshManager()
        {
            var config = new ConfigReader();
            bool enabled;
            WeightScaleEnabled = bool.TryParse(config.ReadValue(WeightScaleEnabledKey), out enabled) && enabled;
            ServiceAdressIP = config.ReadValue(ServiceAdressIPKey);
            WeightScaleId = config.ReadValue(WeightScaleIdKey);
            WeightScaleName = config.ReadValue(WeightScaleNameKey);
        }
    }
}
