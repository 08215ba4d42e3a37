using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CylaLia.Tools.CF
{
    /// <summary>
    /// The soft input panel (on-screen keyboard) and the window message queue of the terminal.
    /// </summary>
    public class Windows
    {
        [Flags]
        public enum SIPFlags : uint
        {
            SIPF_OFF = 0x0,
            SIPF_ON = 0x1,
            Hide = SIPF_OFF,
            Show = SIPF_ON,
            Visible = SIPF_ON,
            /// <summary>
            /// SIPF_LOCKED: the panel stays as the program sets it.
            /// </summary>
            Manual = 0x4
        }

        [DllImport("coredll.dll", EntryPoint = "SipShowIM")]
        private static extern bool SipShowIMNative(uint dwFlag);

        private static readonly Windows _manager = new Windows();

        public static Windows Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Shows (SIPF_ON bit set) or hides the soft input panel.
        /// </summary>
        public static bool SipShowIM(SIPFlags flags)
        {
            return SipShowIMNative((uint)flags);
        }

        /// <summary>
        /// Drops the mouse clicks that wait in the message queue, so taps made during a long operation
        /// do not press the controls shown after it.
        /// </summary>
        public void ClearMouseClickQueue()
        {
            var filter = new MouseClickFilter();
            Application.AddMessageFilter(filter);
            try
            {
                Application.DoEvents();
            }
            finally
            {
                Application.RemoveMessageFilter(filter);
            }
        }

        private class MouseClickFilter : IMessageFilter
        {
            private const int WM_LBUTTONDOWN = 0x201;
            private const int WM_MBUTTONDBLCLK = 0x209;

            public bool PreFilterMessage(ref Message m)
            {
                return m.Msg >= WM_LBUTTONDOWN && m.Msg <= WM_MBUTTONDBLCLK;
            }
        }
    }
}
