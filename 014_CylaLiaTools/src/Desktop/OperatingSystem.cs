namespace CylaLia.Tools.Desktop
{
    /// <summary>
    /// The operating system the program runs on. The callers only name it (an alias, OSInUse).
    /// </summary>
    public static class OperatingSystem
    {
    }
}
