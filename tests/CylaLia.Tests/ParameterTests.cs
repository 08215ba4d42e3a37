using System.Linq;
using CylaLia.Controls;
using CylaLia.Tools.Config;
using CylaLia.WebAPI.Client.Actions;
using CylaLia.WebAPI.Client.Presenters;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.Placeholders;
using CylaLia.WebAPI.Model.UI.AppDescription;
using Newtonsoft.Json;
using Xunit;
using NumericUpDown = Renvaren.Controls.NumericUpDown.NumericUpDown;

namespace CylaLia.Tests
{
    /// <summary>
    /// How an action's parameter values are taken from the workflows, the screen and the settings, how
    /// a condition reads the values it compares, and how a custom binding sets a control's properties.
    /// </summary>
    public class ParameterTests : WorkflowHost
    {
        /// <summary>
        /// The value is a path such as workflow.X, header.X, control.Name.Property, settings.Key or
        /// sequence.uid, or plain text, which the first test expects to come back unchanged.
        /// </summary>
        static ActionParameter P(string type, string name, string value)
        {
            return new ActionParameter() { Type = type, Name = name, Value = value };
        }

        /// <summary>
        /// Single throws if the name is missing or appears twice, so a parameter that processing
        /// dropped or repeated fails the test here rather than giving a wrong value.
        /// </summary>
        static string Value(ActionDescription action, string name)
        {
            return action.Parameters.Single(p => p.Name == name).Value;
        }

        /// <summary>Opens pick list 5001 from the picking list and its line A100 to pick 12.</summary>
        void OnAPickLine(System.Action job)
        {
            OnMainMenu(main =>
            {
                // Written before the workflow opens, so settings.PrinterName reads P2 in every
                // test that asks for it.
                new ConfigReader().SetValue("PrinterName", "P2");
                ImageButtons(main).Single(b => b.Name == "btnPicking").PerformClick();
                // Row 0 of the order list, then row 0 of its lines, are the pick list and the line
                // A100 that the assertions expect.
                Tap(Find<CTList>("lstOrders"), 0);
                Tap(Find<CTList>("lstLines"), 0);
                Press("btnNext");
                // The quantity that control.numPick.Value must read back as the string 12.
                Find<NumericUpDown>("numPick").Value = 12;
                // Runs while the pick line is still on screen, before OnMainMenu's callback
                // returns.
                job();
            });
        }

        [Fact]
        public void ParametersTakeTheirValuesFromTheWorkflowsTheScreenAndTheSettings()
        {
            OnAPickLine(() =>
            {
                var action = new ActionDescription()
                {
                    Type = "remote",
                    Parameters = new[]
                    {
                        P("uri", "item", "workflow.ItemCode"),
                        P("uri", "id", "workflow.uid"),
                        P("uri", "open", "header.OpenQty"),
                        P("uri", "none", "header.Nothing"),
                        P("uri", "parent", "workflow:[{Parent}].uid"),
                        P("uri", "qty", "control.numPick.Value"),
                        P("uri", "printer", "settings.PrinterName"),
                        P("uri", "stack", "sequence.uid"),
                        P("uri", "text", "as written"),
                    },
                };

                // Replaces the values in action.Parameters, which the asserts below read by name.
                PresenterTools.ProcessActionParameters(this, action);

                Assert.Equal("A100", Value(action, "item"));
                // workflow.uid reads the workflow on top (pickorder); workflow:[{Parent}].uid
                // reaches the one below it (picking).
                Assert.Equal("pickorder", Value(action, "id"));
                Assert.Equal("250", Value(action, "open"));
                // A header field the item lacks resolves to the empty string, not to its own path.
                Assert.Equal("", Value(action, "none"));
                Assert.Equal("picking", Value(action, "parent"));
                Assert.Equal("12", Value(action, "qty"));
                Assert.Equal("P2", Value(action, "printer"));
                // Each opening of a pick list has a workflow Uid of its own.
                Assert.Matches("^picking,pickorder[0-9a-f]{32}$", Value(action, "stack"));
                Assert.Equal("as written", Value(action, "text"));
            });
        }

