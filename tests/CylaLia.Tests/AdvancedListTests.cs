/*
 * Tests the list controls: a CTList fed by a LocalDataSource built from business item rows, a
 * CTList paging through a RemoteDataSource answered by a local HttpListener, and a plain
 * AdvancedList's selection modes and button cells. TapList and TapCTList expose the protected
 * mouse handlers so Tap can simulate a press and release at a point. The remote test puts a
 * ServerConnection into RootWorkItem under "Connection" for the data source to use and removes it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CylaLia.Connection;
using CylaLia.Controls;
using CylaLia.WebAPI.Client.Datasources;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using OpenNETCF.IoC;
using Renvaren.Controls.AdvancedList;
using Xunit;

namespace CylaLia.Tests
{
    public class AdvancedListTests
    {
        [Fact]
        public void CTListFedByLocalDataSourceShowsItemsAndReportsTappedValue()
        {
            var items = new SubBusinessItem { Properties = new SubBusinessItemContainers() };
            foreach (var code in new[] { "A1", "B2", "C3" })
            {
                var row = new BusinessProperties();
                row.Add(new BusinessProperty { Name = "ItemCode", Value = code });
                items.Properties.Add(new SubBusinessItemContainer { Properties = row });
            }
            var list = NewCTList("ItemCode");
            list.DataConnector = new LocalDataSource(items, new[] { "ItemCode" }, new string[0]);
            var values = new List<string>();
            list.SelectedValue += (s, e) => values.Add(list.Value);

            list.LoadData();
            // Rows are 20 pixels high, so y=30 falls in the second row, index 1, whose ItemCode is
            // "B2".
            list.Tap(new Point(50, 30));

            Assert.Equal(3, list.CTRowCount);
            Assert.Equal(new[] { "B2" }, values);
            Assert.Equal(1, list.SelectedRow.Index);
        }

        [Fact]
        public void CTListScrolledPastFirstPageReadsNextPageOfRemoteDataSource()
        {
            using (var server = new PagingServer(30, 10))
            {
                // Any earlier "Connection" is removed first so the data source talks to this
                // PagingServer; the finally block removes it again so later tests do not inherit
                // it.
                var old = RootWorkItem.Items.Get("Connection");
                if (old != null)
                    RootWorkItem.Items.Remove(old);
                var connection = new ServerConnection(server.Address);
                RootWorkItem.Items.Add(connection, "Connection");
                try
                {
                    var list = NewCTList("Code");
                    list.DataConnector = new CylaLia.Controls.Datasources.RemoteDataSource("api/items", new[] { "Code" }, new string[0], "Code");

                    list.LoadData();
                    // 30 rows in pages of 10: the first load reads only page 1.
                    Assert.Equal(10, list.CTRowCount);
                    Assert.Equal(new[] { "1" }, server.Pages);

                    // Scrolling 300 pixels puts row 15 (300 / 20) at the top, so the cell at y=1
                    // holds "I15"; the test expects pages 2 and 3 to have been asked for, in that
                    // order and once each.
                    list.ScrollPos = 300;
                    Assert.Equal(300, list.ScrollPos);
                    Assert.Equal(new[] { "1", "2", "3" }, server.Pages);
                    Assert.Equal("I15", list.GetCellAtPoint(new Point(50, 1)).DataRow["Code"]);
                }
                finally
                {
                    RootWorkItem.Items.Remove(connection);
                }
            }
        }

        [Fact]
        public void SelectionModesAndButtonCells()
        {
            var list = new TapList { Border = false, Size = new Size(200, 100) };
            var template = new RowTemplate { Height = 20 };
            template.CellTemplates.Add(new TextCell { Bounds = new Rectangle(0, 0, -1, -1) });
            // The button cell spans x 150 to 190 of each row, so a tap at x=160 hits it.
            template.CellTemplates.Add(new ButtonCell { Bounds = new Rectangle(150, 0, 40, 20), Name = "act" });
            list.TemplateIndex = list.Templates.Add(template);
            // Each row is a KeyValuePair, read back through its "Key" field; at 20 pixels per row,
            // y=10 is "a", y=30 is "b" and y=50 is "c".
            list.DataSource = new Dictionary<string, bool> { { "a", false }, { "b", true }, { "c", false } };
            var buttons = new List<string>();
            list.ButtonClick += (s, e) => buttons.Add(e.Cell.Name + e.RowIndex);

            list.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.SelectOnly;
            list.Tap(new Point(50, 10));
            // In SelectOnly a second tap on "a" keeps it selected, and the tap on "c" moves the
            // single selection there.
            list.Tap(new Point(50, 10));
            list.Tap(new Point(50, 50));
            Assert.Equal(new[] { "c" }, Keys(list.SelectedRows));

            list.SelectionMode = Renvaren.Controls.AdvancedList.SelectionMode.SelectDeselect;
            list.MultiSelect = true;
            // In SelectDeselect with MultiSelect, "a" is added, while the tap on the already
            // selected "c" removes it, leaving only "a".
            list.Tap(new Point(50, 10));
            list.Tap(new Point(50, 50));
            Assert.Equal(new[] { "a" }, Keys(list.SelectedRows));

            // A tap on row 1's button raises ButtonClick with cell "act" and row 1, and leaves the
            // selection unchanged.
            list.Tap(new Point(160, 30));
            Assert.Equal(new[] { "act1" }, buttons);
            Assert.Equal(new[] { "a" }, Keys(list.SelectedRows));
        }

        private static string[] Keys(Row[] rows)
        {
            return rows.Select(r => (string)r["Key"]).ToArray();
        }

        /// <summary>
        /// A CTList as the workflow views build it: one text column of 20 pixel rows, single select.
        /// </summary>
        private static TapCTList NewCTList(string column)
        {
            // GetOrCreate ensures a CT_Application is registered under "App:description" before
            // the list is built, reusing one if present.
            RootWorkItem.Items.GetOrCreate<CT_Application>("App:description");
            var list = new TapCTList { Size = new Size(200, 100), RowHeight = 20, ValueField = column, UseMultiSelect = false };
            list.Columns = new[] { new DisplayColumn { Alias = column, ColumnType = DisplayColumnType.Text, Visible = true, Bounds = "0,0,200,20" } };
            list.InitUI();
            return list;
        }

        private static void Tap(Control list, Action<MouseEventArgs> down, Action<MouseEventArgs> up, Point p)
        {
            // One left-button click with no wheel delta, handed to both handlers in turn.
            var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            down(e);
            up(e);
        }

        private class TapList : AdvancedList
        {
            public void Tap(Point p) { AdvancedListTests.Tap(this, OnMouseDown, OnMouseUp, p); }
        }

        private class TapCTList : CTList
        {
            public void Tap(Point p) { AdvancedListTests.Tap(this, OnMouseDown, OnMouseUp, p); }
        }

        /// <summary>
        /// Serves rows {"Code": "I0".."I(total-1)"} in pages, linking each page to the next in the
        /// X-Pagination header, and records the pages asked for.
        /// </summary>
        private class PagingServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly List<string> _pages = new List<string>();

            public PagingServer(int total, int pageSize)
            {
                Address = "http://127.0.0.1:" + ProgramHost.FreePort() + "/";
                _listener.Prefixes.Add(Address);
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose has closed the listener, which ends the
                        // serving loop.
                        try { context = _listener.GetContext(); }
                        catch (Exception) { return; }
                        // A request without a page query is served as page 1.
                        int page = int.Parse(context.Request.QueryString["page"] ?? "1");
                        lock (_pages) _pages.Add(page.ToString());
                        int first = (page - 1) * pageSize;
                        // For page 3 of 30 rows in pages of 10, first is 20 and Math.Min(10, 10)
                        // gives rows 20 to 29; Math.Min shortens a last page when total is not a
                        // multiple of pageSize.
                        var rows = Enumerable.Range(first, Math.Min(pageSize, total - first))
                            .Select(i => "{\"Header\":[{\"Name\":\"Code\",\"Value\":\"I" + i + "\"}]}");
                        // NextPageLink points to page + 1 while rows remain after this page, else
                        // null; for page 3, 20 + 10 < 30 fails, so it is null.
                        string next = first + pageSize < total ? "\"" + Address + "api/items?page=" + (page + 1) + "\"" : "null";
                        // TotalPages rounds up: (30 + 10 - 1) / 10 = 3.
                        context.Response.Headers.Add("X-Pagination", "{\"TotalCount\":" + total + ",\"TotalPages\":" + ((total + pageSize - 1) / pageSize)
                            + ",\"PrevPageLink\":null,\"NextPageLink\":" + next + "}");
                        byte[] body = Encoding.UTF8.GetBytes("[" + string.Join(",", rows) + "]");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Address { get; private set; }

            public string[] Pages
            {
                // The lock is needed because the listener thread adds pages while the test reads
                // them.
                get { lock (_pages) return _pages.ToArray(); }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
