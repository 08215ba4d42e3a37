namespace Renvaren.Net
{
    /// <summary>
    /// Callback invoked for an enumeration result.
    /// </summary>
    /// <param name="er">The enumeration result.</param>
    public delegate void NetEnumCallback(NetEnumResult er);
}
