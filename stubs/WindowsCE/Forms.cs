// Stand-in for Microsoft.WindowsCE.Forms (the .NET Compact Framework's Windows CE forms library, which
// does not exist off the device): the platform query the program calls. Written from its callers.
// MessageWindow and Message of the same namespace are in MessageWindow.cs.

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Kinds of Windows CE platform the program tells apart.
    /// </summary>
    public enum WinCEPlatform
    {
        WinCEGeneric = 0,
        PocketPC = 1,
        Smartphone = 2,
    }

    /// <summary>
    /// Settings of the system the program runs on.
    /// </summary>
    public static class SystemSettings
    {
        /// <summary>
        /// The platform of this machine. It is neither a Pocket PC nor a Smartphone (no phone shell,
        /// no soft keys), so it is a generic Windows CE platform and the code takes its non-phone
        /// branches.
        /// </summary>
        public static WinCEPlatform Platform
        {
            get { return WinCEPlatform.WinCEGeneric; }
        }
    }
}
