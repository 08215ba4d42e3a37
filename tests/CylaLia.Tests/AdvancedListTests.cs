using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CylaLia.WebAPI.Client.Datasources;
using CylaLia.WebAPI.Model.BusinessItem;
using Renvaren.Controls.AdvancedList;
using Xunit;

namespace CylaLia.Tests
{
    public class AdvancedListTests
    {
        [Fact]
        public void LocalDataSourceRowsLoadAndTappedRowIsSelected()
        {
            var items = new SubBusinessItem { Properties = new SubBusinessItemContainers() };
            foreach (var code in new[] { "A1", "B2", "C3" })
            {
                var row = new BusinessProperties();
                row.Add(new BusinessProperty { Name = "ItemCode", Value = code });
                items.Properties.Add(new SubBusinessItemContainer { Properties = row });
            }
            var list = NewList();
            list.DataConnector = new LocalDataSource(items, new[] { "ItemCode" }, new string[0]);
            var selected = new List<int>();
            list.RowSelect += (s, e) => selected.Add(e.RowIndex);

            list.LoadData();
            list.Tap(new Point(50, 30));

            Assert.Equal(3, list.DataRows.Count);
            Assert.Equal(new[] { 1 }, selected);
            Assert.Equal("B2", list.SelectedRow["ItemCode"]);
            Assert.Equal(1, list.SelectedRow.Index);
        }

        [Fact]
        public void ScrollingPastLoadedRowsReadsNextRowsFromConnector()
        {
            var list = NewList();
            var connector = new TestConnector(100);
            list.DelayLoad = true;
            list.ExpectedRows = 100;
            list.DataConnector = connector;

            list.LoadData();
            int loaded = list.DataRows.Count;
            list.ScrollPos = 1000;

            Assert.True(loaded < 20);
            Assert.Equal(1000, list.ScrollPos);
            Assert.True(list.DataRows.Count >= 55);
            Assert.Equal("Item50", list.GetCellAtPoint(new Point(50, 1)).DataRow["Name"]);
            Assert.True(connector.IsOpen);
        }

        [Fact]
        public void SelectionModesAndButtonCells()
        {
            var list = NewList();
            list.Templates[0].CellTemplates.Add(new ButtonCell { Bounds = new Rectangle(150, 0, 40, 20), Name = "act" });
            list.DataSource = new Dictionary<string, bool> { { "a", false }, { "b", true }, { "c", false } };
            var buttons = new List<string>();
            list.ButtonClick += (s, e) => buttons.Add(e.Cell.Name + e.RowIndex);

            Assert.Equal("a", list.DataRows[0]["Key"]);
            list.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.SelectOnly;
            list.Tap(new Point(50, 10));
            list.Tap(new Point(50, 10));
            list.Tap(new Point(50, 50));
            Assert.Equal(new[] { "c" }, Keys(list.SelectedRows));

            list.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.SelectDeselect;
            list.MultiSelect = true;
            list.Tap(new Point(50, 10));
            list.Tap(new Point(50, 50));
            Assert.Equal(new[] { "a" }, Keys(list.SelectedRows));

            list.Tap(new Point(160, 30));
            Assert.Equal(new[] { "act1" }, buttons);
            Assert.Equal(new[] { "a" }, Keys(list.SelectedRows));
        }

        private static string[] Keys(Row[] rows)
        {
            return System.Array.ConvertAll(rows, r => (string)r["Key"]);
        }

        private static TapList NewList()
        {
            var list = new TapList { Border = false, Size = new Size(200, 100) };
            var template = new RowTemplate { Height = 20 };
            template.CellTemplates.Add(new TextCell { Bounds = new Rectangle(0, 0, -1, -1) });
            list.TemplateIndex = list.Templates.Add(template);
            return list;
        }

        private class TapList : AdvancedList
        {
            public void Tap(Point p)
            {
                var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        /// <summary>
        /// Rows "Item0".."ItemN-1" with fields Id and Name.
        /// </summary>
        private class TestConnector : IDataConnector
        {
            private readonly int _count;
            private int _index = -1;

            public TestConnector(int count)
            {
                _count = count;
            }

            public bool Open() { _index = -1; IsOpen = true; return true; }
            public void Close() { IsOpen = false; }
            public bool MoveNext() { return ++_index < _count; }
            public IList Current { get { return new object[] { _index, "Item" + _index }; } }
            public bool IsOpen { get; private set; }
            public Mapping Mapping { get { return new Mapping(new[] { "Id", "Name" }); } }
            public void Dispose() { }
        }
    }
}
