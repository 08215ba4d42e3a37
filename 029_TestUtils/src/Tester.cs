/*
 * Measures elapsed milliseconds between StartTimer and StopTimer through one static tick count
 * shared by all callers.
 */
namespace TestUtils
{
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;

    class Tester
    {
        /// <summary>
        /// Calls are dropped at compile time unless DEBUG is defined, so m_relaTime then keeps its
        /// previous value.
        /// </summary>
        [Conditional("DEBUG")]
        public static void StartTimer()
        {
            m_relaTime = Environment.TickCount;
        }

        public static string StopTimer()
        {
            // Elapsed time is current ticks minus the start, e.g. 5250 minus 5000 gives "250 ms".
            return (Environment.TickCount - m_relaTime).ToString() + " ms";
        }

        static int m_relaTime;
    }
}
