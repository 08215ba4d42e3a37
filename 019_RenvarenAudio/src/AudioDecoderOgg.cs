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

                    this.m_artInfo.Title = Marshal.PtrToStringBSTR(ptr);
                    // Worked byte offsets: Title 0, Artist 64, Album 128, Year 192, Genre 200,
                    // Track 232.
                    this.m_artInfo.Artist = Marshal.PtrToStringBSTR(new IntPtr(ptr.ToInt32() + (32 * sizeof(char))));
                    this.m_artInfo.Album = Marshal.PtrToStringBSTR(new IntPtr(ptr.ToInt32() + (64 * sizeof(char))));
                    this.m_artInfo.Year = Marshal.PtrToStringBSTR(new IntPtr(ptr.ToInt32() + (96 * sizeof(char))));
                    this.m_artInfo.Genre = Marshal.PtrToStringBSTR(new IntPtr(ptr.ToInt32() + (100 * sizeof(char))));
                    this.m_artInfo.Track = Marshal.PtrToStringBSTR(new IntPtr(ptr.ToInt32() + (116  * sizeof(char))));

                    // Freed right after the reads, since PtrToStringBSTR returns managed string
                    // copies.
                    Marshal.FreeHGlobal(ptr);
                }

                return this.m_artInfo;
            }
        }
        #endregion
    }
}
