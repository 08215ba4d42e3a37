using System.Linq;
using System.Windows.Forms;
using CylaLia.Controls;
using CylaLia.Controls.Forms;
using CylaLia.WebAPI.Model.UI.AppDescription;
using NewWebAPIClients.Actions;
using OpenNETCF.IoC;
using Xunit;
using NumericUpDown = Renvaren.Controls.NumericUpDown.NumericUpDown;

namespace CylaLia.Tests
{
    /// <summary>
    /// What the program does with each kind of server reply when a step's actions run, or a
    /// workflow loads, and what ends a step's list of actions.
    /// </summary>
    public class ResponseKindTests : WorkflowHost
    {
        static void CancelSignIn(LoginForm form)
        {
            ImageButtons(form).OrderByDescending(b => b.Left).ThenByDescending(b => b.Top).First().PerformClick();
        }

        static CylaLia.WebAPI.Model.UI.Workflows.Workflow Workflow
        {
            get { return RootWorkItem.Services.Get<WorkflowsService>().Workflow; }
        }

        [Fact]
        public void QuestionsAreAnsweredBeforeAWorkflowLoadsOrAReceiptIsPosted()
        {
            OnMainMenu(main =>
            {
                var receipt = ImageButtons(main).Single(b => b.Name == "btnReceipt");
                // A workflow the server does not have: its answer is shown as the error.
                RootWorkItem.Services.Get<ActionsService>().HandleAction(new ActionDescription() { Type = "remote", Url = "api/Workflows/inventory", Parameters = new ActionParameter[0] });
                Assert.Equal("WMSStart", Screen.Name);

                receipt.PerformClick();
                Find<Control>("tbScan").Text = "A100";
                Press("btnFind");
                Press("btnQuit");
                // The server keeps the receipt begun and asks about it: no, nothing starts; yes, it goes on.
                Choice = text => text.StartsWith("You have") ? 1 : 0;
                receipt.PerformClick();
                Assert.Equal("WMSStart", Screen.Name);
                Choice = text => 0;
                receipt.PerformClick();
                Assert.Equal("A100", Find<Control>("lblItemCode").Text);

                ToTheSignStep(11);
                // Declined, the receipt is not posted and the quit after it does not run.
                Choice = text => text.StartsWith("Receiving") ? 1 : 0;
                Press("btnPost");
                Assert.Equal("receiptSign", Screen.Name);
                // Accepted, but the responsible person does not sign in: the same.
                Choice = text => 0;
                using (Answer<LoginForm>(CancelSignIn))
                    Press("btnPost");
                Assert.Equal("receiptSign", Screen.Name);
            });

            Assert.Equal(new[]
            {
                "Error No workflow inventory",
                "You have an unfinished receipt of item A100. Continue it?",
                "You have an unfinished receipt of item A100. Continue it?",
                "Receiving 1100 PCS exceeds the 1000 PCS open on purchase orders. Accept the over-receipt?",
                "Receiving 1100 PCS exceeds the 1000 PCS open on purchase orders. Accept the over-receipt?",
            }, _messages);
        }

        [Fact]
        public void ACancelledChoiceOrInputFormSendsNothing()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnPicking").PerformClick();
                Tap(Find<CTList>("lstOrders"), 0);
                Tap(Find<CTList>("lstLines"), 0);
                Press("btnNext");
                Find<NumericUpDown>("numPick").Value = 100;

                // No bin chosen: no pick, and no going back after it.
                Choice = text => text.StartsWith("Pick ") ? -1 : 0;
                Press("btnConfirm");
                Assert.Equal("pickLine", Screen.Name);
                Press("btnMore");
                using (Answer<InputForm>(f => ImageButtons(f).OrderByDescending(b => b.Left).First().PerformClick()))
                    Press("ttShort");
                Assert.Equal("A100", Find<Control>("lblItemCode").Text);

                Press("btnBack");
                Assert.Equal("0 of 4 lines done", Find<Control>("lblProgress").Text);
                Assert.Equal("250", Find<CTList>("lstLines").CTRowData[0][2]);
            });

            Assert.Equal(new[] { "Pick 100 PCS of A100 from" }, _messages);
        }

        [Fact]
        public void IgnoreNextActionsEndsTheListAfterAnActionThatRan()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnReceipt").PerformClick();
                Find<Control>("tbScan").Text = "A100";
                Press("btnFind");
                ToTheSignStep(5);
                // The post, then the quit: the post's condition now ends the list after it.
                var post = Workflow.Steps[2].Items.Single(i => i.Uid == "btnPost").Specyfic.Actions[0];
                post.Condition = new Condition() { CompareValue = true, Field = "UomCode", Value = "BOX", IgnoreNextActions = true };

                Press("btnPost");
                Assert.Equal("receiptSign", Screen.Name);
                // Its condition not met, the post is passed over and the quit runs.
                post.Condition.Value = "PCS";
                Press("btnPost");
                Assert.Equal("WMSStart", Screen.Name);
            });

            Assert.Equal(new[] { "Receipt 1001 posted: 5 BOX (500 PCS) of A100 into 01-A-02" }, _messages);
        }

        [Fact]
        public void AQuitNamingAWorkflowEndsTheWorkflowsAboveIt()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnPicking").PerformClick();
                Tap(Find<CTList>("lstOrders"), 0);
                var quit = Workflow.Steps[0].Items.Single(i => i.Uid == "btnQuit").Specyfic.Actions[0];

                // The workflow named is the one on top: the quit does not run.
                quit.Parameters = new[] { new ActionParameter() { Type = "uri", Name = "ToName", Value = "PickList" } };
                Press("btnQuit");
                Assert.Equal("pickLines", Screen.Name);
                quit.Parameters[0].Value = "Picking";
                Press("btnQuit");
                Assert.Equal("pickOrders", Screen.Name);
            });

            Assert.Empty(_messages);
        }
    }
}
