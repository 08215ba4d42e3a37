using System.Collections.Generic;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;

namespace CylaLia.Tools.Common.WeightScale
{
    /// <summary>
    /// The weighing service of the program and the choice of a scale by its barcode.
    /// </summary>
    public class WeightScaleManager
    {
        private static readonly WeightScaleManager _manager = new WeightScaleManager();

        public static WeightScaleManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// The service that reads the chosen scale; none until the weight gateway is connected.
        /// </summary>
        public IWeightScaleService WeightScaleService { get; private set; }

        /// <summary>
        /// Drops the service of the old settings; the service follows WeightScaleSettings.
        /// </summary>
        public void RefreshManager()
        {
            Disconnect();
            WeightScaleService = null;
        }

        public void Disconnect()
        {
            if (WeightScaleService != null && WeightScaleService.Connected)
                WeightScaleService.Disconnect();
        }

        /// <summary>
        /// Treats the barcode as a scale's ID: when a scale of the service has it, that scale becomes the
        /// chosen one.
        /// </summary>
        public bool ScannerAction(string barcode)
        {
            if (WeightScaleService == null)
                return false;
            return ScannerAction(barcode, WeightScaleService.GetDevices());
        }

        /// <summary>
        /// Treats the barcode as a scale's ID: when a scale of the list has it, that scale becomes the
        /// chosen one.
        /// </summary>
        public bool ScannerAction(string barcode, List<WeightDefinition> devices)
        {
            if (devices == null)
                return false;
            WeightDefinition device = devices.Find(d => d.ID == barcode);
            if (device == null)
                return false;
            WeightScaleSettings.Manager.SetWeightScaleID(device.ID, device.Name);
            return true;
        }
    }
}
