using System;

namespace Renvaren.Audio
{
	/// <summary>
	/// allows to alter the gain or volume of the audio data. All that needs to be done for this filter to work properly is to specify the level in the filter seetings.
	/// </summary>
	public class GainFilter : AudioFilter
	{
		private const int AFM_GAIN_SETLEVEL = 17;
		private int m_level;

		/// <summary>
		/// Creates a new instance of the filter.
		/// </summary>
		public GainFilter()
		{
			IntPtr ptr = IntPtr.Zero;
			Imports.AudioFilter.CreateGainFilter(ref ptr);
			IAudioFilter = ptr;
			// m_level starts at 0, so assigning 50 passes the change check and reaches the native
			// filter.
			Level = 50;
		}

		/// <summary>
		/// Gets or sets the gain level applied to the audio data.
		/// </summary>
		public int Level
		{
			get
			{
				return m_level;
			}
			set
			{
				// Repeated values skip the native call; a negative level reaches it as a large
				// uint.
				if (m_level != value)
				{
					m_level = value;
					// send the new level to the native interface
					Renvaren.Audio.Imports.AudioFilter.IAudioFilter_SendMessage(IAudioFilter, AFM_GAIN_SETLEVEL, (uint)m_level, 0);
				}
			}
		}
	}
}
