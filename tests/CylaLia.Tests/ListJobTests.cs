using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CylaLia.Controls;
using CylaLia.Controls.Controls;
using CylaLia.Controls.Forms;
using CylaLia.Tools.Common.Tools;
using CylaLia.Tools.Config;
using CylaLia.WebAPI.Client.Datasources;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using NewWebAPIClients.Actions;
using OpenNETCF.IoC;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// Lists and combos: the remote pick lists filtered by the text typed over them, a tapped row
    /// handing its data to the step's action, the companies to choose from, and the data sources'
    /// filtering and paging.
    /// </summary>
    public class ListJobTests : WorkflowHost
    {
        [Fact]
        public void PickingFiltersThePickListsByTheTypedTextAndATappedRowOpensItsList()
        {
            List<string> all = null, filtered = null;
            string opened = null, screen = null;
            OnMainMenu(main =>
            {
                Press("btnPicking");
                var orders = Find<CTList>("lstOrders");
                all = Column(orders, "DocNum");
                Find<CTTextBox2>("tbFilter").Text = "gard";
                filtered = Column(orders, "CardName");
                Find<CTTextBox2>("tbFilter").Text = "";
                Tap(orders, 2);
                opened = Convert.ToString(RootWorkItem.Services.Get<WorkflowsService>().Workflow.DataBinding.Object.Header["DocNum"]);
                screen = Screen.Name;
            });

            Assert.Equal(new[] { "5001", "5002", "5003" }, all);
            Assert.Equal(new[] { "Home and Garden" }, filtered);
            Assert.Equal("5003", opened);
            Assert.Equal("pickLines", screen);
        }

        [Fact]
        public void TheCompanyButtonOfTheSignInListsTheUsersCompaniesAndKeepsTheChosenOne()
        {
            // Before the first description comes, the picker would register a bare one.
            RootWorkItem.Items.Add(new CT_Application { WidthFactor = 1, HeightFactor = 1 }, "App:description");
            using (new KeptCompany())
            using (var form = new LoginForm())
            {
                form.FormType = LoginFormType.Master;
                List<string> offered = null;
                string shown = null;
                Drive(() => form.ShowDialog(), () =>
                {
                    if (!form.Visible)
                        return false;
                    var boxes = AllControls(form).OfType<CTTextBox>().ToList();
                    boxes.Single(b => b.PasswordChar == '\0').Text = "anna";
                    boxes.Single(b => b.PasswordChar == '*').Text = "anna123";
                    using (Answer<FormComboPickerList>(picker =>
                    {
                        CTList list = AllControls(picker).OfType<CTList>().Single();
                        offered = Column(list, "CompanyName");
                        Tap(list, 1);
                        return true;
                    }))
                        // The company button sits above the accept button, on the left.
                        ImageButtons(form).OrderBy(b => b.Left).ThenBy(b => b.Top).First().PerformClick();
                    shown = string.Join(" ", AllControls(form).Select(c => c.Text).Where(t => t.Contains("Demo")));
                    form.Close();
                    return true;
                });

                Assert.Equal(new[] { "Demo Warehouse Ltd", "Demo Warehouse Ltd (test)" }, offered);
                Assert.Equal("Demo Warehouse Ltd (test)", shown);
                Assert.Equal("DEMO_TEST", new ConfigReader().ReadValue("databaseName"));
                Assert.Equal("WMSSRV01", CompanyManager.Manager.ServerName);
            }
        }

        /// <summary>
        /// The remote list source reads on from page to page by the server's next link, sending
        /// the typed text (one term per filter field) with every page.
        /// </summary>
        [Fact]
        public void TheRemoteListReadsEveryPageWithTheFilterOnEach()
        {
            OpenSession();
            var source = new RemoteDataSource("api/Lists/bins?pageSize=2", new[] { "BinCode", "BinName" }, new[] { "BinCode", "BinName" }, "BinCode");

            Assert.Equal(7, Read(source, "BinCode").Count);
            source.QueryParams["BinCode"] = "aisle";
            source.QueryParams["BinName"] = "aisle";
            Assert.Equal(new[] { "01-A-01", "01-A-02", "01-B-01", "01-B-02", "01-C-01", "02-A-01" }, Read(source, "BinCode"));
        }

        /// <summary>
        /// The combo's source joins its filter terms with "or" and reads on from page to page as
        /// the list's does.
        /// </summary>
        [Fact]
        public void TheComboReadsItsColumnsFilteredOverEveryPage()
        {
            OpenSession();
            var source = new AcbRemoteDataSource("api/Lists/items?pageSize=1", new[] { "ItemCode", "ItemName" }, new[] { "ItemName" });
            source.QueryParams["ItemName"] = "wire";
            source.QueryParams["ItemCode"] = "D4";

            var rows = new List<string>();
            Assert.True(source.Open());
            while (source.MoveNext())
                rows.Add(string.Join("|", source.Current.Cast<object>()));

            Assert.Equal(new[] { "C300|Copper wire 2.5 mm", "D400|Pallet wrap film" }, rows);
        }

        /// <summary>
        /// A local list keeps the rows where any of the filtered fields holds the text, in any
        /// case; a field without a value is no match.
        /// </summary>
        [Fact]
        public void TheLocalListKeepsTheRowsWhoseFilteredFieldsHoldTheText()
        {
            var lines = new SubBusinessItem { Id = "Lines", Properties = new SubBusinessItemContainers() };
            foreach (var line in new[] { new[] { "A100", "Screw" }, new[] { "B200", null }, new[] { "C300", "Copper SCREW cap" } })
            {
                var row = new BusinessProperties();
                row.Add(new BusinessProperty { Name = "ItemCode", Value = line[0] });
                row.Add(new BusinessProperty { Name = "ItemName", Value = line[1] });
                lines.Properties.Add(new SubBusinessItemContainer { Properties = row });
            }
            var source = new LocalDataSource(lines, new[] { "ItemCode", "ItemName" }, new[] { "ItemCode", "ItemName" });
            source.QueryParams["ItemName"] = "screw";

            var codes = new List<string>();
            source.Open();
            while (source.MoveNext())
                codes.Add((string)source.Current[0]);

            Assert.Equal(new[] { "A100", "C300" }, codes);
        }

        static void OpenSession()
        {
            var identity = new CylaLia.Connection.ServerConnection().Identify(false, "dev1", "term01\\wms", "anna", "anna123", "");
            RootWorkItem.Services.Add(new CylaLia.Connection.ConnectionToken(identity.Token));
        }

        static List<string> Read(RemoteDataSource source, string field)
        {
            int index = source.Mapping.Names.ToList().IndexOf(field);
            var values = new List<string>();
            Assert.True(source.Open());
            while (source.MoveNext())
                values.Add(Convert.ToString(source.Current[index]));
            return values;
        }
    }
}
