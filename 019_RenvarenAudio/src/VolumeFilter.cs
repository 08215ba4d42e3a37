using System;

using Renvaren.Audio.Imports;
using AudioFilterIF = Renvaren.Audio.Imports.AudioFilter;

namespace Renvaren.Audio
{
    /// <summary>
    /// Provides implementation for the audio volume filter.
    /// </summary>
    public class VolumeFilter: AudioFilter
    {
        private const int AFM_USER = 0x10;
        /// <summary>
        /// Evaluates to 0x11, the message ID sent to the native filter to read the volume.
        /// </summary>
        private const int AFM_VOLUME_GETVOLUME = (AFM_USER + 0x0001);

        #region ctor and dtor

        /// <summary>
        /// Instantiates a new instance of the VolumeFilter class.
        /// </summary>
        public VolumeFilter()
        {
            IntPtr pTemp = IntPtr.Zero;

            AudioFilterIF.CreateVolumeFilter(ref pTemp);

            this.IAudioFilter = pTemp;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Per audio frame signal volume estimation.
        /// </summary>
        /// <value>The per audio frame signal volume value.</value>
        public uint SignalVolume
        {
            get
            {
                uint uRet = 0, param = 0;

                // Any result other than 1 yields 0, so a failed query reads the same as a silent
                // frame.
                if (AudioFilterIF.IAudioFilter_SendMessage
                    (this.IAudioFilter, AFM_VOLUME_GETVOLUME, ref uRet, ref param) == 1)
                {
                    return uRet;
                }

                return 0;
            }
        }

        #endregion
    }
}
