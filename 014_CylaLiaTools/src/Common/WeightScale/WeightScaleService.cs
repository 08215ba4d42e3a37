/*
 * Defines the contract for a weight scale connection: control calls plus two events for every
 * reading and for stable readings, each raised with the scale's identifier and a measurement.
 */
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using System.Collections.Generic;

namespace CylaLia.Tools.Common.WeightScale
{
    public interface IWeightScaleService
    {
        event WeightMeasurmentReaded WeightReaded;
        event WeightMeasurmentReaded WeightStableReaded;

        List<WeightDefinition> GetDevices();
        void Disconnect();
        void Tare();
        void Zero();

        void GetStableWeight();
        bool Connected { get; set; }

        void StartRead();
        void StopRead();
    }

    public delegate void WeightMeasurmentReaded(string scaleId, WeightMeasurement e);
}
