using System;
using System.IO;
using System.Runtime.InteropServices;

using Renvaren.Audio.Internal;
using Renvaren.Audio.Imports;
using AudioEncoderIF = Renvaren.Audio.Imports.AudioEncoder;

namespace Renvaren.Audio
{
    /// <summary>
    /// Provides a base class that implements direct conversion from an uncompressed audio format to compressed format
    /// </summary>
    public class AudioEncoder : IDisposable
    {
        #region member variables

        /// <summary>
        /// Same ownership as in AudioDecoder: finalization of the wrapper is suppressed in Open and
        /// restored in Dispose.
        /// </summary>
        private NativeStream m_pAudioStream;
        private AudioEncoderProperties m_properties;

        private IntPtr m_IAudioEncoder;

        private bool m_bDisposed;

        #endregion

        #region ctor and dtor

        internal AudioEncoder()
        {
            m_bDisposed = false;

            m_IAudioEncoder = IntPtr.Zero;

            m_pAudioStream = null;
            m_properties = null;
        }

        ~AudioEncoder()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by the AudioEncoder.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the AudioEncoder. 
        /// </summary>
        /// <param name="disposing">true to releases all resources used by the AudioEncoder; false to releases only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_bDisposed)
            {
                if (m_IAudioEncoder != IntPtr.Zero)
                {
                    // The native encoder is released before the stream wrapper is disposed, since
                    // Open handed it the wrapper's IOStream.
                    AudioEncoderIF.IAudioEncoder_Release(m_IAudioEncoder);
                }

                m_IAudioEncoder = IntPtr.Zero;

                if (m_pAudioStream != null)
                {
                    // Re-enables the wrapper's finalizer, so on the finalizer path, where the
                    // wrapper is not disposed here, it still gets cleaned up.
                    GC.ReRegisterForFinalize(m_pAudioStream);
                }

                if (disposing)
                {
                    if (m_pAudioStream != null)
                    {
                        m_pAudioStream.Dispose();
                    }

                    m_pAudioStream = null;
                    m_properties = null;
                }

                m_bDisposed = true;
            }
        }
        #endregion

        #region IAudioEncoder Implementation

        /// <summary>
        /// Gets or sets unmanaged representation of the IAudioEncoder interface.
        /// </summary>
        /// <value>The unmanaged representation of the IAudioEncoder interface.</value>
        internal IntPtr IAudioEncoder
        {
            get
            {
                return m_IAudioEncoder;
            }
            set
            {
                m_IAudioEncoder = value;
            }
        }

        /// <summary>
        /// Reads the number of supported audio quality levels.
        /// </summary>
        /// <value>The number of supported audio quality levels.</value>
        public virtual byte QualityCount
        {
            get
            {
                if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
                // The reply to message 203 is narrowed to byte, so only the low 8 bits are kept.
                return (byte)AudioEncoderIF.IAudioEncoder_SendMessage(this.IAudioEncoder, 203, 0, 0); 
            }
        }

        /// <summary>
        /// Gets encoded audio stream properties.
        /// </summary>
        /// <value>The encoded audio stream encodeded stream properties.</value>
        public virtual AudioEncoderProperties Properties
        {
            get 
            {
                if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
                // Null until Open succeeds.
                return m_properties;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Creates compressed audio stream for encoding and initializes internal resources.
        /// </summary>
        /// <param name="stream">The compressed audio stream destination.</param>
        /// <param name="bitsPerSample">Bits per sample of source audio stream. Permitted values are 8 and 16.</param>
        /// <param name="channels">Channels of source audio stream. Permitted values are 1 (mono) and 2 (stereo).</param>
        /// <param name="samplesPerSec">Samples per second of source audio stream. Supported sampling is 8000Hz, 11025Hz, 12000Hz, 16000Hz, 22050Hz, 24000Hz, 32000Hz, 44000Hz and 48000Hz</param>
        /// <param name="quality">Audio quality of the compressed stream. The value of 0 sets encodeer to lowest and value of 10 sets encoder to highest possible audio quality.</param>
        public virtual void Open(Stream stream, int bitsPerSample, byte channels, int samplesPerSec, byte quality)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

            AudioEncoderProp prop = new AudioEncoderProp();

            prop.Wfx.wFormatTag = (short)AudioEncoding.PCM;
            prop.Wfx.wBitsPerSample = (ushort)bitsPerSample;
            prop.Wfx.nChannels = channels;
            prop.Wfx.nSamplesPerSec = (uint)samplesPerSec;
            // Derived from the other fields. For example, 16-bit stereo gives 2 * 16 / 8 = 4 bytes
            // per block, and at 22050 Hz that is 22050 * 4 = 88200 bytes per second.
            prop.Wfx.nBlockAlign = (ushort)((prop.Wfx.nChannels * prop.Wfx.wBitsPerSample) / 8);
            prop.Wfx.nAvgBytesPerSec = prop.Wfx.nSamplesPerSec * prop.Wfx.nBlockAlign;
            prop.cQuality = quality;

            // Checked before the stream is wrapped, so an unsupported format throws without
            // touching the caller's stream.
            if (!this.FormatSupported(ref prop.Wfx))
            {
                throw new AudioFormatNotSupportedException("Audio format is not supported", bitsPerSample, channels, samplesPerSec);
            }

            m_pAudioStream = new NativeStream(stream);
            if (m_pAudioStream != null)
            {             
                GC.SuppressFinalize(m_pAudioStream);
            }

            // If this fails, the wrapper stays assigned, so Dispose still restores and disposes
            // it.
            if (!AudioEncoderIF.IAudioEncoder_Open(this.IAudioEncoder, m_pAudioStream.IOStream, ref prop))
            {
                throw new AudioException("OpenAudioEncoder");
            }

            // Properties are set only after the native Open succeeds.
            m_properties = new AudioEncoderProperties(prop);
        }

        /// <summary>
        /// Encodes one audio frame.
        /// </summary>
        /// <param name="buffer">An array that is the destination for encoded audio frame.</param>
        /// <param name="offset">The destination location within the buffer.</param>
        /// <param name="count">The number of frames to encode.</param>
        public virtual void EncodeFrame(byte[] buffer, int offset, int count)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("The offset parameter cannot be less than zero." + "\noffset = " + offset);
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("The count parameter cannot be less than zero." + "\ncount = " + count);
            }

