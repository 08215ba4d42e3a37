/*
 * Lets a managed subclass act as a native audio decoder. The constructor creates a native custom
 * decoder object and hands it six function pointers built from delegates on this instance. The
 * native side then calls back into Open, DecodeFrame, GetProperties, GetPosition and SetPosition.
 * On Open, the native stream pointer is wrapped in a ManagedStream and passed to the subclass's
 * Open, and the returned properties are written into the native struct. On decode, native buffers
 * are filled through a reusable managed scratch array.
 */
using System;
using Renvaren.Audio.Imports;
using System.Runtime.InteropServices;
using Renvaren.Audio.Internal;
using System.IO;
using AudioDecoderIF = Renvaren.Audio.Imports.AudioDecoder;
using CustomDecoderIF = Renvaren.Audio.Imports.CustomDecoder;

namespace Renvaren.Audio
{
    public abstract class CustomDecoder : AudioDecoder
    {
        #region member variables

        private Renvaren.Audio.Internal.ManagedStream m_pAudioStream;

        /// <summary>
        /// Managed staging copy of the properties. Native_GetProperties refills it and marshals it
        /// into the unmanaged block at m_pProp, which the constructor allocates once and reuses on
        /// every call.
        /// </summary>
        private AudioDecoderProp m_prop = new AudioDecoderProp();
        private IntPtr m_pProp = IntPtr.Zero;

        private byte[] m_buffer;


        private OpenCallback openCallback;
        private DecodeFrameCallback decodeFrameCallback;
        private SendMessageCallback sendMessageCallback;
        private GetPropertiesCallback getPropertiesCallback;
        private GetPositionCallback getPositionCallback;
        private SetPositionCallback setPositionCallback;

        /// <summary>
        /// Each handle keeps its delegate reachable while native code holds the function pointer
        /// made from it, because the garbage collector does not track that pointer.
        /// </summary>
        private GCHandle openCallbackHandle;
        private GCHandle decodeFrameCallbackHandle;
        private GCHandle sendMessageCallbackHandle;
        private GCHandle getPropertiesCallbackHandle;
        private GCHandle getPositionCallbackHandle;
        private GCHandle setPositionCallbackHandle;

        private CCustomDecoderPointers pPointers = new CCustomDecoderPointers();

        #endregion

        #region ctor and dtor

        protected CustomDecoder()
        {
            IntPtr pTemp = IntPtr.Zero;

            //create custom decoder object
            CustomDecoderIF.CreateCustomDecoder(ref pTemp);
            this.IAudioDecoder = pTemp;

            //alloc delegates
            this.openCallback = new OpenCallback(this.Native_Open);
            this.openCallbackHandle = GCHandle.Alloc(this.openCallback);

            this.decodeFrameCallback = new DecodeFrameCallback(this.Native_DecodeFrame);
            this.decodeFrameCallbackHandle = GCHandle.Alloc(this.decodeFrameCallback);

            this.sendMessageCallback = new SendMessageCallback(this.Native_SendMessage);
            this.sendMessageCallbackHandle = GCHandle.Alloc(this.sendMessageCallback);

            this.getPropertiesCallback = new GetPropertiesCallback(this.Native_GetProperties);
            this.getPropertiesCallbackHandle = GCHandle.Alloc(this.getPropertiesCallback);

            this.getPositionCallback = new GetPositionCallback(this.Native_GetPosition);
            this.getPositionCallbackHandle = GCHandle.Alloc(this.getPositionCallback);

            this.setPositionCallback = new SetPositionCallback(this.Native_SetPosition);
            this.setPositionCallbackHandle = GCHandle.Alloc(this.setPositionCallback);

            //sets pointers to unmanaged functions
            this.pPointers.fnOpen = Marshal.GetFunctionPointerForDelegate(this.openCallback);
            this.pPointers.fnDecodeFrame = Marshal.GetFunctionPointerForDelegate(this.decodeFrameCallback);
            this.pPointers.fnSendMessage = Marshal.GetFunctionPointerForDelegate(this.sendMessageCallback);
            this.pPointers.fnGetProperties = Marshal.GetFunctionPointerForDelegate(this.getPropertiesCallback);
            this.pPointers.fnGetPosition = Marshal.GetFunctionPointerForDelegate(this.getPositionCallback);
            this.pPointers.fnSetPosition = Marshal.GetFunctionPointerForDelegate(this.setPositionCallback);

            // Passes the pointer struct by reference, so the native decoder receives all six
            // callbacks before this constructor returns.
            CustomDecoderIF.CustomDecoder_SetPointers(pTemp, ref this.pPointers);

            //alloc properties struct
            this.m_pProp = Marshal.AllocHGlobal(Marshal.SizeOf(m_prop));
        }

        ~CustomDecoder()
        {
            Dispose(false);
        }
        #endregion

