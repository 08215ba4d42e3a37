using System;
using Renvaren.Audio.Internal;

namespace Renvaren.Audio
{
	/// <summary>
	/// Wav decoder.
	/// This decoder can decode WAV files. All formats supported by acm drivers on the OS are supported.
	/// 
	/// Please check, that the audio formats you would like to decode are supported on the destination device.
	/// </summary>
	public class AudioDecoderWav : AudioDecoder
	{
		#region Constructor

		/// <summary>
		/// Creates wrapper around native C++ decoder object.
		/// </summary>
		public AudioDecoderWav()
		{
			// This starts at IntPtr.Zero, so if the native factory does not write it, the decoder
			// handle stays zero.
			IntPtr pDecoder = IntPtr.Zero;
			Imports.AudioDecoder.CreateWAVDecoder(ref pDecoder);
			IAudioDecoder = pDecoder;
		}
		#endregion
	}
}
