namespace CylaLia.Scales
{
    /// <summary>
    /// Scale makers that ScaleFactory can create drivers for.
    /// </summary>
    public enum SupportedScales
    {
        Radwag
    }
}
