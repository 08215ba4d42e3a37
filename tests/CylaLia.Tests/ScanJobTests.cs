/*
 * Scanning tests that run the program's forms while barcodes arrive over TCP at a port chosen for
 * each vendor. UseScanner writes the scanner settings and a free port into the configuration, and
 * Scan sends one line to that port. Each test passes a blocking call, such as running the program
 * or a dialog, to Drive together with a callback that is called repeatedly until it returns true.
 * OnWorkflowScreens and SignInByBadge wrap the two common patterns, and WhenShown reaches dialogs
 * opened modally from inside a callback. Dispose shuts the registered scanner and refreshes the
 * weight-scale managers around the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Connection;
using CylaLia.Controls;
using CylaLia.Controls.Forms;
using CylaLia.Scanner;
using CylaLia.Tools.Common.WeightScale;
using CylaLia.Tools.Config;
using OpenNETCF.IoC;
using QuavoRa.Forms;
using Renvaren.Controls.AdvancedComboBox;
using Renvaren.Controls.AdvancedList;
using Renvaren.Controls.OutlookControls;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// Scanning jobs: a barcode sent to a vendor's scanner stand-in reaches the sign-in, a workflow
    /// step and the settings' scanner tab as the program joins them.
    /// </summary>
    public class ScanJobTests : WorkflowHost, IDisposable
    {
        /// <summary>
        /// The class names IDisposable again, so xUnit's call through the interface reaches this
        /// new method rather than the base one. This method then chains to base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            // As the program does when it ends: the scanner it registered is stopped and let go.
            BarcodeScanner scanner = RootWorkItem.Services.Get<BarcodeScanner>();
            // A test can end without any scanner registered, and then there is nothing to stop.
            if (scanner != null)
            {
                scanner.Stop();
                scanner.Terminate();
            }
            WeightScaleManager.Manager.RefreshManager();
            base.Dispose();
            WeightScaleSettings.Manager.RefreshManager();
        }

        [Fact]
        public void ScanningABadgeSignsItsUserIn()
        {
            // Drops the session token, so the badge sign-in below starts with none.
            RootWorkItem.Services.Remove<ConnectionToken>();
            int port = UseScanner("Motorola", "barcode2ScanPort");

            // Signing in by badge alone gives OK with no message shown, and the scanned badge sets
            // the signed-in user.
            Assert.Equal(DialogResult.OK, SignInByBadge(LoginFormType.Master, port, "B1002"));

            Assert.Empty(_messages);
            Assert.Equal("marek", RootWorkItem.Services.Get<ConnectionUser>().UserNameWMS);
        }

        [Fact]
        public void ABadgeSignsInAgainOnceAWorkflowHasStoppedTheScanner()
        {
            int port = UseScanner("Omnii", "psionScanPort");
            // The start's sign-in registers and starts the scanner; a workflow's Quit stops it.
            new LoginForm().Dispose();
            RootWorkItem.Services.Get<BarcodeScanner>().Stop();

            Assert.Equal(DialogResult.OK, SignInByBadge(LoginFormType.Login, port, "B1003"));

            Assert.Equal("supervisor", RootWorkItem.Services.Get<ConnectionUser>().UserNameWMS);
        }

        [Fact]
        public void AScanInTheReceiptStepRunsItsScanActionAndShowsTheItem()
        {
            int port = UseScanner("Intermec", "intermecScanPort");
            bool scanned = false;
            string scanBox = null, itemName = null;

            // On the first tick of receiptScan the callback sends the scan once. The scan arrives
            // asynchronously, so later ticks wait until lblItemCode reads A100 before reading the
            // scan box and the item name.
            OnWorkflowScreens("btnReceipt", step =>
            {
                if (step == null || step.Name != "receiptScan")
                    return false;
                if (!scanned)
                {
                    scanned = true;
                    Scan(port, "5901234123457");
                    return false;
                }
                if (step.Controls["lblItemCode"].Text != "A100")
                    return false;
                scanBox = step.Controls["tbScan"].Text;
                itemName = step.Controls["lblItemName"].Text;
                return true;
            });

            Assert.Empty(_messages);
            Assert.Equal("5901234123457", scanBox);
            Assert.Equal("Screw M6x20, zinc", itemName);
        }

        [Fact]
        public void APickListsNumberScannedOnThePickingListOrAnotherPickListOpensThatListAndAnUnknownOneIsRefused()
        {
            int port = UseScanner("Intermec", "intermecScanPort");
            var scans = new Queue<string>(new[] { "9999", "5002" });
            var titles = new List<string>();
            string selected = null;

            OnWorkflowScreens("btnPicking", step =>
            {
                // No item of the list's step takes a scan, so the description's scanner action does; the
                // second scan waits for the first one's message.
                if (step != null && step.Name == "pickOrders" && scans.Count > 0 && scans.Count + _messages.Count == 2)
                    Scan(port, scans.Dequeue());
                // The title is read only on pickLines. A title equal to the last one recorded is
                // skipped, so each list that opens is counted once, even across several ticks.
                string title = step != null && step.Name == "pickLines" ? step.Controls["lblTitle"].Text : null;
                if (title == null || title == titles.LastOrDefault())
                    return false;
                titles.Add(title);
                // The first list opened leads to a scan of another list's number, and the second
                // leads to a row tap and a quit. When the third title is recorded, the callback
                // returns true and the program ends.
                if (titles.Count == 1)
                    Scan(port, "5003");
                else if (titles.Count == 2)
                {
                    // The row tap is answered from the list it was sent with; quit goes back to the list beneath.
                    Tap(Find<CTList>("lstLines"), 0);
                    selected = Find<Control>("lblSelected").Text;
                    Press("btnQuit");
                }
                return titles.Count == 3;
            });

            Assert.Equal(new[] { "Error Pick list 9999 is not open" }, _messages);
            Assert.Equal(new[] { "Home and Garden", "City Electric", "Home and Garden" }, titles);
            Assert.Equal("Copper wire 2.5 mm", selected);
        }

        [Fact]
        public void TheScannerTabListsTheChosenVendorsDevicesAndDecodersAndSavesThem()
        {
            // The Motorola scanner of the saved settings is registered when the form opens.
            UseScanner("Motorola", "barcode2ScanPort");
            // Gives the Intermec port key a free port too, because the tab switches the vendor to
            // Intermec before listing its devices.
            UseScanPort("intermecScanPort");
            List<string> devices = null, decoders = null;

            using (var settings = new SettingsForm2(false, "", ""))
            {
                Drive(() => settings.ShowDialog(), () =>
                {
                    if (!settings.Visible)
                        return false;
                    var tabs = AllControls(settings).OfType<Renvaren.Controls.CommonControls.TabControl>().Single();
                    var combos = AllControls(settings).OfType<AdvancedComboBox>().Where(c => c.Name == "acbScannerList").ToList();
                    // The first of the two acbScannerList combos picks the vendor and the second
                    // picks the device. The tab holding them is selected before either is set.
                    tabs.SelectedTab = (Renvaren.Controls.CommonControls.TabPage)combos[0].Parent;
                    combos[0].SelectedItem = "Intermec";
                    devices = combos[1].Items.Select(i => i.ToString()).ToList();
                    combos[1].SelectedItem = "Scanner0";
                    // Hooked before the tab's button is clicked, because that click opens
                    // SupportedDecoders modally and this code only gets control again once it
                    // closes.
                    WhenShown<SupportedDecoders>(form =>
                    {
                        var list = AllControls(form).OfType<AdvancedList>().Single();
                        decoders = list.DataRows.Select(r => r[0].ToString()).ToList();
                        foreach (Row row in list.DataRows.Where(r => r[0].ToString() == "Enable QR Code"))
                            row.Selected = true;
                        ImageButtons(form).Single(b => b.Text == "Save").PerformClick();
                    });
                    // The tab's only image button opens the decoder dialog, which the WhenShown
                    // action fills in and saves.
                    ImageButtons(combos[0].Parent).Single().PerformClick();
                    tabs.SelectedIndex = 0;
                    ImageButtons(settings).Single(b => b.Text == "Save").PerformClick();
                    return true;
                });
            }

            // For Intermec the device combo lists "Default" and "Scanner0".
            Assert.Equal(new[] { "Default", "Scanner0" }, devices);
            Assert.Contains("Enable QR Code", decoders);
            // The dialog lists decoder descriptions such as "Enable QR Code" and never the raw
            // code name.
            Assert.DoesNotContain("QRCODE", decoders);
            var config = new ConfigReader();
            Assert.Equal("Intermec", config.ReadValue("scannerVendor"));
            Assert.Equal("Scanner0", config.ReadValue("scannerPort"));
            // The chosen decoders are saved as one string separated by ';'.
            Assert.Contains("Enable QR Code", config.ReadValue("scannerDecoders").Split(';'));
        }

        [Fact]
        public void ScanningAScalesCodeOnTheWeightPanelChoosesThatScale()
        {
            int port = UseScanner("Omnii", "psionScanPort");
            WeighingTests.UseScaleSC1();
            bool found = false;
            string chosen = null;

            // After sign-in, each tick looks at the visible controls. With no scan box it opens
            // the receipt. It then finds A100 once and presses Next on each later tick, until the
            // weight panel appears.
            Drive(RunProgram, () =>
            {
                MainForm main = MainMenuAfterSignIn();
                if (main == null)
                    return false;
                var controls = AllControls(main).Where(c => c.Visible).ToList();
                CTWeightScale panel = controls.OfType<CTWeightScale>().FirstOrDefault();
                if (panel != null)
                {
                    // Hooked before btnSettings opens the scale picker modally. Scanning SC2 there
                    // chooses that scale, so WeightScaleId can be read once the click returns.
                    WhenShown<FormComboPickerList>(picker => Scan(port, "SC2"));
                    ((Button)panel.Controls["btnSettings"]).PerformClick();
                    chosen = WeightScaleSettings.Manager.WeightScaleId;
                    main.Close();
                    return true;
                }
                Control scan = controls.FirstOrDefault(c => c.Name == "tbScan");
                if (scan == null)
                    ImageButtons(main).Single(b => b.Name == "btnReceipt").PerformClick();
                else if (!found)
                {
                    scan.Text = "A100";
                    ((IButtonControl)controls.Single(c => c.Name == "btnFind")).PerformClick();
                    found = true;
                }
                else
                    ((IButtonControl)controls.Single(c => c.Name == "btnNext")).PerformClick();
                return false;
            });

            Assert.Empty(_messages);
            Assert.Equal("SC2", chosen);
            // Choosing the scale also saves its name to the configuration.
            Assert.Equal("Table scale (dispatch)", new ConfigReader().ReadValue("weightScaleName"));
        }

        /// <summary>
        /// Runs the program, signs in and presses the main menu's button; then step gets the screen shown
        /// on each tick until it returns true, and the program ends.
        /// </summary>
        private void OnWorkflowScreens(string button, Func<Control, bool> step)
        {
            // The first tick on the main menu presses the button. Every later tick hands the
            // current screen to step, and the program closes once step returns true.
            bool opened = false;
            Drive(RunProgram, () =>
            {
                MainForm main = MainMenuAfterSignIn();
                if (main == null)
                    return false;
                if (!opened)
                {
                    opened = true;
                    ImageButtons(main).Single(b => b.Name == button).PerformClick();
                    return false;
                }
                if (!step(Screen))
                    return false;
                main.Close();
                return true;
            });
        }

        /// <summary>
        /// Shows the sign-in form and scans the badge once it is up; the form's result.
        /// </summary>
        private DialogResult SignInByBadge(LoginFormType type, int port, string badge)
        {
            // result is set only when ShowDialog returns, which happens after the callback's scan
            // has closed the form.
            DialogResult result = DialogResult.None;
            using (var form = new LoginForm())
            {
                form.FormType = type;
                Drive(() => result = form.ShowDialog(), () =>
                {
                    if (!form.Visible)
                        return false;
                    // The badge is sent only once the form is visible. Returning true stops the
                    // callback, so the badge is sent once.
                    Scan(port, badge);
                    return true;
                });
            }
            return result;
        }

        /// <summary>
        /// Switches the built-in scanner of the vendor on, its stand-in on a free port of this
        /// machine; the port.
        /// </summary>
        internal static int UseScanner(string vendor, string portKey)
        {
            // The "Default" port and the empty decoder list override any choices an earlier test
            // saved.
            var config = new ConfigReader();
            config.SetValue("builtinScanner", "True");
            config.SetValue("scannerVendor", vendor);
            config.SetValue("scannerPort", "Default");
            config.SetValue("scannerDecoders", "");
            return UseScanPort(portKey);
        }

        private static int UseScanPort(string portKey)
        {
            int port = FreePort();
            new ConfigReader().SetValue(portKey, port.ToString());
            return port;
        }

        /// <summary>
        /// Scans the barcode as the README says: one line to the stand-in's port.
        /// </summary>
        internal static void Scan(int port, string barcode)
        {
            // Each barcode uses its own connection, closed by the using block. The newline ends
            // the line that is read as one barcode.
            using (var client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(barcode + "\n");
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Runs the action once on the first visible form of the type, from a timer of this
        /// thread's message loop (so also inside a modal dialog the next call opens).
        /// </summary>
        private static void WhenShown<T>(Action<T> action) where T : Form
        {
            // A Windows Forms timer ticks on this thread's message loop, so it checks the open
            // forms every 50 ms, including while a modal dialog runs its own loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // The timer is stopped and disposed before the action runs, so an action that
                // opens a modal dialog cannot let the timer tick again and run the action twice.
                timer.Stop();
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }
    }
}
