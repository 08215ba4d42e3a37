using System;
using System.Runtime.InteropServices;
using Renvaren.Audio.Internal;

namespace Renvaren.Audio
{
    /// <summary>
    /// Common shape for decoder, encoder and filter format descriptions, each backed by a
    /// WAVEFORMATEX-style block.
    /// </summary>
    public abstract class AudioProperties
    {
        public abstract int AverageBytesPerSecond { get; }
        public abstract Int16 BlockAlign { get; }
        public abstract Int16 Channels { get; }
        public abstract int SampleRate { get; }
        public abstract int BitsPerSample { get; }
    }

    /// <summary>
    /// Provides a class where the decoded audio stream properties are stored.
    /// </summary>
    public sealed class AudioDecoderProperties : AudioProperties
    {
        #region member variables

        private AudioDecoderProp m_properties;

        #endregion 

        #region ctor

        /// <summary>
        /// Keeps the native struct as given, and the getters read straight from it.
        /// </summary>
        internal AudioDecoderProperties(AudioDecoderProp prop)
        {
            this.m_properties = prop;
        }

        /// <summary>
        /// Builds PCM properties for a custom decoder. The derived fields follow from the format
        /// arguments.
        /// </summary>
        public AudioDecoderProperties(int bitsPerSample, byte channels, int sampleRate, int totalTime)
        {
            m_properties = new AudioDecoderProp();

            m_properties.dwHdrBufferLength = 0;
            // A fixed frame buffer size of 32768 bytes is reported as FrameBufferSize, and no
            // header data is buffered yet.
            m_properties.dwHdrBufferSize = 32768;

            m_properties.dwTotalTime = (uint)totalTime;
            
            // cbSize is set to the managed size of the whole format struct.
            m_properties.Wfx.cbSize = (ushort)Marshal.SizeOf(m_properties.Wfx);
            m_properties.Wfx.wFormatTag = (short) AudioEncoding.PCM;
            // Example: 44100 Hz, 16 bits and 2 channels give 44100 * 2 * 2 = 176400 bytes per
            // second. bitsPerSample is divided by 8 first, using integer division.
            m_properties.Wfx.nAvgBytesPerSec = (uint)(sampleRate * (bitsPerSample / 8) * channels);
            // Example: 16 bits * 2 channels / 8 = 4 bytes per sample frame.
            m_properties.Wfx.nBlockAlign = (ushort)((bitsPerSample * channels) / 8);
            m_properties.Wfx.nChannels = channels;
            m_properties.Wfx.nSamplesPerSec = (uint)sampleRate;
            m_properties.Wfx.wBitsPerSample = (ushort)bitsPerSample;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Copies these properties into a struct the native side reads. The PCM tag and cbSize are
        /// always rewritten, whatever prop held before.
        /// </summary>
        internal void FillAudioProp(ref AudioDecoderProp prop)
        {
            prop.dwHdrBufferLength = 0;
            // The header buffer length restarts at 0, while its size comes from FrameBufferSize.
            prop.dwHdrBufferSize = (uint)this.FrameBufferSize;

            prop.dwTotalTime = (uint)this.TotalTime;

            prop.Wfx.cbSize = (ushort)Marshal.SizeOf(prop.Wfx);
            prop.Wfx.wFormatTag = (short)AudioEncoding.PCM;
            prop.Wfx.nAvgBytesPerSec = (uint)this.AverageBytesPerSecond;
            prop.Wfx.nBlockAlign = (ushort)this.BlockAlign;
            prop.Wfx.nChannels = (ushort)this.Channels;
            prop.Wfx.nSamplesPerSec = (uint)this.SampleRate;
            prop.Wfx.wBitsPerSample = (ushort)this.BitsPerSample;
        }

        #endregion

        #region public members

        /// <summary>
        /// Gets decoded frame buffer size.
        /// </summary>
        /// <value>The decoded frame size.</value>
        public int FrameBufferSize
        {
            get { return (int)m_properties.dwHdrBufferSize; }
        }

        /// <summary>
        /// Gets decoded audio stream duration.
        /// </summary>
        /// <value>Decoded audio stream duration.</value>
        public int TotalTime
        {
            get { return (int)m_properties.dwTotalTime; }
        }

        /// <summary>
        /// Gets decoded audio stream average bytes per second.
        /// </summary>
        /// <value>The average bytes per second.</value>
        public override int AverageBytesPerSecond
        {
            get { return (int)m_properties.Wfx.nAvgBytesPerSec; }
        }
        
        /// <summary>
        /// Gets decoded audio stream block align.
        /// </summary>
        /// <value>The block align.</value>
        public override Int16 BlockAlign
        {
            get { return (Int16)m_properties.Wfx.nBlockAlign; }
        }
        
        /// <summary>
        /// Gets decoded audio stream number of channels (mono or stereo).
        /// </summary>
        /// <value>Number of channels (mono or stereo).</value>
        public override Int16 Channels
        {
            get { return (Int16)m_properties.Wfx.nChannels; }
        }
        
        /// <summary>
        /// Gets decoded audio stream sample rate.
        /// </summary>
        /// <value>Sample rate of the decoded audio stream.</value>
        public override int SampleRate
        {
            get { return (int)m_properties.Wfx.nSamplesPerSec; }
        }

        /// <summary>
        /// Gets decoded audio stream number of bits per sample.
        /// </summary>
        /// <value>The number of bits per sample.</value>
        public override int BitsPerSample
        {
            get { return m_properties.Wfx.wBitsPerSample; }
        }
        #endregion
    }

