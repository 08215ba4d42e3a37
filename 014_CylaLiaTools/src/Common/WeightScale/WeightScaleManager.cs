using System.Collections.Generic;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using CylaLia.Tools.CF.WeightScale;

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

        private IWeightScaleService _weightScaleService;

        /// <summary>
        /// The service that reads the chosen scale: the weight gateway client, made (and connected) at
        /// first use with the address of WeightScaleSettings.
        /// </summary>
        public IWeightScaleService WeightScaleService
        {
            get
            {
                if (_weightScaleService == null)
                    _weightScaleService = new ConnectionWeightScaleCE();
                return _weightScaleService;
            }
        }

        /// <summary>
        /// Drops the service of the old settings; the next use makes one for the present settings.
        /// </summary>
        public void RefreshManager()
        {
            Disconnect();
            _weightScaleService = null;
        }

        public void Disconnect()
        {
            if (_weightScaleService != null && _weightScaleService.Connected)
                _weightScaleService.Disconnect();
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
