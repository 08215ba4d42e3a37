using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Renvaren.Audio.Internal
{
	/// <summary>
	/// This class is created as wrapper for m_stream. 
	/// C++ RIOStream object is created underneath. It pass all HIORS calls to the m_stream.
	/// </summary>
	internal class NativeStream : IDisposable
	{
		#region Callbacks
		delegate IntPtr GetHandleCallback();
		delegate int TellCallback();
		delegate void ReleaseCallback();
		delegate int GetDataSizeCallback();
		delegate void SetDataSizeCallback(int size);
		delegate int Read2Callback(IntPtr lpBuffer, int iSize);
		delegate int WriteCallback(IntPtr lpBuffer, int iSize); 
		delegate int IsEOFCallback();
		delegate int SeekCallback(int offset, int origin);
		#endregion

		/// <summary>
		/// Every native callback points at a delegate held in a field below. Each one also has a
		/// GCHandle, so it stays alive as long as the native object may call it. A collected
		/// delegate would leave native code calling into freed memory.
		/// </summary>
		Stream m_baseStream;
		IntPtr m_pRIOStream = IntPtr.Zero;
		bool m_bDisposed = false;

		GetHandleCallback getHandleCallback;
		TellCallback tellCallback;
		ReleaseCallback releaseCallback;
		GetDataSizeCallback getDataSizeCallback;
		SetDataSizeCallback setDataSizeCallback;
		Read2Callback read2Callback;
		WriteCallback writeCallback;
		IsEOFCallback isEOFCallback;
		SeekCallback seekCallback;

		GCHandle getHandleCallbackHandle;
		GCHandle tellCallbackHandle;
		GCHandle releaseCallbackHandle;
		GCHandle getDataSizeCallbackHandle;
		GCHandle setDataSizeCallbackHandle;
		GCHandle read2CallbackHandle;
		GCHandle writeCallbackHandle;
		GCHandle isEOFCallbackHandle;
		GCHandle seekCallbackHandle;

	#region Constants defined in winbase.h
		const int FILE_BEGIN = 0;
		const int FILE_CURRENT = 1;
		const int FILE_END = 2;
		#endregion
		
		public NativeStream(Stream stream)
		{
			m_baseStream = stream;
			// The native object has to exist first, because every setter below registers a
			// callback on m_pRIOStream.
			Imports.RIOStream.RIOStream_Create(ref m_pRIOStream);

			getHandleCallback = new GetHandleCallback(GetHandle);
			getHandleCallbackHandle = GCHandle.Alloc(getHandleCallback);
			Imports.RIOStream.RIOStream_SetGetHandle(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(getHandleCallback));
			
			this.tellCallback = new TellCallback(this.Tell);
			tellCallbackHandle = GCHandle.Alloc(tellCallback);
			Imports.RIOStream.RIOStream_SetTell(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.tellCallback));
			
			this.releaseCallback = new ReleaseCallback(this.Release);
			releaseCallbackHandle = GCHandle.Alloc(this.releaseCallback);
			Imports.RIOStream.RIOStream_SetRelease(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.releaseCallback));
			
			this.getDataSizeCallback = new GetDataSizeCallback(this.GetDataSize);
			getDataSizeCallbackHandle = GCHandle.Alloc(this.getDataSizeCallback);
			Imports.RIOStream.RIOStream_SetGetDataSize(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.getDataSizeCallback));
			
			this.setDataSizeCallback = new SetDataSizeCallback(this.SetDataSize);
			setDataSizeCallbackHandle = GCHandle.Alloc(this.setDataSizeCallback);
			Imports.RIOStream.RIOStream_SetSetDataSize(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.setDataSizeCallback));

			this.read2Callback = new Read2Callback(this.Read);
			read2CallbackHandle = GCHandle.Alloc(read2Callback);
			Imports.RIOStream.RIOStream_SetRead2(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.read2Callback));

			this.writeCallback = new WriteCallback(this.Write);
			writeCallbackHandle = GCHandle.Alloc(writeCallback);
			Imports.RIOStream.RIOStream_SetWrite(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.writeCallback));
			
			this.isEOFCallback = new IsEOFCallback(this.IsEOF);
			isEOFCallbackHandle = GCHandle.Alloc(this.isEOFCallback);
			Imports.RIOStream.RIOStream_SetIsEOF(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.isEOFCallback));

			this.seekCallback = new SeekCallback(this.Seek);
			seekCallbackHandle = GCHandle.Alloc(this.seekCallback);
			Imports.RIOStream.RIOStream_SetSeek(m_pRIOStream, Marshal.GetFunctionPointerForDelegate(this.seekCallback));			
		}

		~NativeStream()
		{
			Dispose(false);
		}

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The native object is released before the handles are freed, so it is gone before its
		/// callbacks can be collected. m_bDisposed makes a second call return at once; freeing the
		/// same GCHandle twice would throw.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (m_bDisposed)
				return;
			// The pointer is already zero if the Release callback has run, and then the native
			// release is skipped.
			if (m_pRIOStream != IntPtr.Zero)
				Imports.RIOStream.RIOStream_Release(m_pRIOStream);
			m_pRIOStream = IntPtr.Zero;
			getHandleCallbackHandle.Free();
			tellCallbackHandle.Free();
			releaseCallbackHandle.Free();
			getDataSizeCallbackHandle.Free();
			setDataSizeCallbackHandle.Free();
			read2CallbackHandle.Free();
			writeCallbackHandle.Free();
			isEOFCallbackHandle.Free();
			seekCallbackHandle.Free();
			m_bDisposed = true;
		}

		#endregion
		#region Properties

		public Stream BaseStream
		{
			get
			{
				return m_baseStream;
			}
		}

		public IntPtr IOStream
		{
			get
			{
				return m_pRIOStream;
			}
		}
		#endregion
		/// <summary>
		/// Implements HIORS GetHandle function
		/// </summary>
		/// <returns>returns IOStream pointer</returns>
		public IntPtr GetHandle()
		{
			return IOStream;
		}

		/// <summary>
		/// Implements HIORS Tell function
		/// </summary>
		/// <returns>position in the m_Stream </returns>
		public int Tell()
		{
			// Positions above int.MaxValue do not fit the int returned to native code. The same
			// limit applies to Length in GetDataSize and to the result of Seek.
			return (int)this.m_baseStream.Position;
		}

		/// <summary>
		/// Releases the object - drops the references to the base stream and the native stream
		/// </summary>
		public void Release()
		{
			// This is registered as the native release callback. Zeroing m_pRIOStream here makes a
			// later Dispose skip RIOStream_Release, but the GCHandles are still freed only by
			// Dispose.
			m_baseStream = null;
			m_pRIOStream = IntPtr.Zero;
		}

		/// <summary>
		/// Implements HIORS GetDataSize function
		/// </summary>
		/// <returns>IOStream file size</returns>
		public int GetDataSize()
		{
			return (int)this.m_baseStream.Length;
		}

		/// <summary>
		/// Sets the size of the stream.
		/// </summary>
		/// <param name="size">Size to set</param>
		public void SetDataSize(int size)
		{
			this.m_baseStream.SetLength(size);
		}


		/// <summary>
		/// Implements HIORS Read function
		/// </summary>
		/// <param name="lpBuffer">Adress of the Buffer, where to read the data</param>
		/// <param name="iSize">size of the data to read</param>
		/// <returns>number of byte read</returns>
		public int Read(IntPtr lpBuffer, int iSize)
		{			
			// A new array is allocated on every call, sized to the request. Only readBytes are
			// copied, which may be fewer than iSize. A result of 0 means the base stream is at its
			// end.
			byte[] buffer = new byte[iSize];
			int readBytes = m_baseStream.Read(buffer, 0, iSize);
			Marshal.Copy(buffer, 0, lpBuffer, readBytes);
			buffer = null;
			return readBytes;
		}

		/// <summary>
		/// Implements HIORS Write function
		/// </summary>
		/// <param name="lpBuffer">Adress of the Buffer, from which to read the data and write to the m_stream</param>
		/// <param name="iSize">number of bytes to write</param>
		/// <returns>number of bytes written</returns>
		public int Write(IntPtr lpBuffer, int iSize)
		{			
			byte[] buffer = new byte[iSize];
			Marshal.Copy(lpBuffer, buffer, 0, iSize);
			// Stream.Write either writes every byte or throws, so iSize is reported as written.
			this.m_baseStream.Write(buffer, 0, iSize);
			return iSize;
		}

		/// <summary>
		/// Implements HIORS Seek function.
		/// Based on origin moves of the current IOStream position to offset
		/// </summary>
		/// <param name="offset">number of bytes to move</param>
		/// <param name="origin">specify to move in reference to the "Current" position,
		///  "Start" position or the "End" of m_stream
		/// </param>
		/// <returns>New position in the m_stream</returns>
		public int Seek(int offset, int origin)
		{
			// The result is -1 when the base stream cannot seek, and its position is left
			// unchanged.
			if(!this.BaseStream.CanSeek) 
				return -1;

			// origin takes the winbase.h values, and any unknown value seeks from the beginning.
			// For example, offset -10 with FILE_END on a 100-byte stream returns 90.
			switch(origin) 
			{
				case FILE_CURRENT:
					return (int)m_baseStream.Seek(offset, SeekOrigin.Current);
				case FILE_END:
					return (int)m_baseStream.Seek(offset, SeekOrigin.End);
				case FILE_BEGIN:
				default:
					return (int)m_baseStream.Seek(offset, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Implements HIORS IsEO function
		/// Checks, if the IOStream cursor is at the end of the IOStream
		/// </summary>
		/// <returns>0 if not at the end</returns>
		public int IsEOF()
		{
			// A position at or past Length gives 1, so an empty stream always reports end of
			// stream.
			if (m_baseStream.Position < m_baseStream.Length)
				return 0;
			return 1;
		}
	}
}
