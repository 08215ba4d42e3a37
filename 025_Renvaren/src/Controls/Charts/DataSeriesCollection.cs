/*
 * Keeps an ordered list of chart series and turns each add, insert, remove, replace and whole-list
 * assignment into a Changed event. Series that join through Add, Insert or the indexer get
 * OnItemChanged hooked to their own Changed event, so an edit inside a series also surfaces here
 * with the collection as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.Controls.Charts
{
	/// <summary>
	/// Raises Changed on add, insert, remove and replace, and relays Changed from every series
	/// added through Add, Insert or the indexer.
	/// </summary>
	public class DataSeriesCollection : IEnumerable<DataSeries>
	{
		List<DataSeries> _Series;
		public IEnumerator<DataSeries> GetEnumerator()
		{
			return _Series.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _Series.GetEnumerator();
		}
		public int Count
		{
			get { return _Series.Count; }
		}


		public DataSeriesCollection()
		{
			_Series = new List<DataSeries>();
		}
		public IList<DataSeries> DataSeries
		{
			set
			{
				// The list passed in is copied, so later edits to the caller's list do not reach
				// this collection.
				_Series = new List<DataSeries>(value);
				OnChanged(EventArgs.Empty);
			}
		}

		public event EventHandler Changed;
		void OnChanged(EventArgs args)
		{
			if (Changed != null)
			{
				Changed(this, args);
			}
		}


		public void Add(DataSeries item)
		{
			_Series.Add(item);
			// The new item sits at the end, so its index is Count - 1; for example, it is 2 after
			// a third Add.
			OnItemInserted(item, this.Count - 1);
		}
		public void Insert(int index, DataSeries item)
		{
			_Series.Insert(index, item);
			OnItemInserted(item, index);
		}
		void OnItemInserted(DataSeries item, int index)
		{
			item.Changed += OnItemChanged;
			OnChanged(EventArgs.Empty);
		}

		void OnItemChanged(object sender, EventArgs args)
		{
			// The series' own event args pass through unchanged, but the sender becomes this
			// collection.
			OnChanged(args);
		}

		public bool Remove(DataSeries item)
		{
			if (_Series.Remove(item))
			{
				// Unhooking and the Changed event happen only when the item was in the list; a
				// failed remove raises nothing.
				item.Changed -= OnItemChanged;
				OnChanged(EventArgs.Empty);
				return true;
			}
			return false;			
		}

		public DataSeries this[int index]
		{
			get
			{
				return _Series[index];
			}
			set
			{
				// The old series must be unhooked before it is overwritten, because afterwards
				// this slot no longer refers to it.
				_Series[index].Changed -= OnItemChanged;
				_Series[index] = value;
				value.Changed += OnItemChanged;
				OnChanged(EventArgs.Empty);
			}
		}
	}
}