    /// <summary>
    /// Provides a class where the encoded audio stream properties are stored.
    /// </summary>
    public sealed class AudioEncoderProperties : AudioProperties
    {
        #region member variables

        private AudioEncoderProp m_properties;

        #endregion

        #region ctor

        internal AudioEncoderProperties(AudioEncoderProp prop)
        {
            this.m_properties = prop;
        }

        /// <summary>
        /// Same derivation as the decoder constructor. Quality is stored unchanged, with no range
        /// check here.
        /// </summary>
        public AudioEncoderProperties(int bitsPerSample, byte channels, int sampleRate, byte quality)
        {
            m_properties = new AudioEncoderProp();

            m_properties.Wfx.cbSize = (ushort)Marshal.SizeOf(m_properties.Wfx);
            m_properties.Wfx.wFormatTag = (short)AudioEncoding.PCM;
            // Example: 8000 Hz, 16 bits and mono give 8000 * 2 * 1 = 16000 bytes per second.
            m_properties.Wfx.nAvgBytesPerSec = (uint)(sampleRate * (bitsPerSample / 8) * channels);
            m_properties.Wfx.nBlockAlign = (ushort)((bitsPerSample * channels) / 8);
            m_properties.Wfx.nChannels = channels;
            m_properties.Wfx.nSamplesPerSec = (uint)sampleRate;
            m_properties.Wfx.wBitsPerSample = (ushort)bitsPerSample;

            m_properties.cQuality = quality;
        }
        #endregion

        #region private functions
        internal void FillAudioProp(ref AudioEncoderProp prop)
        {
            prop.Wfx.cbSize = (ushort)Marshal.SizeOf(prop.Wfx);
            prop.Wfx.wFormatTag = (short)AudioEncoding.PCM;
            prop.Wfx.nAvgBytesPerSec = (uint)this.AverageBytesPerSecond;
            prop.Wfx.nBlockAlign = (ushort)this.BlockAlign;
            prop.Wfx.nChannels = (ushort)this.Channels;
            prop.Wfx.nSamplesPerSec = (uint)this.SampleRate;
            prop.Wfx.wBitsPerSample = (ushort)this.BitsPerSample;

            // Quality travels with the format, so the native encoder receives both in one struct.
            prop.cQuality = this.Quality;
        }
        #endregion 

        #region public members

