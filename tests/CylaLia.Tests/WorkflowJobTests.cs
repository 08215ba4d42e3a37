using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Controls;
using CylaLia.Controls.Controls;
using CylaLia.Controls.Forms;
using OpenNETCF.IoC;
using OpenNETCF.IoC.UI;
using Renvaren.Controls.AdvancedList;
using Renvaren.Controls.CommonControls;
using Renvaren.Controls.OutlookControls;
using Xunit;
using NumericUpDown = Renvaren.Controls.NumericUpDown.NumericUpDown;

namespace CylaLia.Tests
{
    /// <summary>
    /// The program signed in as anna with its main menu shown; the job runs on that menu as a user
    /// would: buttons pressed, fields filled, list rows and keys tapped, dialogs answered.
    /// </summary>
    public abstract class WorkflowHost : ProgramHost
    {
        /// <summary>
        /// Runs the program to its main menu, runs the job there and closes the program. A failed
        /// assertion of the job fails the test.
        /// </summary>
        protected void OnMainMenu(Action<MainForm> job)
        {
            Exception failure = null;
            bool ran = false;
            Drive(RunProgram, () =>
            {
                MainForm main = MainMenuAfterSignIn();
                if (main == null)
                    return false;
                try
                {
                    ran = true;
                    job(main);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                // Unless the job ended the program.
                if (!main.IsDisposed)
                    main.Close();
                return true;
            });
            if (failure != null)
                throw new TargetInvocationException(failure.Message, failure);
            Assert.True(ran, "The main menu was not shown: " + string.Join(" / ", _messages));
        }

        /// <summary>The screen the main workspace shows.</summary>
        protected static SmartPart Screen
        {
            get { return (SmartPart)RootWorkItem.Workspaces.Get(CylaLia.NewWebAPI.Constants.MainWorkspace).ActiveSmartPart; }
        }

        /// <summary>The control of that name on the screen shown.</summary>
        protected static T Find<T>(string name) where T : Control
        {
            return (T)AllControls(Screen).First(c => c.Name == name);
        }

        /// <summary>Taps the button of that name on the screen shown.</summary>
        protected static void Press(string name)
        {
            Control c = Find<Control>(name);
            if (c is ImageButton)
                ((ImageButton)c).PerformClick();
            else
                ((Button)c).PerformClick();
        }

        /// <summary>Taps the row of the list, at a cell of it.</summary>
        protected static void Tap(CTList list, int row)
        {
            for (int y = 0; y < list.Height; y += 2)
            {
                for (int x = 2; x < list.Width; x += 10)
                {
                    CellEventArgs cell = list.GetCellAtPoint(new Point(x, y));
                    if (cell == null || cell.RowIndex != row || cell.CellIndex == -1)
                        continue;
                    TapAt(list, new Point(x, y));
                    return;
                }
            }
            throw new InvalidOperationException("No row " + row + " on " + list.Name);
        }

        /// <summary>A left-button press and release at the point of the control.</summary>
        protected static void TapAt(Control control, Point point)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }

