/*
 * Describes filter choices: each FilterItem holds a name, a label, a list of label/value option
 * pairs and the index of the selected pair, and a FilterGroup collects items and finds them by
 * position or name. The selected members read the pair at SelectedIndex and fall back to an empty
 * string or null when the index is out of range or there is no list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renvaren.Controls.AdvancedList
{
	public class FilterItem
	{
        List<KeyValuePair<string, object>> m_values;

        public FilterItem(string name, string label, List<KeyValuePair<string, object>> values)
		{
            Name = name;
            Label = label;
            Values = values;
		}

        public FilterItem(string name, string label)
            : this(name, label, new List<KeyValuePair<string, object>>())
        {
        }

		public string Name { get; set; }
		public string Label { get; set; }
        public int SelectedIndex { get; set; }
        public int ScrollPos { get; set; }

		public string SelectedText
		{
			get 
			{ 
				int idx = SelectedIndex;
				return Values != null && idx >= 0 && idx < Values.Count ? Values[idx].Key.Trim() : String.Empty; 
			}
		}

		public object SelectedValue
		{
			get 
			{ 
				int idx = SelectedIndex;
				return Values != null && idx >= 0 && idx < Values.Count ? Values[idx].Value : null; 
			}
		}

        /// <summary>
        /// Replacing the list resets the selection to the first entry, even when the new list is
        /// empty or null.
        /// </summary>
        public List<KeyValuePair<string, object>> Values
        {
            get { return m_values; }
            set
            {
                m_values = value;
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Appends to the current list, so it throws if Values was set to null.
        /// </summary>
        public void AddOption(string label, object value)
        {
            m_values.Add(new KeyValuePair<string, object>(label, value));
        }

        /// <summary>
        /// Takes alternating label and value arguments, e.g. AddOptions("All", null, "Open", 1)
        /// adds two options; an odd count is rejected before anything is added, and a non-string
        /// label throws InvalidCastException.
        /// </summary>
        public void AddOptions(params object[] optionPairs)
        {
            if (optionPairs == null)
            {
                throw new ArgumentNullException("optionPairs");
            }
            if (optionPairs.Length % 2 != 0)
            {
                throw new ArgumentException("Count must be even.", "optionPairs");
            }

            int i = 0;
            while (i < optionPairs.Length)
            {
                string label = (string)optionPairs[i++];
                object value = optionPairs[i++];
                AddOption(label, value);
            }
        }
    }

	public class FilterGroup
	{
		public FilterGroup()
		{
			Filters = new List<FilterItem>();
		}

		public FilterItem this[int index]
		{
			get { return Filters[index]; }
		}

		public FilterItem this[string name]
		{
			// First throws InvalidOperationException when no filter has that name; with duplicate
			// names the earliest one wins.
			get { return Filters.First(f => f.Name == name); }
		}

		public List<FilterItem> Filters { get; private set; }
	}
}
