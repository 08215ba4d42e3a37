/*
 * Tests combo boxes fed either from an IDataConnector or with plain text items. They check that
 * choosing an item raises SelectedValueChanged with the ValueMember field, that setting
 * SelectedValue on a delayed-load combo reads on through the connector until the row turns up, and
 * that text items are found and read back by their text.
 */
using System.Collections;
using System.Collections.Generic;
using CylaLia.Controls;
using Renvaren.Controls.AdvancedComboBox;
using Xunit;

namespace CylaLia.Tests
{
    public class AdvancedComboBoxTests
    {
        [Fact]
        public void CTComboChosenItemRaisesSelectedValueChangedWithValueMember()
        {
            var combo = new CTCombo { ValueMember = "Code", DelayLoad = false, DataConnector = new TestConnector(5) };
            var values = new List<string>();
            combo.SelectedValueChanged += (s, e) => values.Add(combo.Value);

            combo.LoadData();
            // Row index 2 is the third row the connector yields, with Code "C2", so exactly one
            // change event with that value is expected.
            combo.ChooseItem(2);

            Assert.Equal(5, combo.Items.Count);
            Assert.Equal(new[] { "C2" }, values);
            // The row holds "Name3", so the test expects HasValue to match it regardless of case.
            Assert.True(combo.HasValue("name3"));
        }

        [Fact]
        public void SettingSelectedValueReadsOnFromDelayedConnector()
        {
            var combo = new AdvancedComboBox { ValueMember = "Code", DelayLoad = true, DataConnector = new TestConnector(100) };
            combo.LoadData();
            int loaded = combo.Items.Count;

            combo.SelectedValue = "c40";
            // With DelayLoad, LoadData must have read fewer than 40 of the 100 rows, yet the
            // lower-case "c40" still lands on index 40.
            Assert.True(loaded < 40);
            Assert.Equal(40, combo.SelectedIndex);

            // A value no row holds clears the selection rather than keeping the old one.
            combo.SelectedValue = "none";
            Assert.Equal(-1, combo.SelectedIndex);
            Assert.Null(combo.SelectedItem);
        }

        [Fact]
        public void ItemsAddedAsTextAreFoundAndReadByText()
        {
            var combo = new AdvancedComboBox();
            combo.Items.Add("None");
            combo.Items.Add("Even");

            combo.SelectedIndex = combo.Items.IndexOf("Even");

            Assert.Equal("Even", combo.SelectedItem.ToString());
            // For an item added as text, the selected value is the text itself.
            Assert.Equal("Even", combo.SelectedValue);
            Assert.Equal(-1, combo.Items.IndexOf("Odd"));
        }

        /// <summary>
        /// Items with fields Code "C0".."C(n-1)" and Name "Name0"...
        /// </summary>
        private class TestConnector : IDataConnector
        {
            private readonly int _count;
            /// <summary>
            /// Starting at -1 makes the first MoveNext yield row 0; Open resets it so a reopened
            /// connector starts over.
            /// </summary>
            private int _index = -1;

            public TestConnector(int count)
            {
                _count = count;
            }

            public bool Open() { _index = -1; IsOpen = true; return true; }
            public void Close() { IsOpen = false; }
            public bool MoveNext() { return ++_index < _count; }
            public IList Current { get { return new object[] { "C" + _index, "Name" + _index }; } }
            public bool IsOpen { get; private set; }
            public Mapping Mapping { get { return new Mapping(new[] { "Code", "Name" }); } }
            public void Dispose() { }
        }
    }
}