        #region Disposable

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) { return; }

            // The native decoder is released before the delegate handles are freed further down.
            // Zeroing the handle here means base.Dispose sees IntPtr.Zero and does not call
            // Release a second time.
            if (this.IAudioDecoder != IntPtr.Zero)
            {
                AudioDecoderIF.IAudioDecoder_Release(this.IAudioDecoder);
            }

            this.IAudioDecoder = IntPtr.Zero;

            if (m_pAudioStream != null)
            {
                m_pAudioStream.Dispose();
            }

            m_pAudioStream = null;

            // Frees the block that Native_GetProperties hands out, so any address already given to
            // native code is invalid after this point.
            if (m_pProp != IntPtr.Zero) { Marshal.FreeHGlobal(m_pProp); }            

            m_buffer = null;

            this.openCallbackHandle.Free();
            this.decodeFrameCallbackHandle.Free();
            this.sendMessageCallbackHandle.Free();
            this.getPropertiesCallbackHandle.Free();
            this.getPositionCallbackHandle.Free();
            this.setPositionCallbackHandle.Free();

            base.Dispose(disposing);
        }
        #endregion

        #region abstract members

        public abstract override AudioDecoderProperties Open(Stream stream);

        public abstract override int GetPosition(bool time);

        public abstract override int SetPosition(int pos, bool time);

        public abstract override void Reset();

        public abstract override AudioDecoderProperties Properties
        {
            get;
        }

        #endregion

        #region new members

        /// <summary>
        /// Returns 0 unless overridden. Through Native_DecodeFrame, that reports 0 bytes recorded
        /// and a result of 0 to the native caller.
        /// </summary>
        public override int DecodeFrame(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public virtual int DecodeFrame(IntPtr buffer, int offset, int count)
        {
            // The scratch array only grows. For example, a call with count 4096 followed by one
            // with 2048 reuses the 4096-byte array, and only the ret bytes actually decoded are
            // copied out.
            if (m_buffer == null || m_buffer.Length < count) 
            {
                m_buffer = null;
                m_buffer = new byte[count]; 
            }

            int ret = DecodeFrame(m_buffer, 0, count);

            Marshal.Copy(m_buffer, 0, buffer, ret);

            return ret;
        }
        #endregion

        #region private methods

        private delegate int OpenCallback(IntPtr pStream, ref AudioDecoderProp pProp);

        /// <summary>
        /// Invoked by native code when the decoder is opened. The ManagedStream is kept in a field
        /// so Dispose can release it. The subclass's properties are written straight into the
        /// caller's struct through the ref parameter, and 1 is returned.
        /// </summary>
        private int Native_Open(IntPtr pStream, ref AudioDecoderProp pProp)
        {
            m_pAudioStream = new ManagedStream(pStream);

            AudioDecoderProperties properties = this.Open(m_pAudioStream);

            properties.FillAudioProp(ref pProp);

            return 1;
        }

        private delegate int DecodeFrameCallback(ref WaveHeader pHdr);

        private int Native_DecodeFrame(ref WaveHeader pHdr)
        {
            // The native header supplies both the destination memory (lpData) and its capacity
            // (dwBufferLength).
            int count = (int)pHdr.dwBufferLength;

            int ret = DecodeFrame(pHdr.lpData, 0, count);
            pHdr.dwBytesRecorded = (uint)ret;

            // The byte count always goes into dwBytesRecorded. The return value only signals
            // whether at least one byte was produced: 1 if so, 0 if not.
            if (ret <= 0)
            {
                return 0;
            }

            return 1;
        }

        private delegate int SendMessageCallback(int uMsg, int wParam, int lParam);

        /// <summary>
        /// Every message gets 0, whatever its value.
        /// </summary>
        private int Native_SendMessage(int uMsg, int wParam, int lParam)
        {
            return 0;
        }

        private delegate void GetPropertiesCallback(IntPtr pProp);

        /// <summary>
        /// pProp is the address of a pointer. Rather than receiving the struct itself, the caller
        /// receives the address of the unmanaged block, which is the form the base Properties
        /// getter reads back with PtrToStructure.
        /// </summary>
        private void Native_GetProperties(IntPtr pProp)
        {
            this.Properties.FillAudioProp(ref m_prop);

            Marshal.StructureToPtr(m_prop, m_pProp, false);
            Marshal.WriteIntPtr(pProp, m_pProp);
        }

        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL.
        /// </summary>
        private delegate int GetPositionCallback([MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] bool Time);

        private int Native_GetPosition(bool Time)
        {
            return this.GetPosition(Time);
        }

        private delegate int SetPositionCallback(int uPos, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] bool Time);

        private int Native_SetPosition(int uPos, bool Time)
        {
            return this.SetPosition(uPos, Time);
        }
        #endregion
    }
}
