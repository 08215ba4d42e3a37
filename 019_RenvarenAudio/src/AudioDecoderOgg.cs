using System;
using System.Runtime.InteropServices;

using Renvaren.Audio.Imports;
using AudioDecoderIF = Renvaren.Audio.Imports.AudioDecoder;

namespace Renvaren.Audio
{
    /// <summary>
    /// Provides implementation of the AudioDecoder class that decodes Ogg Vorbis streams to PCM data.
    /// </summary>
    public class AudioDecoderOgg : AudioDecoder
    {
        private ArtInfo m_artInfo;

        #region ctor

        /// <summary>
        /// Instantiates a new instance of the AudioDecoderOgg class.
        /// </summary>
        public AudioDecoderOgg()
        {
            IntPtr pTemp = IntPtr.Zero;

            AudioDecoderIF.CreateOGGDecoder(ref pTemp);

            this.IAudioDecoder = pTemp;
        }
        #endregion

        #region public methods
        
        /// <summary>
        /// Gets artist information from Ogg Vorbis stream.
        /// </summary>
        /// <value>The artist information.</value>
        public ArtInfo ArtInfo
        {
            get 
            {                
                if (IsDisposed) { throw new ObjectDisposedException(this.GetType().Name); }

                // Read once and cached. Later calls return the same ArtInfo without querying the
                // decoder again.
                if (this.m_artInfo == null)
                {
                    // A 236-byte block that message 103 fills. Fields are read at char offsets
                    // times sizeof(char), which is 2 bytes.
                    IntPtr ptr = Marshal.AllocHGlobal(236);

                    AudioDecoderIF.IAudioDecoder_SendMessage(this.IAudioDecoder, 103, 0, ptr.ToInt32());

                    this.m_artInfo = new ArtInfo();

                    this.m_artInfo.Title = ReadFixedString(ptr, 32);
                    // Worked byte offsets: Title 0, Artist 64, Album 128, Year 192, Genre 200,
                    // Track 232.
                    this.m_artInfo.Artist = ReadFixedString(new IntPtr(ptr.ToInt32() + (32 * sizeof(char))), 32);
                    this.m_artInfo.Album = ReadFixedString(new IntPtr(ptr.ToInt32() + (64 * sizeof(char))), 32);
                    this.m_artInfo.Year = ReadFixedString(new IntPtr(ptr.ToInt32() + (96 * sizeof(char))), 4);
                    this.m_artInfo.Genre = ReadFixedString(new IntPtr(ptr.ToInt32() + (100 * sizeof(char))), 16);
                    this.m_artInfo.Track = ReadFixedString(new IntPtr(ptr.ToInt32() + (116  * sizeof(char))), 2);

                    // Freed right after the reads, since the reads return managed string
                    // copies.
                    Marshal.FreeHGlobal(ptr);
                }

                return this.m_artInfo;
            }
        }

        private static string ReadFixedString(IntPtr ptr, int length)
        {
            string s = Marshal.PtrToStringUni(ptr, length);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
        }
        #endregion
    }
}
