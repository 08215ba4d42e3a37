using System;
using Renvaren.Audio.Internal;

namespace Renvaren.Audio
{
	/// <summary>
	/// SPX Decoder.
	/// This decoder can decode SPX files.
	/// </summary>
	public class AudioDecoderSpx : AudioDecoder
	{
		
		#region Constructors
		/// <summary>
		/// Creates wrapper around native C++ decoder object.
		/// </summary>
		public AudioDecoderSpx()
		{
			// The native factory fills this through the ref parameter; otherwise it stays
			// IntPtr.Zero.
			IntPtr pDecoder = IntPtr.Zero;
			Imports.AudioDecoder.CreateSPXDecoder(ref pDecoder);
			IAudioDecoder = pDecoder;
		}
		#endregion
	}
}
