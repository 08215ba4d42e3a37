using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// One row of the list: the values read from the data source, named by FieldNames, with the
    /// row's selection and templates. A template index of -1 follows the list's own.
    /// </summary>
    public class Row
    {
        private readonly AdvancedList _owner;
        private readonly Mapping _fieldNames;
        private readonly object[] _data;
        private bool _selected;
        private int _templateIndex = -1;
        private int _selectedTemplateIndex = -1;

        internal Row(AdvancedList owner, Mapping fieldNames, object[] data)
        {
            _owner = owner;
            _fieldNames = fieldNames;
            _data = data;
            Index = -1;
        }

        /// <summary>
        /// Place in the list's DataRows; -1 until the row has joined the list.
        /// </summary>
        public int Index { get; internal set; }

        public Mapping FieldNames
        {
            get { return _fieldNames; }
        }

        public int FieldCount
        {
            get { return _data.Length; }
        }

        public object this[int index]
        {
            get { return index >= 0 && index < _data.Length ? _data[index] : null; }
        }

        /// <summary>
        /// The value of the named field, or null when the row has no such field.
        /// </summary>
        public object this[string name]
        {
            get { return this[_fieldNames.IndexOf(name)]; }
        }

        /// <summary>
        /// The values as text; a null value gives an empty string.
        /// </summary>
        public string[] StringData
        {
            get
            {
                string[] result = new string[_data.Length];
                for (int i = 0; i < _data.Length; i++)
                {
                    result[i] = _data[i] != null ? _data[i].ToString() : string.Empty;
                }
                return result;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    Changed();
                }
            }
        }

        /// <summary>
        /// The template the row is drawn with while not selected.
        /// </summary>
        public int TemplateIndex
        {
            get { return _templateIndex >= 0 ? _templateIndex : _owner.TemplateIndex; }
            set
            {
                _templateIndex = value;
                Changed();
            }
        }

        /// <summary>
        /// The template the row is drawn with while selected.
        /// </summary>
        public int SelectedTemplateIndex
        {
            get { return _selectedTemplateIndex >= 0 ? _selectedTemplateIndex : _owner.SelectedTemplateIndex; }
            set
            {
                _selectedTemplateIndex = value;
                Changed();
            }
        }

        private void Changed()
        {
            // A row still being validated is not in the list yet.
            if (Index >= 0)
            {
                _owner.OnRowChanged();
            }
        }
    }

    /// <summary>
    /// The rows of a list in display order.
    /// </summary>
    public class RowCollection : IEnumerable<Row>
    {
        private readonly List<Row> _rows = new List<Row>();
        private readonly AdvancedList _owner;

        internal RowCollection(AdvancedList owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public Row this[int index]
        {
            get { return _rows[index]; }
        }

        public void Clear()
        {
            _rows.Clear();
            _owner.OnRowChanged();
        }

        internal void Add(Row row)
        {
            row.Index = _rows.Count;
            _rows.Add(row);
        }

        public IEnumerator<Row> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _rows.GetEnumerator();
        }
    }
}
