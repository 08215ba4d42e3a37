namespace CylaLia.Gateway.Plugin.Interfaces.Models.Weight
{
    /// <summary>
    /// A scale the weight gateway offers.
    /// </summary>
    public class WeightDefinition
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
