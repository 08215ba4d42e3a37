using System;
using System.IO;
using System.Runtime.InteropServices;

using Renvaren.Audio.Internal;
using Renvaren.Audio.Imports;
using AudioDecoderIF = Renvaren.Audio.Imports.AudioDecoder;

namespace Renvaren.Audio
{
    /// <summary>
    /// Provides a base class that implements direct conversion from a compressed audio format to uncompressed PCM data
    /// </summary>
    public class AudioDecoder : IDisposable
    {
        #region member variables

        /// <summary>
        /// Wraps the caller's stream for native access. Its finalization is suppressed while the
        /// native decoder may use it and is restored in Dispose.
        /// </summary>
        private NativeStream m_pAudioStream;
        private AudioDecoderProperties m_properties;

        /// <summary>
        /// Native decoder interface pointer, set by subclass constructors and released once in
        /// Dispose.
        /// </summary>
        private IntPtr m_IAudioDecoder;

        private bool m_bDisposed;

        #endregion

        #region ctor and dtor

        internal AudioDecoder()
        {
            m_bDisposed = false;

            m_IAudioDecoder = IntPtr.Zero;

            m_pAudioStream = null;
            m_properties = null;
        }

        ~AudioDecoder()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by the AudioDecoder.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the AudioDecoder. 
        /// </summary>
        /// <param name="disposing">true to releases all resources used by the AudioDecoder; false to releases only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_bDisposed)
            {
                if (m_IAudioDecoder != IntPtr.Zero)
                {
                    // The native decoder is released before the stream is disposed, so the decoder
                    // no longer holds the stream's IOStream when that goes away.
                    AudioDecoderIF.IAudioDecoder_Release(m_IAudioDecoder);
                }

                m_IAudioDecoder = IntPtr.Zero;

                if (m_pAudioStream != null)
                {
                    // Undoes the SuppressFinalize from Open. On the finalizer path, where the
                    // stream is not disposed here, the stream's own finalizer still runs.
                    GC.ReRegisterForFinalize(m_pAudioStream);
                }

                // Managed members are touched only on an explicit Dispose, because from the
                // finalizer they may already have been collected.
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

        /// <summary> Utility function that can be used to determine whether this instance has been disposed</summary>
        protected bool IsDisposed
        {
            get { return m_bDisposed; }
        }

        #endregion

        #region IAudioDecoder Implementation

        /// <summary>
        /// Gets or sets unmanaged representation of the IAudioDecoder interface.
        /// </summary>
        /// <value>The unmanaged representation of the IAudioDecoder interface.</value>
        internal IntPtr IAudioDecoder
        {
            get
            {
                return m_IAudioDecoder;
            }
            set
            {
                m_IAudioDecoder = value;
            }
        }

        /// <summary>
        /// Gets or sets current position in decoded audio stream.
        /// </summary>
        /// <value>The current position in decoded audio stream.</value>
        public int Position
        {
            get
            {
                if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
                // Passes true, the time mode of GetPosition, so this property works in
                // milliseconds rather than compressed bytes.
                return GetPosition(true);
            }
            set
            {
                if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
                SetPosition(value, true);
            }
        }

        /// <summary>
        /// Gets decoded audio stream properties.
        /// </summary>
        /// <value>The decoded audio stream properties.</value>
        public virtual AudioDecoderProperties Properties
        {
            get
            {
                // Cached after the first read. Open replaces the cache with the properties it
                // returns.
                if (m_properties == null)
                {
                    IntPtr pProp = IntPtr.Zero;

                    AudioDecoderIF.IAudioDecoder_GetProperties(this.IAudioDecoder, ref pProp);

                    // PtrToStructure copies the native struct, so later changes on the native side
                    // are not seen through the cache.
                    AudioDecoderProp prop = (AudioDecoderProp)Marshal.PtrToStructure(pProp, typeof(AudioDecoderProp));

                    m_properties = new AudioDecoderProperties(prop);
                }

                return m_properties;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Opens comressed audio stream for decoding and initializes internal resources.
        /// </summary>
        /// <param name="stream">The compressed audio stream source.</param>
        /// <returns>The decoded auio stream properties.</returns>
        public virtual AudioDecoderProperties Open(Stream stream)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

            AudioDecoderProp prop = new AudioDecoderProp();

            m_pAudioStream = new NativeStream(stream);
            if (m_pAudioStream != null)
            {
                // Keeps the wrapper from being finalized on its own while the native decoder reads
                // through its IOStream. This decoder's Dispose takes over its lifetime.
                GC.SuppressFinalize(m_pAudioStream);
            }

            if (!AudioDecoderIF.IAudioDecoder_Open(this.IAudioDecoder, m_pAudioStream.IOStream, ref prop))
            {
                throw new AudioException("OpenAudioDecoder");
            }

            m_properties = new AudioDecoderProperties(prop);

            return m_properties;
        }

        /// <summary>
        /// Decodes one audio frame.
        /// </summary>
        /// <param name="buffer">An array that is the destination for decoded audio frame.</param>
        /// <param name="offset">The destination location within the buffer.</param>
        /// <param name="count">The number of frames to decode.</param>
        /// <returns>The number of decoded bytes.</returns>
        public virtual int DecodeFrame(byte[] buffer, int offset, int count)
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
            // count is a byte count: this many bytes of unmanaged memory are allocated on every
            // call and copied back whole.
            hdr.lpData = Marshal.AllocHGlobal(count);
            hdr.dwBufferLength = (uint)count;

            AudioDecoderIF.IAudioDecoder_DecodeFrame(this.m_IAudioDecoder, ref hdr);

            // All count bytes are copied back however many the decoder wrote. Only the first
            // bytes, up to the returned value, are decoded audio.
            Marshal.Copy(hdr.lpData, buffer, offset, count);
            Marshal.FreeHGlobal(hdr.lpData);

            return (int)hdr.dwBytesRecorded;
        }

        /// <summary>
        /// Resets decoded audio stream to the begining.
        /// </summary>
        public virtual void Reset()
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
            // Message 102 is passed through to the native decoder as is.
            AudioDecoderIF.IAudioDecoder_SendMessage(m_IAudioDecoder, 102, 0, 0);
        }

        /// <summary>
        /// Gets current position in decoded audio stream.
        /// </summary>
        /// <param name="time">Value true to get postion in milliseconds; value false to get postion in compressed bytes.</param>
        /// <returns>The current position in decoded audio stream.</returns>
        public virtual int GetPosition(bool time)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
            return AudioDecoderIF.IAudioDecoder_GetPosition(m_IAudioDecoder, time);
        }

        /// <summary>
        /// Sets current position in decoded audio stream.
        /// </summary>
        /// <param name="pos">New decoded audio stream position.</param>
        /// <param name="time">Value true to set postion in milliseconds; value false to set postion in compressed bytes.</param>
        /// <returns>The current position in decoded audio stream.</returns>
        public virtual int SetPosition(int pos, bool time)
        {
            if (m_bDisposed) { throw new ObjectDisposedException(this.GetType().Name); }
            return AudioDecoderIF.IAudioDecoder_SetPosition(m_IAudioDecoder, pos, time);
        }
        #endregion
    }
}
