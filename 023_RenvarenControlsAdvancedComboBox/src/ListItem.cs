using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// An item of the combo box: one value for an item added as an object, or the values of a row
    /// read from the data connector, named by its Mapping. Its text is its first value.
    /// </summary>
    public class ListItem
    {
        private readonly object[] _data;
        private readonly Mapping _mapping;
        private readonly string[] _stringData;

        internal ListItem(object[] data, Mapping mapping)
        {
            _data = data;
            _mapping = mapping;
            _stringData = new string[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                _stringData[i] = data[i] != null ? data[i].ToString() : string.Empty;
            }
        }

        /// <summary>
        /// The value of the named field, or null when the item has no such field.
        /// </summary>
        internal object this[string name]
        {
            get
            {
                int index = _mapping != null ? _mapping.IndexOf(name) : -1;
                return index >= 0 && index < _data.Length ? _data[index] : null;
            }
        }

        /// <summary>
        /// The values as text; a null value gives an empty string.
        /// </summary>
        public string[] StringData
        {
            get { return _stringData; }
        }

        /// <summary>
        /// The value of the member field, or the first value when the item has no such field.
        /// </summary>
        internal object GetValue(string member)
        {
            int index = _mapping != null && !string.IsNullOrEmpty(member) ? _mapping.IndexOf(member) : -1;
            if (index >= 0 && index < _data.Length)
            {
                return _data[index];
            }
            return _data.Length > 0 ? _data[0] : null;
        }

        public override string ToString()
        {
            return _stringData.Length > 0 ? _stringData[0] : string.Empty;
        }
    }

    /// <summary>
    /// The items of a combo box. Add takes a ListItem or any object, which becomes an item of one
    /// value; IndexOf finds an item or an item whose text equals the object's.
    /// </summary>
    public class ItemCollection : IEnumerable<ListItem>
    {
        private readonly List<ListItem> _items = new List<ListItem>();
        private readonly AdvancedComboBox _owner;

        internal ItemCollection(AdvancedComboBox owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ListItem this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(object item)
        {
            ListItem listItem = item as ListItem ?? new ListItem(new object[] { item }, null);
            _items.Add(listItem);
            _owner.Invalidate();
            return _items.Count - 1;
        }

        public void Clear()
        {
            _items.Clear();
            _owner.OnItemsCleared();
        }

        public int IndexOf(object item)
        {
            ListItem listItem = item as ListItem;
            string text = Convert.ToString(item);
            for (int i = 0; i < _items.Count; i++)
            {
                if (listItem != null ? _items[i] == listItem : item != null && _items[i].ToString() == text)
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator<ListItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