        /// <summary>Raises a key on the form, as the terminal's keyboard does.</summary>
        protected static void Key(Form form, Keys key)
        {
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Lets the program work (taps sent to its windows, timers) until the condition holds.</summary>
        protected static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers each dialog of the type that opens while the result is not disposed (the
        /// program's own message boxes are answered by Drive).
        /// </summary>
        protected static IDisposable Answer<TForm>(Action<TForm> answer) where TForm : Form
        {
            return Answer<TForm>(form =>
            {
                answer(form);
                return true;
            });
        }

        /// <summary>
        /// As Answer, handing each dialog to answer on every tick until it returns true.
        /// </summary>
        protected static IDisposable Answer<TForm>(Func<TForm, bool> answer) where TForm : Form
        {
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible && f.Modal && !answered.Contains(f));
                if (form != null && answer(form))
                    answered.Add(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>From the receipt's scan step with an item found, to the sign step with that many boxes into bin 01-A-02.</summary>
        protected static void ToTheSignStep(int boxes)
        {
            Press("btnNext");
            Find<NumericUpDown>("numQty").Value = boxes;
            var bin = Find<CTComboPicker>("cpBin");
            using (Answer<FormComboPickerList>(f => Tap(bin.CTList, 1)))
                AllControls(bin).OfType<ImageButton>().Single().PerformClick();
            Press("btnNext");
        }

        /// <summary>The values of a field in the list's rows, as shown.</summary>
        protected static List<string> Column(CTList list, string field)
        {
            return list.DataRows.Cast<Row>().Select(r => Convert.ToString(r[field])).ToList();
        }
    }

    /// <summary>
    /// The workflow jobs of the main menu, from the menu button to their result.
    /// </summary>
    public class WorkflowJobTests : WorkflowHost
    {
        [Fact]
        public void TheGoodsReceiptRunsFromItsMenuButtonToThePostedReceipt()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnReceipt").PerformClick();

                Assert.Equal("receiptScan", Screen.Name);
                Assert.IsType<TitleLabel>(Find<Control>("lblTitle"));
                Assert.IsType<CTLabel>(Find<Control>("lblScan"));
                Assert.IsType<CTTextBox2>(Find<Control>("tbScan"));
                Assert.IsType<Button>(Find<Control>("btnFind"));
                Assert.IsType<TransparentLabel>(Find<Control>("lblItemName"));
                Assert.IsType<PictureBox>(Find<Control>("picLogo"));
                Assert.IsType<ImageButton>(Find<Control>("btnNext"));

                // Next asks for an item first (its condition: ItemCode filled).
                Press("btnNext");
                Assert.Equal("receiptScan", Screen.Name);

                Find<Control>("tbScan").Text = "5909876543210";
                Press("btnFind");
                Assert.Equal("B200", Find<Control>("lblItemCode").Text);
                Assert.Equal("Wood glue 1 kg", Find<Control>("lblItemName").Text);

                Press("btnNext");
                Assert.Equal("receiptDetails", Screen.Name);
                Assert.IsType<CTExpanderCF>(Find<Control>("expRemarks"));
                // The purchase unit the server gave, chosen among the item's units it lists.
                var uom = Find<CTCombo>("cbUom");
                Assert.Equal(2, uom.Items.Count);
                Assert.Equal("CTN", uom.SelectedValue);
                Find<NumericUpDown>("numQty").Value = 3;
                // Every opening of the picker covers the screen.
                var bin = Find<CTComboPicker>("cpBin");
                var opened = new List<Rectangle>();
                for (int i = 0; i < 2; i++)
                    using (Answer<FormComboPickerList>(f => { opened.Add(f.Bounds); Tap(bin.CTList, 2); }))
                        AllControls(bin).OfType<ImageButton>().Single().PerformClick();
                Assert.Equal(new[] { System.Windows.Forms.Screen.PrimaryScreen.Bounds, System.Windows.Forms.Screen.PrimaryScreen.Bounds }, opened);
                Assert.Equal("01-B-01", bin.Value);
                // The calendar opens on the box's month; the 31st is drawn, and a tap on it fills the box.
                var expiry = Find<CTDatePicker>("dtExpiry");
                expiry.Text = "2026-03-01";
                AllControls(expiry).OfType<ImageButton>().Single().PerformClick();
                MonthCalendar calendar = AllControls(Screen).OfType<MonthCalendar>().Single();
                List<Point> cell = Enumerable.Range(0, calendar.Width * calendar.Height).Select(i => new Point(i % calendar.Width, i / calendar.Width))
                    .Where(p => calendar.HitTest(p).HitArea == MonthCalendar.HitArea.Date && calendar.HitTest(p).Time == new DateTime(2026, 3, 31)).ToList();
                using (var drawn = new Bitmap(calendar.Width, calendar.Height))
                {
                    calendar.DrawToBitmap(drawn, new Rectangle(Point.Empty, drawn.Size));
                    Assert.Contains(cell, p => drawn.GetPixel(p.X, p.Y).GetBrightness() < 0.3);
                }
                TapAt(calendar, cell[cell.Count / 2]);
                Assert.Equal("2026-03-31", expiry.Text);
                Find<TouchCheckBox>("chkQuality").Checked = true;

                Press("btnNext");
                Assert.Equal("receiptSign", Screen.Name);
                Assert.IsType<CTDocSignature>(Find<Control>("sigDriver"));
                Assert.Equal("CTN", Find<Control>("lblUomCode").Text);
                Assert.Equal("01-B-01", Find<Control>("lblBinCode").Text);

                // Starting over keeps what was entered: the details come back into their controls.
                Press("btnRestart");
                Assert.Equal("receiptScan", Screen.Name);
                Assert.Equal("B200", Find<Control>("lblItemCode").Text);
                Press("btnNext");
                Assert.Equal(3m, Find<NumericUpDown>("numQty").Value);
                Assert.Equal("01-B-01", Find<CTComboPicker>("cpBin").Value);
                Assert.Equal("2026-03-31", Find<CTDatePicker>("dtExpiry").Text);
                Assert.True(Find<TouchCheckBox>("chkQuality").Checked);
                Press("btnNext");

                // 36 pieces exceed the 24 open: the supervisor confirms with his password.
                using (Answer<LoginForm>(f => SignIn(f, "supervisor", "super123")))
                    Press("btnPost");
                Assert.Equal("WMSStart", Screen.Name);
            });

            Assert.Equal(new[]
            {
                "Receiving 36 PCS exceeds the 24 PCS open on purchase orders. Accept the over-receipt?",
                "Receipt 1001 posted: 3 CTN (36 PCS) of B200 into 01-B-01",
            }, _messages);
        }

