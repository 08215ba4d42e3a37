/*
 * Static stopwatch helper for benchmarking. Its public methods are marked Conditional("DEBUG"), so
 * calls to them are removed from builds without the DEBUG symbol. The shared Stopwatch is created
 * lazily on first use, and Reset discards it so that the next call starts a fresh one at zero.
 */
using System.Diagnostics;

namespace Renvaren.Controls.Tools
{
    /// <summary>
    /// Internal watch for benchmarking.
    /// </summary>
    internal class DebugWatch
    {
        [Conditional("DEBUG")]
        public static void Reset()
        {
            m_watch = null;
        }

        static Stopwatch m_watch;
        /// <summary>
        /// Creates the stopwatch on demand, so Start, Stop and Print never see null, even straight
        /// after Reset.
        /// </summary>
        private static void AssertValid()
        {
            if (m_watch == null)
            {
                m_watch = new Stopwatch();
            }
        }

        [Conditional("DEBUG")]
        public static void Start()
        {
            AssertValid();
            // Calling Start after Stop resumes the same Stopwatch, so elapsed time keeps
            // accumulating until Reset.
            m_watch.Start();
        }

        [Conditional("DEBUG")]
        public static void Stop()
        {
            AssertValid();
            m_watch.Stop();
        }

        [Conditional("DEBUG")]
        public static void Print(string prompt)
        {
            AssertValid();
        }
    }
}
