using System;
using System.Collections;

namespace Renvaren.Audio
{
	/// <summary>
	/// Collection with sound filters, that are part of the player or recorder.
	/// The filters are chained in the order of the collection.
	/// </summary>
	public class AudioFilterCollection : CollectionBase
	{
		#region Constructor
		internal AudioFilterCollection()
		{
		}
		#endregion

		/// <summary>
		/// Adds the filter to the end of the collection.
		/// </summary>
		/// <param name="filter">Filter to add</param>
		/// <returns>index of the added filter</returns>
		public int Add(AudioFilter filter)
		{
			if (filter == null)
				throw new ArgumentNullException("Filter can't be null.");
			// A filter in any collection, this one included, has Parent set, so adding the same
			// filter twice throws.
			if (filter.Parent != null)
				throw new ArgumentException("Filter can't be in more collections");
			return List.Add(filter);
		}

		/// <summary>
		/// Inserts the filter at the given index.
		/// </summary>
		public void Insert(int index, AudioFilter filter)
		{
			// A null filter passes this check, and CollectionBase validation then rejects it with
			// ArgumentNullException.
			if (filter != null && filter.Parent != null)
				throw new ArgumentException("Filter can't be in more collections");
			List.Insert(index, filter);
		}

		/// <summary>
		/// Removes the filter from the collection.
		/// </summary>
		public void Remove(AudioFilter filter)
		{
			List.Remove(filter);
		}

		/// <summary>
		/// Checks, if the filter is in the collection.
		/// </summary>
		public bool Contains(AudioFilter filter)
		{
			return List.Contains(filter);
		}

		/// <summary>
		/// Returns the index of the filter in the collection.
		/// </summary>
		public int IndexOf(AudioFilter filter)
		{
			return List.IndexOf(filter);
		}

		/// <summary>
		/// Gets or sets the filter at the given index.
		/// </summary>
		public AudioFilter this[int index]
		{
			get
			{
				return (AudioFilter)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		/// <summary>
		/// Builds the chain of filters and returns the first one.
		/// </summary>
		/// <returns>native pointer of the first filter or IntPtr.Zero if empty</returns>
		internal IntPtr GetFirstFilter()
		{
			// The chain is rebuilt on every call because insert, remove and set only detach the
			// filter they touch. The neighbouring filters keep their old links until the next
			// rebuild.
			BuilChain();
			if (Count > 0)
				return this[0].IAudioFilter;
			return IntPtr.Zero;
		}

		/// <summary>
		/// Links each filter to the next one, the last one has no source.
		/// </summary>
		private void BuilChain()
		{
			// Each filter takes the next one as its source. For example, filters A, B and C give A
			// the source B and B the source C, leave C with none, and A is returned.
			if (Count > 0)
			{
				for (int i = 0; i < Count - 1; i++)
					Imports.AudioFilter.IAudioFilter_SetSrc(this[i].IAudioFilter, this[i + 1].IAudioFilter);
				Imports.AudioFilter.IAudioFilter_SetSrc(this[Count - 1].IAudioFilter, IntPtr.Zero);
			}
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((AudioFilter)value).Parent = this;
			// A newly inserted filter starts detached, and it is linked by the next chain build.
			Imports.AudioFilter.IAudioFilter_SetSrc(((AudioFilter)value).IAudioFilter, IntPtr.Zero);
			base.OnInsertComplete(index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((AudioFilter)value).Parent = null;
			Imports.AudioFilter.IAudioFilter_SetSrc(((AudioFilter)value).IAudioFilter, IntPtr.Zero);
			base.OnRemoveComplete(index, value);
		}

		protected override void OnClear()
		{
			// This runs before the list is emptied, while the filters can still be enumerated to
			// clear their Parent and source.
			foreach (AudioFilter filter in this)
			{
				filter.Parent = null;
				Imports.AudioFilter.IAudioFilter_SetSrc(filter.IAudioFilter, IntPtr.Zero);
			}
			base.OnClear();
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			AudioFilter oldFilter = (AudioFilter)oldValue;
			AudioFilter newFilter = (AudioFilter)newValue;
			// CollectionBase has already stored the new value, and throwing here makes it restore
			// the old one. A filter set into its own slot also throws, because its Parent is
			// already this collection.
			if (newFilter.Parent != null)
				throw new ArgumentException("Filter can't be in more collections");
			oldFilter.Parent = null;
			newFilter.Parent = this;
			Imports.AudioFilter.IAudioFilter_SetSrc(oldFilter.IAudioFilter, IntPtr.Zero);
			Imports.AudioFilter.IAudioFilter_SetSrc(newFilter.IAudioFilter, IntPtr.Zero);
			base.OnSetComplete(index, oldValue, newValue);
		}
	}
}
