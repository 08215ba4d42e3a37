// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow and Message of the .NET Compact Framework
// (a hidden window whose WndProc receives the messages native code sends to its Hwnd). Written from
// its callers, the device wrappers. Mono has no Win32 windows: the Hwnd is the address of a small
// native block whose first field is a function pointer that runs the window's WndProc, so a native
// stand-in handed the Hwnd can send it a message (stubs/native/MessageWindow.h).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// A window message.
    /// </summary>
    public struct Message
    {
        private IntPtr m_hwnd;
        private int m_msg;
        private IntPtr m_wparam;
        private IntPtr m_lparam;
        private IntPtr m_result;

        public IntPtr HWnd
        {
            get { return m_hwnd; }
            set { m_hwnd = value; }
        }

        public int Msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }

        public IntPtr WParam
        {
            get { return m_wparam; }
            set { m_wparam = value; }
        }

        public IntPtr LParam
        {
            get { return m_lparam; }
            set { m_lparam = value; }
        }

        public IntPtr Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            Message m = new Message();
            m.m_hwnd = hWnd;
            m.m_msg = msg;
            m.m_wparam = wparam;
            m.m_lparam = lparam;
            return m;
        }
    }

    /// <summary>
    /// A hidden window: messages sent to its Hwnd reach WndProc, on the thread that sends them.
    /// </summary>
    public class MessageWindow
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        // The one entry point every window's native block holds; kept alive for the life of the process.
        private static readonly WindowProc s_proc = Deliver;
        private static readonly IntPtr s_procPtr = Marshal.GetFunctionPointerForDelegate(s_proc);
        private static readonly Dictionary<IntPtr, MessageWindow> s_windows = new Dictionary<IntPtr, MessageWindow>();

        private readonly IntPtr m_hwnd;

        public MessageWindow()
        {
            m_hwnd = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(m_hwnd, s_procPtr);
            lock (s_windows)
            {
                s_windows.Add(m_hwnd, this);
            }
        }

        public IntPtr Hwnd
        {
            get { return m_hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        private static IntPtr Deliver(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            MessageWindow window;
            lock (s_windows)
            {
                // A message to a handle that is no window is dropped, as Windows drops it.
                if (!s_windows.TryGetValue(hwnd, out window))
                    return IntPtr.Zero;
            }
            Message m = Message.Create(hwnd, msg, wparam, lparam);
            window.WndProc(ref m);
            return m.Result;
        }
    }
}
