using System;
using System.Collections;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// A source the combo box reads item by item: Open, then MoveNext and Current until MoveNext
    /// returns false, then Close. Current holds one value per Mapping name.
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
    /// The field names of an item, in the order of its values: the list's Mapping, under the name the
    /// combo box's sources use.
    /// </summary>
    public class Mapping : Renvaren.Controls.AdvancedList.Mapping
    {
        public Mapping(string[] names)
            : base(names)
        {
        }
    }
}
