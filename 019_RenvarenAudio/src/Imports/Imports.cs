/*
 * Declares the P/Invoke bindings through which the managed wrappers reach the native audio
 * library, grouped into one static class per native object kind: streams, decoders, encoders,
 * player, recorder, custom codecs, filters and error reporting. Native objects come from Create
 * functions that write a handle into a ref IntPtr, and later calls take that handle as their first
 * argument until the matching Release. Most exports come from Renvaren.Audio.Native.dll, but the
 * MP3 codec and the OGG encoder come from separate DLLs, which the runtime loads only on the first
 * call into them. Callbacks run the other way, through delegates turned into function pointers, as
 * NativeStream does when it wires its managed stream into a RIOStream.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Renvaren.Audio.Imports
{
	/// <summary>
	/// Native functions of the C++ RIOStream object.
	/// </summary>
	internal class RIOStream
	{
		/// <summary>
		/// Creates an empty native RIOStream and writes its handle into pStream; NativeStream
		/// passes a field that starts at IntPtr.Zero and then registers its managed callbacks on
		/// that handle one by one with the Set functions below.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_Create")]
		internal static extern bool RIOStream_Create(ref IntPtr pStream);
		/// <summary>
		/// Frees the native stream; NativeStream calls it during Dispose only while its handle is
		/// non-zero and clears the handle right after, so the handle must not be used after this
		/// call.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_Release")]
		internal static extern bool RIOStream_Release(IntPtr pStream);
		/// <summary>
		/// Each Set function stores a raw function pointer in the native stream. The pointer comes
		/// from Marshal.GetFunctionPointerForDelegate, so the delegate behind it must stay
		/// reachable as long as the native stream may call it; NativeStream keeps each delegate in
		/// a field and also holds it with a GCHandle until Dispose.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetGetHandle")]
		internal static extern bool RIOStream_SetGetHandle(IntPtr pStream, IntPtr pFunc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetTell")]
		internal static extern bool RIOStream_SetTell(IntPtr pStream, IntPtr pFunc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetRelease")]
		internal static extern bool RIOStream_SetRelease(IntPtr pStream, IntPtr pFunc);
		/// <summary>
		/// NativeStream backs the data size slots with Length and SetLength of the managed stream,
		/// cast to and from int, so sizes travel as 32-bit values and a stream longer than
		/// int.MaxValue bytes does not fit.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetGetDataSize")]
		internal static extern bool RIOStream_SetGetDataSize(IntPtr pStream, IntPtr pFunc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetSetDataSize")]
		internal static extern bool RIOStream_SetSetDataSize(IntPtr pStream, IntPtr pFunc);
		/// <summary>
		/// Read1 and Read2 are separate slots in the native stream; NativeStream registers its
		/// Read(IntPtr, int) callback, which copies into a native buffer address, through
		/// RIOStream_SetRead2.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetRead1")]
		internal static extern bool RIOStream_SetRead1(IntPtr pStream, IntPtr pFunc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetRead2")]
		internal static extern bool RIOStream_SetRead2(IntPtr pStream, IntPtr pFunc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetWrite")]
		internal static extern bool RIOStream_SetWrite(IntPtr pStream, IntPtr pFunc);
		/// <summary>
		/// The seek callback receives origin as 0, 1 or 2, the winbase.h begin, current and end
		/// values that NativeStream maps to SeekOrigin, and returns the new position, or -1 when
		/// the managed stream cannot seek.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetSeek")]
		internal static extern bool RIOStream_SetSeek(IntPtr pStream, IntPtr pFunc);
		/// <summary>
		/// The EOF callback answers through an int: NativeStream returns 0 while Position is below
		/// Length and 1 otherwise, so an empty stream reports 1 at once.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "RIOStream_SetIsEOF")]
		internal static extern bool RIOStream_SetIsEOF(IntPtr pStream, IntPtr pFunc);
	}

	/// <summary>
	/// Native functions of the C++ IOStream object.
	/// </summary>
	internal class IOStream
	{
		/// <summary>
		/// These call straight into a native stream handle. A byte array is blittable, so the
		/// marshaller pins it and passes its address, letting the native side fill it in place;
		/// iSize must not exceed lpBuffer.Length, because the native side sees only the address.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IOStream_Read")]
		internal static extern int IOStream_Read(IntPtr pStream, byte[] lpBuffer, int iSize);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IOStream_Write")]
		internal static extern int IOStream_Write(IntPtr pStream, byte[] lpBuffer, int iSize);
		/// <summary>
		/// origin uses the same 0, 1, 2 codes as the seek callback; for example offset -4 with
		/// origin 2 asks for the position four bytes before the end.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IOStream_Seek")]
		internal static extern int IOStream_Seek(IntPtr pStream, int offset, int origin);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IOStream_Tell")]
		internal static extern int IOStream_Tell(IntPtr pStream);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IOStream_GetDataSize")]
		internal static extern int IOStream_GetDataSize(IntPtr pStream);
	}

	/// <summary>
	/// Native functions of the audio decoders.
	/// </summary>
	internal class AudioDecoder
	{
		/// <summary>
		/// Decoder factories write a new native decoder handle into pDecoder and report success as
		/// a bool, marshalled from a 4-byte Win32 BOOL. AudioDecoderWav and AudioDecoderSpx start
		/// from IntPtr.Zero and store whatever comes back as their decoder handle.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateWAVDecoder")]
		internal static extern bool CreateWAVDecoder(ref IntPtr pDecoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateSPXDecoder")]
		internal static extern bool CreateSPXDecoder(ref IntPtr pDecoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateRAFDecoder")]
		internal static extern bool CreateRAFDecoder(ref IntPtr pDecoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateOGGDecoder")]
		internal static extern bool CreateOGGDecoder(ref IntPtr pDecoder);
		/// <summary>
		/// The MP3 decoder lives in its own DLL, so if Renvaren.Audio.MP3.Native.dll cannot be
		/// found, a DllNotFoundException is raised by this call and not when the class loads.
		/// </summary>
		[DllImport("Renvaren.Audio.MP3.Native.dll", EntryPoint = "CreateMP3Decoder")]
		internal static extern bool CreateMP3Decoder(ref IntPtr pDecoder);
		/// <summary>
		/// Open binds a decoder to a native stream handle, such as NativeStream.IOStream, and fills
		/// the caller's AudioDecoderProp in place through the ref parameter.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_Open")]
		internal static extern bool IAudioDecoder_Open(IntPtr pDecoder, IntPtr pStream, ref Renvaren.Audio.Internal.AudioDecoderProp pProp);
		/// <summary>
		/// Decodes one frame into the buffer that the WaveHeader describes; the header goes by
		/// reference, so the native side can update its fields.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_DecodeFrame")]
		internal static extern bool IAudioDecoder_DecodeFrame(IntPtr pDecoder, ref Renvaren.Audio.Internal.WaveHeader pHdr);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_SendMessage")]
		internal static extern int IAudioDecoder_SendMessage(IntPtr pDecoder, int uMsg, int wParam, int lParam);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_GetPosition")]
		internal static extern int IAudioDecoder_GetPosition(IntPtr pDecoder, bool Time);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_SetPosition")]
		internal static extern int IAudioDecoder_SetPosition(IntPtr pDecoder, int uPos, bool Time);
		/// <summary>
		/// Unlike Open, this writes an address into pProp rather than filling a managed structure.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_GetProperties")]
		internal static extern void IAudioDecoder_GetProperties(IntPtr pDecoder, ref IntPtr pProp);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioDecoder_Release")]
		internal static extern bool IAudioDecoder_Release(IntPtr pDecoder);
	}

	/// <summary>
	/// Native functions of the audio encoders.
	/// </summary>
	internal class AudioEncoder
	{
		/// <summary>
		/// Encoder factories follow the decoder pattern; the OGG encoder comes from
		/// Renvaren.Audio.Ogg.Native.dll while the OGG decoder comes from the main DLL, so either
		/// one can fail to load on its own.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateWAVEncoder")]
		internal static extern bool CreateWAVEncoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateRAFEncoder")]
		internal static extern bool CreateRAFEncoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateSPXEncoder")]
		internal static extern bool CreateSPXEncoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Ogg.Native.dll", EntryPoint = "CreateOGGEncoder")]
		internal static extern bool CreateOGGEncoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.MP3.Native.dll", EntryPoint = "CreateMP3Encoder")]
		internal static extern bool CreateMP3Encoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_Open")]
		internal static extern bool IAudioEncoder_Open(IntPtr pEncoder, IntPtr pStream, ref Renvaren.Audio.Internal.AudioEncoderProp pProp);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_EncodeFrame")]
		internal static extern bool IAudioEncoder_EncodeFrame(IntPtr pEncoder, ref Renvaren.Audio.Internal.WaveHeader pHdr);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_SendMessage")]
		internal static extern int IAudioEncoder_SendMessage(IntPtr pEncoder, int uMsg, int wParam, int lParam);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_FinalizeEncoding")]
		internal static extern bool IAudioEncoder_FinalizeEncoding(IntPtr pEncoder);
		/// <summary>
		/// AddRef and Release expose reference counting on the encoder; Release returns the count
		/// as a uint, and each AddRef needs a matching Release.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_AddRef")]
		internal static extern int IAudioEncoder_AddRef(IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioEncoder_Release")]
		internal static extern uint IAudioEncoder_Release(IntPtr pEncoder);
	}

	/// <summary>
	/// Native functions of the audio player.
	/// </summary>
	internal class AudioPlayer
	{
		/// <summary>
		/// Signature the native player calls back through with a message and its parameters; Param
		/// is the int given to IAudioPlayer_SetCallback. The marshaller turns the delegate into a
		/// function pointer, and nothing on the native side keeps it alive, so the caller must hold
		/// a reference to it as long as callbacks can arrive.
		/// </summary>
		internal delegate int AudioPlayerCallback(IntPtr pSender, int msg, int wParam, int lParam, int Param);

		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_CreateAudioPlayer")]
		internal static extern bool IAudioPlayer_CreateAudioPlayer(ref IntPtr pPlayer);
		/// <summary>
		/// Async picks the player's mode at Init, and GetState takes the same flag.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Init")]
		internal static extern bool IAudioPlayer_Init(IntPtr pPlayer, bool Async);
		/// <summary>
		/// fileName is marshalled as an ANSI string, the DllImport default here; pStream and
		/// pDecoder take native stream and decoder handles.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Open")]
		internal static extern bool IAudioPlayer_Open(IntPtr pPlayer, string fileName, IntPtr pStream, IntPtr pDecoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Play")]
		internal static extern bool IAudioPlayer_Play(IntPtr pPlayer);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Pause")]
		internal static extern bool IAudioPlayer_Pause(IntPtr pPlayer);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Stop")]
		internal static extern bool IAudioPlayer_Stop(IntPtr pPlayer);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Forward")]
		internal static extern bool IAudioPlayer_Forward(IntPtr pPlayer, bool Start);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Rewind")]
		internal static extern bool IAudioPlayer_Rewind(IntPtr pPlayer, bool Start);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_GetPosition")]
		internal static extern int IAudioPlayer_GetPosition(IntPtr pPlayer);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_SetPosition")]
		internal static extern bool IAudioPlayer_SetPosition(IntPtr pPlayer, int pos);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_GetState")]
		internal static extern int IAudioPlayer_GetState(IntPtr pPlayer, bool Async);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_SetVolume")]
		internal static extern bool IAudioPlayer_SetVolume(IntPtr pPlayer, ushort vol);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_SetCallback")]
		internal static extern bool IAudioPlayer_SetCallback(IntPtr pPlayer, AudioPlayerCallback pCallback, int Param);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_Release")]
		internal static extern int IAudioPlayer_Release(IntPtr pPlayer);
		/// <summary>
		/// Takes the head of a filter chain, such as the pointer
		/// AudioFilterCollection.GetFirstFilter builds: for filters A, B and C it sets A's source
		/// to B, B's to C and C's to IntPtr.Zero, then returns A, or IntPtr.Zero when the
		/// collection is empty.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioPlayer_SetFilter")]
		internal static extern void IAudioPlayer_SetFilter(IntPtr pPlayer, IntPtr pFilter);
		/// <summary>
		/// The buffer length functions take no player handle, so the value is held by the native
		/// library as a whole rather than by one player.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "GetAudioPlayerBufferLength")]
		internal static extern int GetAudioPlayerBufferLength();
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "SetAudioPlayerBufferLength")]
		internal static extern void SetAudioPlayerBufferLength(int length);
	}

	/// <summary>
	/// Native functions of the audio recorder.
	/// </summary>
	internal class AudioRecorder
	{
		/// <summary>
		/// Same callback shape as the player's, with the same rule that the caller must keep the
		/// delegate alive while the native recorder can call it.
		/// </summary>
		internal delegate int AudioRecorderCallback(IntPtr pSender, int msg, int wParam, int lParam, int Param);

		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_CreateAudioRec")]
		internal static extern bool IAudioRec_CreateAudioRec(ref IntPtr pRec);
		/// <summary>
		/// Open receives its settings in an SAudioRecOpen passed by reference, along with the
		/// target stream handle, an encoder handle and the Async flag, which GetState takes as
		/// well.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_Open")]
		internal static extern bool IAudioRec_Open(IntPtr pRec, ref Renvaren.Audio.Internal.SAudioRecOpen pOpen, IntPtr pStream, IntPtr pEncoder, bool Async);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_Record")]
		internal static extern bool IAudioRec_Record(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_Pause")]
		internal static extern bool IAudioRec_Pause(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_SetPosition")]
		internal static extern bool IAudioRec_SetPosition(IntPtr pRec, uint pos);
		/// <summary>
		/// FileSize and the results of GetLength and GetFileSize are uint, so they count up to
		/// 4,294,967,295, while the stream callbacks use signed int sizes.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_PrepareFileSize")]
		internal static extern bool IAudioRec_PrepareFileSize(IntPtr pRec, uint FileSize);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_GetLength")]
		internal static extern uint IAudioRec_GetLength(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_GetFileSize")]
		internal static extern uint IAudioRec_GetFileSize(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_GetState")]
		internal static extern int IAudioRec_GetState(IntPtr pRec, bool Async);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_GetUtilization")]
		internal static extern short IAudioRec_GetUtilization(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_Release")]
		internal static extern int IAudioRec_Release(IntPtr pRec);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_SetCallback")]
		internal static extern bool IAudioRec_SetCallback(IntPtr pRec, AudioRecorderCallback pCallback, int Param);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioRec_SetFilter")]
		internal static extern void IAudioRec_SetFilter(IntPtr pRec, IntPtr pFilter);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "GetAudioRecBufferLength")]
		internal static extern int GetAudioRecBufferLength();
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "SetAudioRecBufferLength")]
		internal static extern void SetAudioRecBufferLength(int length);
	}

	/// <summary>
	/// Native functions of the custom decoder.
	/// </summary>
	internal class CustomDecoder
	{
		/// <summary>
		/// Creates the native shell of a custom decoder; CustomDecoder_SetPointers then passes it a
		/// CCustomDecoderPointers structure by reference.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateCustomDecoder")]
		internal static extern bool CreateCustomDecoder(ref IntPtr pDecoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CustomDecoder_SetPointers")]
		internal static extern void CustomDecoder_SetPointers(IntPtr pDecoder, ref Renvaren.Audio.Internal.CCustomDecoderPointers pPointers);
	}

	/// <summary>
	/// Native functions of the custom encoder.
	/// </summary>
	internal class CustomEncoder
	{
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateCustomEncoder")]
		internal static extern bool CreateCustomEncoder(ref IntPtr pEncoder);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CustomEncoder_SetPointers")]
		internal static extern void CustomEncoder_SetPointers(IntPtr pEncoder, ref Renvaren.Audio.Internal.CCustomEncoderPointers pPointers);
	}

	/// <summary>
	/// Native functions of the audio filters.
	/// </summary>
	internal class AudioFilter
	{
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateVolumeFilter")]
		internal static extern bool CreateVolumeFilter(ref IntPtr pFilter);
		/// <summary>
		/// pManagedFilter is an extra pointer that the native custom filter receives along with the
		/// new filter handle written into pFilter.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "CreateCustomFilter")]
		internal static extern bool CreateCustomFilter(ref IntPtr pFilter, IntPtr pManagedFilter);
		/// <summary>
		/// Two overloads share one native export: with ref uint, wParam and lParam arrive as
		/// addresses of the caller's variables, so the native side can write results into them; the
		/// by-value overload passes the numbers themselves.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioFilter_SendMessage")]
		internal static extern int IAudioFilter_SendMessage(IntPtr pFilter, int uMsg, ref uint wParam, ref uint lParam);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioFilter_SendMessage")]
		internal static extern int IAudioFilter_SendMessage(IntPtr pFilter, int uMsg, uint wParam, uint lParam);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioFilter_GetSrc")]
		internal static extern void IAudioFilter_GetSrc(IntPtr pFilter, ref IntPtr pSrc);
		/// <summary>
		/// Sets which filter this one reads from, with IntPtr.Zero ending the chain.
		/// AudioFilterCollection calls it to unlink a filter on insert, removal, replacement and
		/// clear, and to relink the whole chain in BuilChain.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioFilter_SetSrc")]
		internal static extern void IAudioFilter_SetSrc(IntPtr pFilter, IntPtr pSrc);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "IAudioFilter_Release")]
		internal static extern int IAudioFilter_Release(IntPtr pFilter);
	}

	/// <summary>
	/// Native error reporting.
	/// </summary>
	internal class Error
	{
		public static string MP3ExceptionMessage = "MP3 codec is missing. For more information contact Renvaren support.";

		/// <summary>
		/// The StringBuilder is marshalled as a writable buffer of its current capacity, so the
		/// caller must give it enough capacity before the call for the native side to write the
		/// details into.
		/// </summary>
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "GetErrorDetails")]
		public static extern void GetErrorDetails(StringBuilder pDetails);
		[DllImport("Renvaren.Audio.Native.dll", EntryPoint = "ResetErrors")]
		public static extern void ResetErrors();
	}
}
