// Stand-in for Microsoft.WindowsMobile.Forms (the Windows Mobile camera dialog, which does not exist off
// the device): the dialog and the enums the program calls. Written from its callers.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
    /// <summary>
    /// What the camera dialog captures.
    /// </summary>
    public enum CameraCaptureMode
    {
        Still = 0,
        VideoOnly = 1,
        VideoWithAudio = 2,
    }

    /// <summary>
    /// Quality of a still picture.
    /// </summary>
    public enum CameraCaptureStillQuality
    {
        Default = 0,
        Low = 1,
        Normal = 2,
        High = 3,
    }

    /// <summary>
    /// Dialog that takes a still picture and gives the name of the file it was saved to. Off the device
    /// no camera driver takes the shot, so the picture is chosen from the image files in
    /// InitialDirectory, with DefaultFileName proposed.
    /// </summary>
    public class CameraCaptureDialog : Component
    {
        public CameraCaptureDialog()
        {
            Mode = CameraCaptureMode.Still;
            StillQuality = CameraCaptureStillQuality.Default;
            DefaultFileName = "";
            InitialDirectory = "";
            FileName = "";
        }

        public CameraCaptureMode Mode { get; set; }

        public Form Owner { get; set; }

        public Size Resolution { get; set; }

        public CameraCaptureStillQuality StillQuality { get; set; }

        public string DefaultFileName { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The file of the picture taken, set when ShowDialog returns OK.
        /// </summary>
        public string FileName { get; private set; }

        public DialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = InitialDirectory;
                dialog.FileName = DefaultFileName;
                dialog.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp";
                DialogResult result = Owner != null ? dialog.ShowDialog(Owner) : dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    FileName = dialog.FileName;
                }
                return result;
            }
        }
    }
}