        /// <summary>
        /// Gets quality of the encoded audio stream.
        /// </summary>
        /// <value>The audio quality.</value>
        public byte Quality
        {
            get { return m_properties.cQuality; }
        }

        /// <summary>
        /// Gets encoded audio stream average bytes per second.
        /// </summary>
        /// <value>The average bytes per second.</value>
        public override int AverageBytesPerSecond
        {
            get { return (int)m_properties.Wfx.nAvgBytesPerSec; }
        }

        /// <summary>
        /// Gets encoded audio stream block align.
        /// </summary>
        /// <value>The block align.</value>
        public override Int16 BlockAlign
        {
            get { return (Int16)m_properties.Wfx.nBlockAlign; }
        }

        /// <summary>
        /// Gets encoded audio stream number of channels (mono or stereo).
        /// </summary>
        /// <value>Number of channels (mono or stereo).</value>
        public override Int16 Channels
        {
            get { return (Int16)m_properties.Wfx.nChannels; }
        }

        /// <summary>
        /// Gets encoded audio stream sample rate.
        /// </summary>
        /// <value>Sample rate of the encoded audio stream.</value>
        public override int SampleRate
        {
            get { return (int)m_properties.Wfx.nSamplesPerSec; }
        }

        /// <summary>
        /// Gets encoded audio stream number of bits per sample.
        /// </summary>
        /// <value>The number of bits per sample.</value>
        public override int BitsPerSample
        {
            get { return m_properties.Wfx.wBitsPerSample; }
        }
        #endregion
    }

    /// <summary>
    /// Format description for filters. The constructor is internal, so only library code creates
    /// it.
    /// </summary>
    public sealed class AudioFilterProperties: AudioProperties
    {
        private WAVEFORMATEX m_properties;

        #region ctor

        /// <summary>
        /// The caller supplies every field and nothing is derived here, so averageBytesPerSecond
        /// and blockAlign must already agree with the other values.
        /// </summary>
        internal AudioFilterProperties(int averageBytesPerSecond, Int16 blockAlign, Int16 channels, int sampleRate, int bitsPerSample)
        {
            m_properties = new WAVEFORMATEX();

            // cbSize is the managed size of the struct, matching the other property classes.
            m_properties.cbSize = (ushort)Marshal.SizeOf(m_properties);
            m_properties.wFormatTag = (short)AudioEncoding.PCM;
            m_properties.nAvgBytesPerSec = (uint)averageBytesPerSecond;
            m_properties.nBlockAlign = (ushort)blockAlign;
            m_properties.nChannels = (ushort)channels;
            m_properties.nSamplesPerSec = (uint)sampleRate;
            m_properties.wBitsPerSample = (ushort)bitsPerSample;
        }
        #endregion

        #region public members

        /// <summary>
        /// Gets decoded audio stream average bytes per second.
        /// </summary>
        /// <value>The average bytes per second.</value>
        public override int AverageBytesPerSecond
        {
            get { return (int)m_properties.nAvgBytesPerSec; }
        }

        /// <summary>
        /// Gets decoded audio stream block align.
        /// </summary>
        /// <value>The block align.</value>
        public override Int16 BlockAlign
        {
            get { return (Int16)m_properties.nBlockAlign; }
        }

        /// <summary>
        /// Gets decoded audio stream number of channels (mono or stereo).
        /// </summary>
        /// <value>Number of channels (mono or stereo).</value>
        public override Int16 Channels
        {
            get { return (Int16)m_properties.nChannels; }
        }

        /// <summary>
        /// Gets decoded audio stream sample rate.
        /// </summary>
        /// <value>Sample rate of the decoded audio stream.</value>
        public override int SampleRate
        {
            get { return (int)m_properties.nSamplesPerSec; }
        }

        /// <summary>
        /// Gets decoded audio stream number of bits per sample.
        /// </summary>
        /// <value>The number of bits per sample.</value>
        public override int BitsPerSample
        {
            get { return m_properties.wBitsPerSample; }
        }
        #endregion
    }
}
