namespace CylaLia.Gateway.Plugin.Interfaces.Models.Weight
{
    /// <summary>
    /// One reading of a scale.
    /// </summary>
    public class WeightMeasurement
    {
        public double NetWeight { get; set; }

        public double GrossWeight { get; set; }

        public string UoM { get; set; }
    }
}
