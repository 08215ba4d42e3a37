namespace CylaLia.Scales
{
    /// <summary>
    /// How the terminal is connected to the scale.
    /// </summary>
    public enum ConnectionInterface
    {
        RS232,
        Tcp
    }
}
