using System;

namespace Intermec.DataCollection
{
    /// <summary>
    /// Event arguments for a capture event 
    /// </summary>
    public class CaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Filename of the current image
        /// </summary>
        public string Filename;

        /// <summary>
        /// TASK destination (0=filename, 1=RAM)
        /// </summary>
        public int Scenario;

        /// <summary>
        /// Image data buffer
        /// </summary>
        public byte[] LabelData;

        /// <summary>
        /// Length of image buffer
        /// </summary>
        public int LabelDataSize;
        
        /// <summary>
        /// ASCII data buffer
        /// </summary>
        public string strDataBuffer;


        /// <summary>
        /// Constructor for the CaptureEventArgs class.
        /// </summary>
        /// <param name="iFilename">Filename of the current image</param>
        /// <param name="iscenario">TASK destination (0=filename, 1=RAM)</param>
        public CaptureEventArgs(string iFilename, int iscenario)
        {
            Filename = iFilename;
            Scenario = iscenario;
            // No buffer is attached here: LabelData stays null and LabelDataSize 0 until the
            // caller sets both, so readers should check them before using the buffer.
            LabelData = null;
            LabelDataSize = 0;
            // Starts empty rather than null, so the decoded text can be read or appended without a
            // null check.
            strDataBuffer = "";
        }


        /// <summary>
        /// Destructor for the CaptureEventArgs class.
        /// </summary>
        ~CaptureEventArgs()
        {
        }
    }
}