        [Fact]
        public void APostThatReachesNoServerSaysWhyAndStaysOnItsStep()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnReceipt").PerformClick();
                Find<Control>("tbScan").Text = "B200";
                Press("btnFind");
                ToTheSignStep(1);
                Assert.Equal("receiptSign", Screen.Name);

                StopServer();
                Press("btnPost");
                Assert.Equal("receiptSign", Screen.Name);
            });

            Assert.Single(_messages);
        }

        [Fact]
        public void APickListOpensFromThePickingListAndALineIsPickedFromTheChosenBin()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnPicking").PerformClick();
                var orders = Find<CTList>("lstOrders");
                Assert.Equal(new[] { "5001", "5002", "5003" }, orders.CTRowData.Select(r => r[1]));

                Tap(orders, 0);
                Assert.Equal("pickLines", Screen.Name);
                Assert.Equal("Builders Depot", Find<Control>("lblTitle").Text);
                Assert.Equal("0 of 4 lines done", Find<Control>("lblProgress").Text);
                Assert.False(Find<Control>("btnNext").Enabled);

                Tap(Find<CTList>("lstLines"), 0);
                Assert.Equal("Screw M6x20, zinc", Find<Control>("lblSelected").Text);
                Assert.True(Find<Control>("btnNext").Enabled);

                Press("btnNext");
                Assert.Equal("pickLine", Screen.Name);
                Assert.Equal(250m, Find<NumericUpDown>("numPick").Value);
                Find<NumericUpDown>("numPick").Value = 100;
                // A100 lies in two bins: the first offered (the fullest, 01-A-01) is chosen.
                Press("btnConfirm");
                Assert.Equal("pickLines", Screen.Name);
                Assert.Equal("150", Find<CTList>("lstLines").CTRowData[0][2]);

                // Back to the menu, past the picking list the pick list was opened from.
                Press("btnMenu");
                Assert.Equal("WMSStart", Screen.Name);
            });

            Assert.Equal(new[] { "Pick 100 PCS of A100 from" }, _messages);
        }

        [Fact]
        public void ThePickMenuPrintsALabelAndShortPicksALineWithAReason()
        {
            OnMainMenu(main =>
            {
                ImageButtons(main).Single(b => b.Name == "btnPicking").PerformClick();
                Tap(Find<CTList>("lstOrders"), 0);
                Tap(Find<CTList>("lstLines"), 1);
                Press("btnNext");

                Press("btnMore");
                Assert.True(Find<CTExtendedMenu>("pickMenu").Visible);
                Press("ttLabel");
                using (Answer<InputForm>(f =>
                {
                    f.Controls["Reason"].Text = "DAM";
                    f.Controls["Comment"].Text = "torn box";
                    ImageButtons(f).OrderBy(b => b.Left).First().PerformClick();
                }))
                    Press("ttShort");
                Assert.Equal("", Find<Control>("lblItemCode").Text);

                Press("btnBack");
                Assert.Equal("1 of 4 lines done", Find<Control>("lblProgress").Text);
                // A short pick is no pick: the server refuses to close, and the quit after it does not run.
                Press("btnClose");
                Assert.Equal("pickLines", Screen.Name);
            });

            Assert.Equal(new[]
            {
                "Label for B200 (line 1) sent to printer P1 (Zebra ZT410 - goods in)",
                "Line 1 closed short by 6 PCS: Damaged",
                "Nothing has been picked on pick list 5001",
            }, _messages);
        }

        [Fact]
        public void KeysPressTheStepsButtonsAndTheButtonsTheMenuBindsThemTo()
        {
            OnMainMenu(main =>
            {
                Key(main, Keys.F2);
                WaitFor(() => Screen.Name == "pickOrders");
                Tap(Find<CTList>("lstOrders"), 0);
                Tap(Find<CTList>("lstLines"), 0);

                Key(main, Keys.Right);
                WaitFor(() => Screen.Name == "pickLine");
                Assert.Equal("pickLine", Screen.Name);
                Key(main, Keys.Left);
                WaitFor(() => Screen.Name == "pickLines");
                Assert.Equal("pickLines", Screen.Name);
                Key(main, Keys.Escape);
                WaitFor(() => Screen.Name == "pickOrders");
                Assert.Equal("pickOrders", Screen.Name);
                Key(main, Keys.Escape);
                WaitFor(() => Screen.Name == "WMSStart");
                Assert.Equal("WMSStart", Screen.Name);
                Key(main, Keys.F1);
                WaitFor(() => Screen.Name == "receiptScan");
                Assert.Equal("receiptScan", Screen.Name);
            });

            Assert.Empty(_messages);
        }
    }
}
