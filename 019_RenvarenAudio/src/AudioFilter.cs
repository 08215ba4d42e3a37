using System;

using Renvaren.Audio.Imports;
using AudioFilterIF = Renvaren.Audio.Imports.AudioFilter;

namespace Renvaren.Audio
{
    /// <summary>
    /// Provides a base class for CF SpeakEasy audio filter classes.
    /// </summary>
    public class AudioFilter : IDisposable
    {
        /// <summary>
        /// Holds the native filter interface pointer. IntPtr.Zero means nothing is owned, and
        /// Dispose releases the pointer at most once.
        /// </summary>
        private IntPtr m_IAudioFilter;
        private AudioFilterCollection m_parentCollection;

        private bool m_bDisposed;

        #region ctor and dtor

        /// <summary>
        /// Instantiates a new instance of the AudioFilter class.
        /// </summary>
        internal AudioFilter()
        {
            // The constructor is internal, so only subclasses in this library set the pointer,
            // through the IAudioFilter property.
            m_IAudioFilter = IntPtr.Zero;

            m_parentCollection = null;

            m_bDisposed = false;
        }

        /// <summary>
        /// Releases resources before the AudioFilter is reclaimed by garbage collection.
        /// </summary>
        ~AudioFilter()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by the AudioFilter.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the AudioFilter.
        /// </summary>
        /// <param name="disposing">true to releases all resources used by the AudioFilter; false to releases only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes Dispose idempotent, so an explicit Dispose followed by the finalizer
            // never releases the pointer twice.
            if (!m_bDisposed)
            {
                if (m_IAudioFilter != IntPtr.Zero)
                {
                    AudioFilterIF.IAudioFilter_Release(m_IAudioFilter);
                }

                // Cleared even when it was already zero, so later reads of IAudioFilter never see
                // a stale pointer.
                m_IAudioFilter = IntPtr.Zero;

                m_bDisposed = true;
            }
        }

        /// <summary> Utility function that can be used to determine whether this instance has been disposed</summary>
        protected bool IsDisposed
        {
            get { return m_bDisposed; }
        }

        #endregion

        #region IAudioFilter Implementation

        /// <summary>
        /// Gets or sets unmanaged representation of the IAudioFilter interface.
        /// </summary>
        /// <value>The unmanaged representation of the IAudioFilter interface.</value>
        internal IntPtr IAudioFilter
        {
            get
            {
                return m_IAudioFilter;
            }
            set
            {
                m_IAudioFilter = value;
            }
        }

        /// <summary>
        /// Gets or sets audio filter's parent collection.
        /// </summary>
        /// <value>The audio filter's parent collection.</value>
        public AudioFilterCollection Parent
        {
            get
            {
                return m_parentCollection;
            }
            internal set
            {
                // Only library code sets the parent. Application code can read it but cannot move
                // a filter between collections.
                m_parentCollection = value;
            }
        }
        #endregion
    }
}
