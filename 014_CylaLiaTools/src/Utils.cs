using System.IO;

namespace CylaLia.Tools
{
    public class Utils
    {
        /// <summary>
        /// Folder of the program's assembly; app.config and the Images folder are kept there.
        /// </summary>
        public static string GetApplicationDirectory()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        /// <summary>
        /// The Images folder beside the program, which MainForm fills with the server's images.
        /// </summary>
        public static string GetImagesDirectory()
        {
            return Path.Combine(GetApplicationDirectory(), "Images");
        }
    }
}
