/*
 * Checks the client model classes without a server. The api/Initializations JSON is deserialized
 * into CT_Application with its forms, items and actions. Workflow moves between steps and stops at
 * the first and last. BusinessItem properties are read and written by name. Clone on
 * ActionDescription and on Workflow copies deeply enough that edits to the copy leave the original
 * unchanged.
 */
using System.Linq;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using CylaLia.WebAPI.Model.UI.Workflows;
using Newtonsoft.Json;
using Xunit;

namespace CylaLia.Tests
{
    public class ModelTests
    {
        [Fact]
        public void DescriptionJsonGivesTheApplicationAndItsFirstFormsItems()
        {
            // The shape of api/Initializations, read as Program does.
            string json = @"[{""ClientTimeOutSecond"":30,""DateFormat"":""dd-MM-yyyy"",""DateSeparator"":""."",
                ""QuantityPrecisionFormat"":""{0:N2}"",""Initialization"":{""Images"":[{""Title"":""receive.png""}]},
                ""Forms"":[{""Startup"":true,""Title"":""WMS"",""Width"":240,""Height"":323,""Items"":[
                  {""Uid"":""btnReceive"",""Type"":7,""Left"":10,""Top"":20,""Width"":100,""Height"":60,""Enabled"":1,
                   ""BackgroundColor"":""255;255;255"",""Specyfic"":{""Title"":""Receive"",""KeyBinding"":""F1"",""DefaultImage"":""receive.png"",
                   ""Actions"":[{""Type"":""remote"",""Url"":""api/Workflows/Receive"",""Return"":""workflow"",""OnEvent"":""3"",
                     ""Parameters"":[{""Name"":""whs"",""Type"":""uri"",""Value"":""settings.defaultLplWhs""}]}]}},
                  {""Uid"":""btnQuit"",""Type"":7,""Specyfic"":{""Actions"":[{""Type"":""local"",""Url"":""application.quit""}]}}]}]}]";

            // The JSON is an array, so the application is its first element.
            var app = JsonConvert.DeserializeObject<CT_Application[]>(json)[0];

            Assert.Equal(30, app.ClientTimeOutSecond);
            Assert.Equal("receive.png", app.Initialization.Images[0].Title);
            var items = app.Forms[0].Items;
            Assert.Equal(new[] { "btnReceive", "btnQuit" }, items.Select(i => i.Uid).ToArray());
            // Type keeps the plain number from the JSON, 7 for both buttons here.
            Assert.Equal(7, items[0].Type);
            Assert.Equal("F1", items[0].Specyfic.KeyBinding);
            var action = items[0].Specyfic.Actions[0];
            Assert.Equal("api/Workflows/Receive", action.Url);
            Assert.Equal("uri", action.Parameters[0].Type);
            Assert.Equal("application.quit", items[1].Specyfic.Actions[0].Url);
        }

        [Fact]
        public void WorkflowNextBackAndRootMoveBetweenStepsAndStopAtTheEnds()
        {
            // Worked trace with three steps: Start, then two calls to Next reach index 2, the last
            // step, and a third Next leaves it there. Back returns the new position, 1 and then 0.
            var workflow = new Workflow() { Steps = new[] { new Step(), new Step(), new Step() } };
            workflow.Start();
            workflow.Next();
            workflow.Next();
            Assert.Equal(2, workflow.CurrentStep);
            workflow.Next();
            Assert.Equal(2, workflow.CurrentStep);

            Assert.Equal(1, workflow.Back());
            Assert.Equal(0, workflow.Back());
            // No step before the first: the position stays, which tells WorkflowsService to quit.
            Assert.Equal(0, workflow.Back());

            // From step 2, Root jumps straight to 0 and returns it; calling Root again at 0 still
            // gives 0.
            workflow.Next();
            workflow.Next();
            Assert.Equal(0, workflow.Root());
            Assert.Equal(0, workflow.Root());
        }

        [Fact]
        public void BusinessPropertiesReadAndWriteValuesByName()
        {
            // Whole numbers arrive as Int64; an Int property must unbox as int (WMSFormDetailsService).
            var item = JsonConvert.DeserializeObject<BusinessItem>(
                @"{""Header"":[{""Name"":""TransactionWMS"",""Value"":17,""DataType"":1},
                               {""Name"":""Quantity"",""Value"":""2,5"",""DataType"":2},
                               {""Name"":""ItemCode"",""Value"":""A-100"",""DataType"":3}]}");

            Assert.Equal(17, (int)item["TransactionWMS"]);
            // Lookup by name ignores case, so itemcode finds ItemCode.
            Assert.Equal("A-100", item["itemcode"]);
            // The text "2,5" reads back as 2.5 through GetValue.
            Assert.Equal(2.5, item.Header.GetValue<double>("Quantity"));
            // A missing name gives null through the indexer and the type's default, 0, through
            // GetValue.
            Assert.Null(item["Missing"]);
            Assert.Equal(0, item.Header.GetValue<int>("Missing"));

            item["ItemCode"] = "B-200";
            // Setting a known name replaces its value in place, while an unknown name adds a
            // property at the end. That is why the count goes from 3 to 4 and the last entry is
            // the new one.
            item["Attachment"] = "photo.jpg";
            Assert.Equal("B-200", item.Header.GetValue<string>("ITEMCODE"));
            Assert.Equal(4, item.Header.Count);
            Assert.Equal("photo.jpg", item.Header.Last().Value);
        }

        [Fact]
        public void CopiesOfActionsAndWorkflowsDoNotChangeTheOriginal()
        {
            // MainForm resolves parameter values on a clone of the stored action; WorkflowManager
            // hands out clones of a kept workflow with a new Guid in the header.
            var action = new ActionDescription() { Url = "api/x", Parameters = new[] { new ActionParameter() { Name = "a", Type = "uri", Value = "header.ItemCode" } } };
            // The copy has its own parameter objects, so setting a resolved value on it keeps the
            // stored expression in the original.
            var actionCopy = (ActionDescription)action.Clone();
            actionCopy.Parameters[0].Value = "A-100";
            Assert.Equal("header.ItemCode", action.Parameters[0].Value);

            var workflow = new Workflow() { Uid = "receive", DataBinding = new DataBinding() { Object = new BusinessItem() } };
            workflow.DataBinding.Object["Guid"] = "first";
            // The copy keeps Uid but holds its own BusinessItem, since changing the copy's Guid
            // leaves the original's value as "first".
            var workflowCopy = (Workflow)workflow.Clone();
            workflowCopy.DataBinding.Object.Header["Guid"] = "second";
            Assert.Equal("first", workflow.DataBinding.Object["Guid"]);
            Assert.Equal("receive", workflowCopy.Uid);
        }
    }
}
