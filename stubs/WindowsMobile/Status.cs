// Stand-in for Microsoft.WindowsMobile.Status (the Windows Mobile state and notification broker, which
// does not exist off the device): the state the program reads. Written from its callers.
using System.IO;

namespace Microsoft.WindowsMobile.Status
{
    /// <summary>
    /// Current state of the system.
    /// </summary>
    public static class SystemState
    {
        /// <summary>
        /// Whether this machine has a camera: a video capture device (/dev/video*) is present.
        /// </summary>
        public static bool CameraPresent
        {
            get
            {
                return Directory.Exists("/dev") && Directory.GetFiles("/dev", "video*").Length > 0;
            }
        }
    }
}