        [Fact]
        public void SeveralContentParametersTravelAsOnePlaceholderOfBusinessItems()
        {
            OnAPickLine(() =>
            {
                var action = new ActionDescription()
                {
                    Type = "remote",
                    Parameters = new[]
                    {
                        P("uri", "printer", "settings.PrinterName"),
                        P("content", "1", "workflow.object"),
                        P("content", "2", "workflow:[{Parent}].object"),
                        P("jsonContent", "Copies", "3"),
                        P("jsonContent", "Note", "3"),
                        P("jsonContent", "Weight", "40000"),
                    },
                };
                // Index 4 is Note: naming string as its output type keeps its 3 from being sent as
                // an Int, as the last assert shows.
                action.Parameters[4].OutputType = "string";

                PresenterTools.ProcessActionParameters(this, action);

                // The two content parameters leave the list and one parameter named terefere is
                // added at the end; the uri and jsonContent parameters keep their order.
                Assert.Equal(new[] { "printer", "Copies", "Note", "Weight", "terefere" }, action.Parameters.Select(p => p.Name));
                Assert.Equal("P2", Value(action, "printer"));
                // terefere holds a JSON BusinessItemPlaceholder: one item per content parameter,
                // in their order, then a third item with an empty WorkflowID whose header carries
                // the jsonContent values.
                var sent = JsonConvert.DeserializeObject<BusinessItemPlaceholder>(Value(action, "terefere"));
                Assert.Equal(new[] { "pickorder", "picking", "" }, sent.BusinessItems.Select(b => b.WorkflowID));
                // The first item is the pick list's own object, so its header has the line's
                // ItemCode.
                Assert.Equal("A100", sent.BusinessItems[0].Header.GetValue<string>("ItemCode"));
                // The type comes from the value (3 is a number) unless the parameter names one.
                Assert.Equal(new[] { "Copies Int 3", "Note String 3", "Weight Int 40000" }, sent.BusinessItems[2].Header.Select(h => h.Name + " " + h.DataType + " " + h.Value));
            });
        }

        [Fact]
        public void OnTheMainMenuOnlyTheSettingsAndTheEmptySequenceHaveValues()
        {
            OnMainMenu(main =>
            {
                // Set before processing, because settings are the only paths expected to resolve
                // on this screen.
                new ConfigReader().SetValue("PrinterName", "P2");
                var action = new ActionDescription()
                {
                    Type = "remote",
                    Parameters = new[]
                    {
                        P("uri", "printer", "settings.PrinterName"),
                        P("uri", "stack", "sequence.uid"),
                        P("uri", "item", "workflow.ItemCode"),
                        P("uri", "qty", "header.Quantity"),
                        P("uri", "parent", "workflow:[{Parent}].uid"),
                    },
                };

                // As a main menu button does before its action.
                PresenterTools.ProcessActionParameters(main, action);

                // The empty stack gives sequence.uid as empty. The workflow, header and parent
                // paths stay as written rather than becoming empty as they do on a pick line.
                Assert.Equal(new[] { "P2", "", "workflow.ItemCode", "header.Quantity", "workflow:[{Parent}].uid" }, action.Parameters.Select(p => p.Value));
            });
        }

        [Fact]
        public void ACustomBindingSetsControlPropertiesFromTheHeader()
        {
            var item = new BusinessItem();
            item.Header["CardName"] = "Builders Depot";
            item.Header["LineSelected"] = true;
            item.Header["Closed"] = false;
            var button = new System.Windows.Forms.Button();

            // A header name, "!" before a boolean one, an expression of them, a literal.
            NewWebAPIClients.Factory.ControlFactory.SetCustomBindingForControl(new Item()
            {
                CustomPropertyBinding = "Text=CardName;Enabled=!LineSelected;TabStop=LineSelected and Closed;Width=120",
            }, item, button);

            // Text takes the header string, Enabled the negation of true, TabStop true and false
            // giving false, and Width the literal 120.
            Assert.Equal(new object[] { "Builders Depot", false, false, 120 }, new object[] { button.Text, button.Enabled, button.TabStop, button.Width });
        }

        [Fact]
        public void AConditionComparesUserFieldsAndSettingsAndChecksEmptyFieldsJoinedByOr()
        {
            new ConfigReader().SetValue("PrinterName", "P2");
            var item = new BusinessItem();
            item.Header["ItemCode"] = "A100";
            item.Header["BinCode"] = "";
            item.UserFields.Add(new BusinessProperty() { Name = "Lot", Value = "L7" });
            System.Func<Condition, bool> when = condition => ConditionAction.ToDoLoad(item, new ActionDescription() { Type = "local", Condition = condition });

            // A user field missing from the item reads as "null"; a field the header lacks is a parameter path.
            Assert.True(when(new Condition() { CompareValue = true, Field = "UserFields.Lot,UserFields.Batch,settings.PrinterName", Value = "l7,null,P2" }));
            // Fields and values pair up by position. P1 differs from the setting P2, so the
            // condition fails although Lot matches; the case above shows that l7 matches L7
            // regardless of case.
            Assert.False(when(new Condition() { CompareValue = true, Field = "UserFields.Lot,settings.PrinterName", Value = "L7,P1" }));
            // More values than fields: the missing ones do not match.
            Assert.False(when(new Condition() { CompareValue = true, Field = "ItemCode", Value = "A100,01" }));
            // OR: one field as expected is enough.
            Assert.True(when(new Condition() { Empty = true, CompareType = "OR", Field = "ItemCode,BinCode", Value = "true,true" }));
            // Changing only ItemCode's expected value from true to false makes the result false.
            // So in the case above the match came from ItemCode alone, and the empty BinCode does
            // not meet true.
            Assert.False(when(new Condition() { Empty = true, CompareType = "OR", Field = "ItemCode,BinCode", Value = "false,true" }));
        }
    }
}
