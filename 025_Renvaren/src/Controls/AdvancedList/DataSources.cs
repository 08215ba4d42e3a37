/*
 * Two IDataSource implementations wrap a caller's collection and return DataSourceItem wrappers by
 * index. EnumerableDataSource reads forward through an enumerator in chunks via LoadDataChunk, so
 * Count grows as chunks load and AllDataLoaded turns true once a load hits the end of the source.
 * ListDataSource reports the list's full count at once and builds each wrapper lazily on its first
 * indexed read, keeping it in a cache padded with nulls. On disposal both dispose every cached
 * wrapper and set the cache to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// Cached rows are reachable only after LoadDataChunk has pulled them from the enumerator.
    /// </summary>
    public class EnumerableDataSource : Disposable, IDataSource
    {
        public EnumerableDataSource(IEnumerable dataSource)
        {
            AllDataLoaded = false;
            CachedData = new List<DataSourceItem>();
            // The enumerator is taken once here and the source is not enumerated again, so items
            // it yields are seen only through CachedData.
            Enumerator = dataSource.GetEnumerator();
        }

        protected IEnumerator Enumerator { get; set; }
		protected List<DataSourceItem> CachedData { get; private set; }

		/// <summary>
		/// Disposes the enumerator if it implements IDisposable, then every non-null cached item,
		/// and leaves both references null before the base runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IDisposable d = Enumerator as IDisposable;
				if (d != null)
				{
					d.Dispose();
				}
				Enumerator = null;

				if (CachedData != null)
				{
					CachedData.ForEach((item) =>
					{
						if (item != null)
						{
							((IDisposable)item).Dispose();
						}
					});
					CachedData.Clear();
					CachedData = null;
				}
			}

			base.Dispose(disposing);
		}

        #region IDataSource Members

        public int Count
        {
            get { return CachedData.Count; }
        }

        public bool AllDataLoaded { get; protected set; }

		public DataSourceItem this[int index]
		{
			get
			{
				// Out-of-range indexes return null instead of throwing, and only rows already
				// loaded count as in range.
				if (index < 0 || index >= CachedData.Count)
				{
					return null;
				}

				return CachedData[index];
			}
		}

        public virtual bool LoadDataChunk(int chunkSize)
        {
            bool itemsAdded = false;
            bool hasNext = false;
            // Reads up to chunkSize items; e.g. chunkSize 3 with two items left adds both, then
            // the third MoveNext returns false and the loop breaks.
            while (chunkSize-- > 0)
            {
                hasNext = Enumerator.MoveNext();
                if (hasNext)
                {
                    CachedData.Add(new DataSourceItem(Enumerator.Current));
                    itemsAdded = true;
                }
                else
                {
                    break;
                }
            }

            // hasNext holds the last MoveNext result, so a call that stops on the end of the
            // source marks all data loaded, while one that fills the whole chunk leaves it false
            // even if nothing follows.
            AllDataLoaded = !hasNext;
            return itemsAdded;
        }

        #endregion
    }

    /// <summary>
    /// The whole list is available up front, so AllDataLoaded is true from construction and Count
    /// is the list's own count.
    /// </summary>
    public class ListDataSource : Disposable, IDataSource
    {
        public ListDataSource(IList dataSource)
        {
            DataSource = dataSource;
            AllDataLoaded = true;
            CachedData = new List<DataSourceItem>();
        }

		protected IList DataSource { get; set; }
        protected List<DataSourceItem> CachedData { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataSource = null;
                if(CachedData != null)
                {
                    CachedData.ForEach((item) => 
                        {
                            if(item != null) 
                            { 
                                ((IDisposable)item).Dispose(); 
                            }
                        });
                    CachedData.Clear();
                    CachedData = null;
                }
            }

            base.Dispose(disposing);
        }

        #region IDataSource Members

        public int Count
        {
			get { return DataSource.Count; }
        }

        public bool AllDataLoaded { get; protected set; }

        public DataSourceItem this[int index]
        {
            get
            {
				IList dataSource = DataSource;
				List<DataSourceItem> cachedData = CachedData;

				if (index < 0 || index >= dataSource.Count)
				{
					return null;
				}

				// Pads the cache with nulls up to the requested index; e.g. a first read of index
				// 4 on an empty cache adds five null slots, 0 to 4, and then fills slot 4.
				if (index >= cachedData.Count)
				{
					for (int i = cachedData.Count; i <= index; i++)
					{
						cachedData.Add(null);
					}
				}

				DataSourceItem dsi = cachedData[index];
				// A null slot means no wrapper exists yet; one is built from the list's current
				// element and stored, so later reads of that index return the same instance.
				if (dsi == null)
				{
					dsi = new DataSourceItem(dataSource[index]);
					cachedData[index] = dsi;
				}

				return dsi;
            }
        }

        /// <summary>
        /// Nothing to load, since the indexer reaches every element directly.
        /// </summary>
        public bool LoadDataChunk(int chunkSize)
        {
            return false;
        }

        #endregion
    }
}
