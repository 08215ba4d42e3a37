using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvaren.Controls.AdvancedList
{
    /// <summary>
    /// A source the list reads row by row: Open, then MoveNext and Current until MoveNext returns
    /// false, then Close. Current holds one value per Mapping name.
    /// </summary>
    public interface IDataConnector : IDisposable
    {
        bool Open();
        void Close();
        bool MoveNext();
        IList Current { get; }
        bool IsOpen { get; }
        Mapping Mapping { get; }
    }

    /// <summary>
    /// The field names of a row, in the order of its values. Names are matched ignoring case.
    /// </summary>
    public class Mapping
    {
        private string[] _names;

        public Mapping(string[] names)
        {
            _names = names != null ? (string[])names.Clone() : new string[0];
        }

        /// <summary>
        /// Appends fields after the existing ones.
        /// </summary>
        public void AddColumns(params string[] names)
        {
            List<string> all = new List<string>(_names);
            all.AddRange(names);
            _names = all.ToArray();
        }

        public int FieldCount
        {
            get { return _names.Length; }
        }

        public string[] Names
        {
            get { return _names; }
        }

        public string this[int index]
        {
            get { return _names[index]; }
        }

        /// <summary>
        /// Place of the field, or -1 when there is none of that name.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < _names.Length; i++)
            {
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
