using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Wrap text cache.
	/// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="code is not analyzed correctly and reports an false positive")]
	public static class WrapTextCache
	{
		/// <summary>
		/// WrapTextCache capacity configuration.
		/// If capacity changed cache is invalidated. Cache contains no more than <see cref="WrapTextCache.CacheCapacity"/> items.
		/// </summary>
		public static int CacheCapacity
		{
			get { return m_cacheCapacity; }
			set
			{
				// Setting a different capacity discards every entry. Setting the same value keeps
				// the cache.
				if (m_cacheCapacity != value)
				{
					m_cacheCapacity = value;
					WrapTextCache.ClearCache();
				}
			}
		}

		/// <summary>
		/// Clear the cach content. Cache standard use case is using them whole optimization time and destroy at end of optimization run
		/// </summary>
		public static void ClearCache()
		{
			if (m_WrapTextCache != null) m_WrapTextCache.Clear();
			// The table is dropped, and the next Cache read creates a new, empty one.
			m_WrapTextCache = null;
		}


		internal static Hashtable Cache
		{
			get
			{
				if (m_WrapTextCache == null)
					m_WrapTextCache = new Hashtable();
				return m_WrapTextCache;
			}
		}
		internal static object GetHashKey(string text)
		{
			// Null uses the same key as the empty string. The key is only the boxed hash code, not
			// the text.
			text = text ?? string.Empty;
			return text.GetHashCode();
		}

		private static int m_cacheCapacity = 256;
		private static Hashtable m_WrapTextCache = null;
	}
}
