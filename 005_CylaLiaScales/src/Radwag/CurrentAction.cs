namespace CylaLia.Scales.Radwag
{
    /// <summary>
    /// The command whose reply the network driver is waiting for; replies are routed by it.
    /// </summary>
    public enum CurrentAction
    {
        None,
        Tare,
        TareValue,
        Zeroing,
        EnableContinuesReading,
        ContinuesReading,
        DisableContinuesReading
    }
}
