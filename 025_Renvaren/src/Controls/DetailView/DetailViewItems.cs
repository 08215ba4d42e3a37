/*
 * Keeps the ordered list of detail items for a view and raises Changed for each addition, removal
 * and group change. Insertions and replacements attach each item to the owning DetailView and
 * subscribe to its visibility. Removals and clears detach it, and a clear also disposes it unless
 * it is retained. An optional Groups array of group sizes splits the list into consecutive runs
 * and is kept in step with inserts and removals. UpdateGroupItemFlags rebuilds the visible-item
 * list and the group start and end flags after each change.
 */
using Android.Runtime;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.Controls.DetailView
{
	public class DetailViewItems: System.Collections.CollectionBase
	{
        internal DetailViewItems()
        {
            Name = string.Empty;
        }

		public int Add(DetailItem value) { return List.Add(value); }

		public int IndexOf(DetailItem value) { return List.IndexOf(value); }

		public void Insert(int index, DetailItem value) { List.Insert(index, value); return; }

		public void Remove(DetailItem value) { List.Remove(value); return; }
		
		public void RemoveAt(int index) { List.RemoveAt(index); return; }

		public bool Contains(DetailItem value) { return List.Contains(value); }

        protected override void OnInsert(int index, object value) { CheckType(value); }
        /// <summary>
        /// The new item is attached and announced before the group sizes change. The group is found
        /// by running totals: with groups [2,3], an insert at index 1 falls in group 0, giving
        /// [3,3]. An insert at or past the grouped total leaves the sizes alone, so the item joins
        /// the trailing ungrouped run.
        /// </summary>
        protected override void OnInsertComplete(int index, object value)
        {
            DetailItem it = (DetailItem)value;
            it.SetParent(this.Parent);
            it.VisibilityChanged += OnItemVisibilityChanged;

            OnChanged(value, DetailViewEventArgsType.ItemAdd);
            base.OnInsertComplete(index, value);

            if (_groups != null && _groups.Length > 0)
            {
                int z = 0;
                int gri = -1;
                for (int i = 0; i < _groups.Length; i++)
                {
                    z += _groups[i];
                    if (gri == -1 && index < z)
                        gri = i;
                }
                if (Count > z && gri != -1)
                    _groups[gri]++;
            }
            UpdateGroupItemFlags();
        }

		protected override void OnRemove(int index, object value) { CheckType(value); }
        /// <summary>
        /// Shrinks only the group holding the removed position: with [2,3], removing index 3 gives
        /// [2,2]; a position past the groups changes no size. Changed fires before the item is
        /// detached.
        /// </summary>
        protected override void OnRemoveComplete(int index, object value)
        {
            if (_groups != null && _groups.Length > 0)
            {
                int z = 0;
                for (int i = 0; i < _groups.Length; i++)
                {
                    z += _groups[i];
                    if (index < z)
                    {
                        _groups[i]--;
                        break;
                    }
                }
            }
            UpdateGroupItemFlags();

            base.OnRemoveComplete(index, value);
            OnChanged(value, DetailViewEventArgsType.ItemRemove);
            DetailItem it = (DetailItem)value;
            it.SetParent(null);
            it.VisibilityChanged -= OnItemVisibilityChanged;
        }

		protected override void OnSet(int index, object oldValue, object newValue) { CheckType(newValue); }
        /// <summary>
        /// A replacement is announced as a removal of the old item followed by an addition of the
        /// new one; group sizes stay as they are because the count does not change.
        /// </summary>
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            OnChanged(oldValue, DetailViewEventArgsType.ItemRemove);
            DetailItem it = (DetailItem)oldValue;
            it.SetParent(null);
            it.VisibilityChanged -= OnItemVisibilityChanged;

            base.OnSetComplete(index, oldValue, newValue);

            it = (DetailItem)newValue;
            it.SetParent(this.Parent);
            it.VisibilityChanged += OnItemVisibilityChanged;
            OnChanged(newValue, DetailViewEventArgsType.ItemAdd);
            UpdateGroupItemFlags();
        }

        /// <summary>
        /// Each item is announced as removed and detached, and disposed unless the All setter
        /// listed it in _retained. Group sizes are kept.
        /// </summary>
        protected override void OnClear()
        {
            foreach (DetailItem it in List)
            {
                OnChanged(it, DetailViewEventArgsType.ItemRemove);
                it.SetParent(null);
                it.VisibilityChanged -= OnItemVisibilityChanged;
                if (_retained == null || System.Array.IndexOf(_retained, it) < 0)
                    it.Dispose();
            }
            _visibleItems.Clear();
            base.OnClear();
        }

        private DetailItem[] _retained = null;

        protected override void OnClearComplete()
        {
            base.OnClearComplete();
        }

		protected override void OnValidate(object value) { CheckType(value); }
		/// <summary>
		/// Called from validation, insert, remove and set; null also fails this test, so null items
		/// are rejected with ArgumentException.
		/// </summary>
		private void CheckType(object value)
		{
			if (!(typeof(DetailItem).IsInstanceOfType(value))) 
			    throw new System.ArgumentException("Value must be of type DetailItem.");
		}

        private void OnChanged(object sender, DetailViewEventArgsType type)
        {
            DetailViewEventHandler handler = Changed;
            if (handler != null)
                handler(sender, type);
        }

        public DetailItem[] All
        {
            // Returns a new array, so changing it does not alter the collection.
            get
            {
                DetailItem[] ret = new DetailItem[Count];
                List.CopyTo(ret, 0);
                return ret;
            }
            set
            {
                // Clear runs OnClear, which disposes the old items that are not in the new array.
                // Items that are in it are kept alive and added back.
                _retained = value;
                try
                {
                    List.Clear();
                }
                finally
                {
                    _retained = null;
                }
                foreach (DetailItem it in value)
                    Add(it);
            }
        }

        /// <summary>
        /// Out-of-range reads return null and out-of-range writes are ignored instead of throwing.
        /// </summary>
        public DetailItem this[int index]
        {
            get { return index >= 0 && index < Count ? ((DetailItem)InnerList[index]) : null; }
            set { if (index >= 0 && index < Count) List[index] = value; }
        }
        /// <summary>
        /// Matches the first item with the given Name; the setter replaces that item and does
        /// nothing when no name matches.
        /// </summary>
        public DetailItem this[string name]
        {
            get
            {
                IList list = List;
                foreach (DetailItem it in list)
                    if (it.Name == name)
                        return it;
                return null;
            }
            set
            {
                int idx = 0;
                IList list = List;
                foreach (DetailItem it in list)
                {
                    if (it.Name == name)
                    {
                        list[idx] = value;
                        break;
                    }
                    idx++;
                }
            }
        }

        public string Name { get; set; }
        internal DetailView Parent { get; set; }


        private int[] _groups = null;
        internal int[] Groups
        {
            get { return _groups; }
            // The array is copied, so later edits to the caller's array do not move group
            // boundaries.
            set
            {
                if (_groups != null)
                    _groups = null;
                if (value != null)
                    _groups = (int[])value.Clone();

                UpdateGroupItemFlags();
                OnChanged(null, DetailViewEventArgsType.Groups);
            }
        }

        private List<DetailItem> _visibleItems = new List<DetailItem>();

        /// <summary>
        /// Positions here count only visible items, as rebuilt by UpdateGroupItemFlags.
        /// </summary>
        internal int IndexOfVisibleItem(DetailItem value) { return _visibleItems.IndexOf(value); }
        internal int VisibleItemsCount { get { return _visibleItems.Count; } }
        internal DetailItem VisibleItemAt(int position) { return _visibleItems[position]; }

        private void OnItemVisibilityChanged(object sender, System.EventArgs e)
        {
            UpdateGroupItemFlags();
        }

        /// <summary>
        /// ng is the index where the current group ends; the while loop steps past empty groups,
        /// and flags are set only on visible items. With groups [2,3] and item 1 hidden, item 0 is
        /// both start and end, item 2 starts the second group and item 4 ends it. Items past the
        /// last group form one more group that runs to count.
        /// </summary>
        private void UpdateGroupItemFlags()
        {
            _visibleItems.Clear();
            int count = Count;
            if (count == 0)
                return;

            int gri = 0;
            int ng = _groups == null || _groups.Length == 0 ? count : _groups[0];
            DetailItem prev = null;
            for (int i = 0; i < count; i++)
            {
                while (i == ng)
                {
                    if (prev != null) prev.IsGroupEnd = true;
                    prev = null;
                    gri++;
                    if (gri < _groups.Length)
                        ng += _groups[gri];
                    else
                        ng = count;
                }
                DetailItem it = this[i];
                if (it.Visible)
                {
                    _visibleItems.Add(it);
                    it.IsGroupStart = prev == null;
                    it.IsGroupEnd = false;
                    prev = it;
                }
            }
            if (prev != null) prev.IsGroupEnd = true;
        }

        internal event DetailViewEventHandler Changed;
    }
}
