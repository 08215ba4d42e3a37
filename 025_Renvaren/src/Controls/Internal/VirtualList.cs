/*
 * Two read-only list adapters. VirtualList reports a fixed count and makes items only when they
 * are indexed. It keeps them in a short most-recently-used chain and refills a reused node through
 * a callback whenever it takes a new index. InnerList shows another list shifted by a movable
 * offset, padding both ends with null slots and raising change events when the offset moves. In
 * both, every IList member that would change contents throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Renvaren.Controls.Internal
{
	/// <summary>
	/// Items are chained through T's Next, with m_root as the most recently returned item and each
	/// Next older.
	/// </summary>
	public class VirtualList<T> : System.Collections.IList where T : IVirtualItem<T>, new()
	{
		Action<T> m_updateItem;
		T m_root;
		int m_cacheSize;

		public VirtualList(int virtualCount, int cacheSize, Action<T> updateItem)
		{
			m_updateItem = updateItem;
			this.Count = virtualCount;
			m_cacheSize = cacheSize;
		}

		private T CreateNew()
		{
			T item = new T();
			item.VirtualIndex = -1;
			return item;
		}

		/// <summary>
		/// Brings the requested item to the front of the chain. It checks the root, then up to
		/// m_cacheSize nodes after it. On a miss it allocates while the chain is short; otherwise
		/// it unlinks and reuses the node just past that limit, so the chain stops growing at
		/// m_cacheSize + 2 nodes. A reused node keeps its old VirtualIndex, and a new one has -1,
		/// which tells GetItem to refill it.
		/// </summary>
		private T GetItemFromCache(int virtualIndex)
		{
			if (m_root == null)
			{
				m_root = CreateNew();
				return m_root;
			}

			if (m_root.VirtualIndex == virtualIndex)
			{
				return m_root;
			}

			int count = 0;
			T prev = m_root;
			T it = prev.Next;

			while (it != null && count < m_cacheSize)
			{
				if (it.VirtualIndex == virtualIndex)
				{
					break;
				}
				count++;
				prev = it;
				it = it.Next;
			}

			if (it == null)
			{
				it = CreateNew();
			}

			prev.Next = it.Next;

			it.Next = m_root;

			m_root = it;

			return it;
		}

		public void UpdateCache()
		{
			for (T it = m_root; it != null; it = it.Next)
			{
				m_updateItem(it);
			}
		}

		/// <summary>
		/// The callback runs only when the item's index changes, so repeated reads of one index
		/// return the same instance without refilling it.
		/// </summary>
		private T GetItem(int virtualIndex)
		{
			T item = GetItemFromCache(virtualIndex);

			if (item.VirtualIndex != virtualIndex)
			{
				item.VirtualIndex = virtualIndex;
				m_updateItem(item);
			}

			return item;
		}

		#region IList Members

		public int Add(object value)
		{
			throw new System.NotSupportedException();
		}

		public void Clear()
		{
			throw new System.NotSupportedException();
		}

		public bool Contains(object value)
		{
			return false;
		}

		/// <summary>
		/// Only items still in the chain are searched, by reference, and the index each was last
		/// filled for is returned; Contains always answers false.
		/// </summary>
		public int IndexOf(object value)
		{
			for (T it = m_root; it != null; it = it.Next)
			{
				if (object.ReferenceEquals(it, value))
				{
					return it.VirtualIndex;
				}
			}
			return -1;
		}

		public void Insert(int index, object value)
		{
			throw new System.NotSupportedException();
		}

		public bool IsFixedSize
		{
			get { return true; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public void Remove(object value)
		{
			throw new System.NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new System.NotSupportedException();
		}

		public object this[int index]
		{
			get
			{
				return GetItem(index);
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}
		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			throw new System.NotSupportedException();
		}

		public int Count
		{
			get;
			private set;
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Each step goes through the indexer, so with a small cache an item yielded earlier can be
		/// refilled for a later index mid-enumeration.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			for (int i = 0; i < this.Count; i++)
			{
				yield return this[i];
			}
		}

		#endregion
	}

	/// <summary>
	/// Index i maps to i - Start in the wrapped list, and positions before Start or past the
	/// wrapped items read as null. Count is the wrapped count plus the leading and trailing
	/// padding.
	/// </summary>
	internal class InnerList : System.Collections.IList, System.Collections.Specialized.INotifyCollectionChanged
	{
		System.Collections.IList m_innerList;
		int m_start;
		int m_end;

		public InnerList(System.Collections.IList wrap, int start, int end)
		{
			m_innerList = wrap;
			m_start = start;
			m_end = end;
		}

		public System.Collections.IList Wrap
		{
			get
			{
				return m_innerList;
			}
		}

		public int Start
		{
			get
			{
				return m_start;
			}
			set
			{
				// Both paddings take the new value before events are raised, so handlers already
				// see the new Count.
				int old = m_start;
				m_start = value;
				m_end = value;
				this.OnCollectionChanged(value - old);
			}
		}

		#region IList Members

		public int Add(object value)
		{
			throw new System.NotSupportedException();
		}

		public void Clear()
		{
			throw new System.NotSupportedException();
		}

		public bool Contains(object value)
		{
			throw new System.NotSupportedException();
		}

		public int IndexOf(object value)
		{
			if (value == null)
			{
				return -1;
			}
			int index = m_innerList.IndexOf(value);
			if (index >= 0)
			{
				index += m_start;
			}
			return index;
		}

		public void Insert(int index, object value)
		{
			throw new System.NotSupportedException();
		}

		public bool IsFixedSize
		{
			get { return true; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public void Remove(object value)
		{
			throw new System.NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new System.NotSupportedException();
		}

		public object this[int index]
		{
			get
			{
				index -= m_start;
				if (index >= 0 && index < m_innerList.Count)
				{
					return m_innerList[index];
				}
				else
				{
					return null;
				}
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}
		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			throw new System.NotSupportedException();
		}

		public int Count
		{
			get { return m_innerList.Count + m_start + m_end; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			throw new System.NotSupportedException();
		}

		#endregion

		#region INotifyCollectionChanged Members

		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// A change of n raises n Add or Remove events at the front and n more after the wrapped
		/// items, all with null items. Example: with 3 wrapped items, moving Start from 0 to 2
		/// raises Add at 0 and 1 and then at 5 and 6, taking Count from 3 to 7. Moving back raises
		/// Remove at 0 and 1, then twice at 3.
		/// </summary>
		protected void OnCollectionChanged(int added)
		{
			if (CollectionChanged != null)
			{
				var innerCount = m_innerList.Count;

				if (added < 0)
				{
					for (int i = 0; i < -added; i++)
						CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, null, i));

					for (int i = 0; i < -added; i++)
						CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, null, m_start + innerCount));
				}
				else
				{
					for (int i = 0; i < added; i++)
						CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, null, i));

					for (int i = 0; i < added; i++)
						CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, null, added + i + innerCount));
				}
			}
		}
		#endregion
	}
}