            // Written as a subtraction so offset + count cannot overflow int. A count of 0 is
            // accepted.
            if (count > buffer.Length - offset)
            {
                throw new ArgumentException("The count parameter exceeds the buffer's remaining length after offset." + "\ncount = " + count);
            }

            WaveHeader hdr = new WaveHeader();
            // A fresh unmanaged copy is made on every call. The encoder reads count bytes, and all
            // of them are marked as recorded.
            hdr.lpData = Marshal.AllocHGlobal(count);
            Marshal.Copy(buffer, offset, hdr.lpData, count);
            hdr.dwBufferLength = (uint)count;
            hdr.dwBytesRecorded = (uint)count;

            bool success = AudioEncoderIF.IAudioEncoder_EncodeFrame(this.IAudioEncoder, ref hdr);

            // Freed before the result is checked, so the memory is released on failure as well.
            Marshal.FreeHGlobal(hdr.lpData);

            if (!success)
            {
                throw new AudioException("EncodeFrame");
            }
        }
        
        /// <summary>
        /// Ends the encoding process.
        /// </summary>
        public virtual void FinalizeEncoding()
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

            // A false result from the native side becomes an AudioException.
            if (!AudioEncoderIF.IAudioEncoder_FinalizeEncoding(this.IAudioEncoder))
            {
                throw new AudioException("FinalizeEncoding");
            }
        }
      
        /// <summary>
        /// Checks if format is supported for encoding.
        /// </summary>
        /// <param name="bitsPerSample">Bits per sample of source audio stream. Permitted values are 8 and 16.</param>
        /// <param name="channels">Channels of source audio stream. Permitted values are 1 (mono) and 2 (stereo).</param>
        /// <param name="samplesPerSec">Samples per second of source audio stream. Supported sampling is 8000Hz, 11025Hz, 12000Hz, 16000Hz, 22050Hz, 24000Hz, 32000Hz, 44000Hz and 48000Hz</param>
        /// <returns>true if supported; false otherwise.</returns>
        public virtual bool FormatSupported(int bitsPerSample, byte channels, int samplesPerSec)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

            WAVEFORMATEX wfx = new WAVEFORMATEX();

            // Built the same way as in Open, so both paths ask the native encoder about an
            // identical struct.
            wfx.wFormatTag = (short)AudioEncoding.PCM;
            wfx.wBitsPerSample = (ushort)bitsPerSample;
            wfx.nChannels = channels;
            wfx.nSamplesPerSec = (uint)samplesPerSec;
            wfx.nBlockAlign = (ushort)((wfx.nChannels * wfx.wBitsPerSample) / 8);
            wfx.nAvgBytesPerSec = wfx.nSamplesPerSec * wfx.nBlockAlign;

            return this.FormatSupported(ref wfx);
        }

        private bool FormatSupported(ref WAVEFORMATEX wfx)
        {
            // The struct is marshalled into unmanaged memory because message 202 takes its address
            // as an int. ToInt32 relies on 32-bit pointers, as on Windows CE.
            IntPtr pFormat = Marshal.AllocHGlobal(Marshal.SizeOf(wfx));
            Marshal.StructureToPtr(wfx, pFormat, false);

            int result = AudioEncoderIF.IAudioEncoder_SendMessage(this.IAudioEncoder, 202, pFormat.ToInt32(), 0);
            Marshal.FreeHGlobal(pFormat);

            // Any nonzero reply counts as supported.
            if (result == 0)
            {
                return false;
            }

            return true;
        }
        
        #endregion
    }

    /// <summary>
    /// Provides implementation of AudioEncoder that encodes audio data to WAV stream.
    /// </summary>
    public class AudioEncoderWav : AudioEncoder
    {
        #region ctor

        /// <summary>
        /// Instantiates a new instance of the AUdioEncodeWav class.
        /// </summary>
        public AudioEncoderWav()
        {
            IntPtr pTemp = IntPtr.Zero;

            // Only the native interface differs between encoders, and all behaviour comes from the
            // base class.
            AudioEncoderIF.CreateWAVEncoder(ref pTemp);

            this.IAudioEncoder = pTemp;
        }        
        #endregion
    }

    /// <summary>
    /// Provides implementation of AudioEncoder that encodes audio data to Speex stream.
    /// </summary>
    public class AudioEncoderSpx : AudioEncoder
    {
        #region ctor

        /// <summary>
        /// Instantiates a new instance of the AudioEncoderSpx class.
        /// </summary>
        public AudioEncoderSpx()
        {
            IntPtr pTemp = IntPtr.Zero;

            AudioEncoderIF.CreateSPXEncoder(ref pTemp);

            this.IAudioEncoder = pTemp;
        }
        #endregion
    }
}
