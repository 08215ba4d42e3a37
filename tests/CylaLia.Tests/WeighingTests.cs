/*
 * Drives the running program's weight panel and its settings form against the server's weight
 * gateway, which offers scales SC1 and SC2. The constructor turns weighing on with SC1, and
 * Dispose calls Dispose between refreshes of the two weight managers. WeighInTheReceipt walks the
 * program from sign-in to the receipt step that shows the weight panel; Press then sends a pen
 * press to the net-weight label and pumps the message loop until the gateway's stable-reading
 * event, counted in _readings, fires again. ShowSettings opens the settings form and runs its job
 * once the scale list is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Controls;
using CylaLia.Controls.Forms;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using CylaLia.Scanner;
using CylaLia.Tools.Common.WeightScale;
using CylaLia.Tools.Config;
using OpenNETCF.IoC;
using QuavoRa.Forms;
using Renvaren.Controls.CommonControls;
using Xunit;
using NumericUpDown = Renvaren.Controls.NumericUpDown.NumericUpDown;

namespace CylaLia.Tests
{
    /// <summary>
    /// Weighing on the server stand-in's weight gateway (scales SC1 and SC2): the weight panel of the
    /// receipt's "Quantity and place" step, and the choice of the scale.
    /// </summary>
    public class WeighingTests : ProgramHost, IDisposable
    {
        /// <summary>
        /// Counts stable readings from the gateway; Press compares it before and after a press to
        /// know a new reading has come.
        /// </summary>
        int _readings;

        public WeighingTests()
        {
            UseScaleSC1();
        }

        /// <summary>
        /// Turns weighing on, on the server stand-in's gateway with scale SC1 chosen.
        /// </summary>
        internal static void UseScaleSC1()
        {
            var config = new ConfigReader();
            config.SetValue("scale", "True");
            // The gateway's address is the server's address with any trailing slash removed,
            // because paths starting with "/api/" are appended to it.
            config.SetValue("weightServiceAddress", config.ReadValue("serverAddress").TrimEnd('/'));
            config.SetValue("weightScaleId", "SC1");
            // Both managers are refreshed after the settings are written, so they pick up the new
            // values.
            WeightScaleSettings.Manager.RefreshManager();
            WeightScaleManager.Manager.RefreshManager();
        }

        void IDisposable.Dispose()
        {
            WeightScaleManager.Manager.RefreshManager();
            Dispose();
            WeightScaleSettings.Manager.RefreshManager();
        }

        [Fact]
        public void APressCopiesTheNextStableNetWeightIntoTheFocusedBoxAndALongPressAdds()
        {
            decimal first = 0, added = 0;

            WeighInTheReceipt((panel, quantity) =>
            {
                first = Press(panel, quantity, false);
                added = Press(panel, quantity, true);
            });

            // SC1: an empty pan of 0.35 kg, then 12.5 kg and 7.25 kg put on it.
            Assert.Equal(12.85m, first);
            // The first press copies 0.35 + 12.5 = 12.85 kg; the long press adds the next reading,
            // 0.35 + 7.25 = 7.6 kg, giving 20.45.
            Assert.Equal(12.85m + 7.6m, added);
        }

        [Fact]
        public void TareAndZeroChangeWhatTheGatewayReports()
        {
            var afterTare = new List<string>();
            var afterZero = new List<string>();

            WeighInTheReceipt((panel, quantity) =>
            {
                panel.Controls.OfType<Button>().Single(b => b.Text == "Tare").PerformClick();
                afterTare.Add(Press(panel, quantity, false).ToString());
                afterTare.Add(Label(panel, "lblGrossWeight"));
                panel.Controls.OfType<Button>().Single(b => b.Text == "Zero").PerformClick();
                // Press waits for a new stable reading each time, so the values after Tare and
                // after Zero come from two successive readings.
                afterZero.Add(Press(panel, quantity, false).ToString());
                afterZero.Add(Label(panel, "lblGrossWeight"));
            });

            // Tare takes the 12.85 kg on the pan off the net; Zero makes the 7.6 kg then on it zero.
            Assert.Equal(new[] { "0", "12.85" }, afterTare);
            Assert.Equal(new[] { "0", "0" }, afterZero);
        }

        [Fact]
        public void TheProgramsEndDisconnectsFromTheGateway()
        {
            // An empty job: the program is only walked to the weight panel and closed, then the
            // gateway is asked directly.
            WeighInTheReceipt((panel, quantity) => { });

            var request = WebRequest.Create(new ConfigReader().ReadValue("weightServiceAddress") + "/api/ProxyPlugin/WeightService/GetDevices");
            // GetResponse throws WebException for the 401 answer; the exception's Response carries
            // the status checked below.
            var refused = Assert.Throws<WebException>(() => request.GetResponse().Close());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void TheSettingsFormChoosesAScaleOfTheGateway()
        {
            List<string> listed = null;
            ShowSignIn(this, "anna", "anna123");

            ShowSettings(form =>
            {
                var scales = AllControls(form).OfType<ComboBoxWithFilter>().Single(c => c.Name == "cmbCTWeightScale");
                // The combo is bound to a BindingSource of key-value pairs whose keys are scale
                // IDs; "0" comes first, ahead of SC1 and SC2.
                listed = ((BindingSource)scales.DataSource).Cast<KeyValuePair<string, string>>().Select(p => p.Key).ToList();
                scales.SelectedValue = "SC2";
                ImageButtons(form).Single(b => b.Name == "ibtnSave").PerformClick();
            });

            Assert.Equal(new[] { "0", "SC1", "SC2" }, listed);
            Assert.Equal("SC2", WeightScaleSettings.Manager.WeightScaleId);
            // Saving stores both the chosen ID and, under weightScaleName, the name of the SC2
            // scale.
            Assert.Equal("Table scale (dispatch)", new ConfigReader().ReadValue("weightScaleName"));
        }

        [Fact]
        public void ScanningAScalesCodeInTheSettingsChoosesIt()
        {
            int port = FreePort();
            var config = new ConfigReader();
            // A built-in Motorola scanner on a free port lets the test send the scale's code over
            // TCP while the settings form is open.
            config.SetValue("builtinScanner", "True");
            config.SetValue("scannerVendor", "Motorola");
            config.SetValue("barcode2ScanPort", port.ToString());
            object shown = null;
            ShowSignIn(this, "anna", "anna123");

            try
            {
                ShowSettings(form =>
                {
                    var scales = AllControls(form).OfType<ComboBoxWithFilter>().Single(c => c.Name == "cmbCTWeightScale");
                    using (var scanner = new TcpClient("127.0.0.1", port))
                        scanner.GetStream().Write(Encoding.ASCII.GetBytes("SC2\n"), 0, 4);
                    Pump(() => "SC2".Equals(scales.SelectedValue));
                    shown = scales.SelectedValue;
                    // The form is closed with Cancel, not Save, so the stored ID checked below
                    // comes from the scan itself.
                    ImageButtons(form).Single(b => b.Name == "ibtnCancel").PerformClick();
                });
            }
            finally
            {
                // The scanner is taken from the services and disposed in finally, so it is let go
                // even when the form's job fails.
                var scanner = RootWorkItem.Services.Get<BarcodeScanner>();
                if (scanner != null)
                    scanner.Dispose();
            }

            Assert.Equal("SC2", shown);
            Assert.Equal("SC2", WeightScaleSettings.Manager.WeightScaleId);
            Assert.Empty(_messages);
        }

        /// <summary>
        /// Starts the program, signs in, opens Goods receipt, finds item A100 and goes on to the step
        /// with the weight panel, where job runs with the quantity box focused; then the program ends.
        /// </summary>
        void WeighInTheReceipt(Action<CTWeightScale, NumericUpDown> job)
        {
            // Remembers that A100 was searched, so later passes press Next rather than searching
            // again.
            bool found = false;
            // Each pass does one step, depending on what is visible: sign in on the login form,
            // open Goods receipt from the menu, search for A100 in the scan box, then press Next
            // until the weight panel shows.
            Drive(RunProgram, () =>
            {
                LoginForm login = Application.OpenForms.OfType<LoginForm>().FirstOrDefault(f => f.Visible);
                MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
                // The sign-in happens in the same pass as the main-form check, so this pass may
                // still find no main form and end with false.
                if (login != null)
                    SignIn(login, "anna", "anna123");
                if (main == null)
                    return false;
                var controls = AllControls(main).Where(c => c.Visible).ToList();
                CTWeightScale panel = controls.OfType<CTWeightScale>().FirstOrDefault();
                if (panel != null)
                {
                    // Counted is attached only while the job runs and is removed in finally, so
                    // the shared service keeps no handler from this test.
                    WeightScaleManager.Manager.WeightScaleService.WeightStableReaded += Counted;
                    try
                    {
                        job(panel, controls.OfType<NumericUpDown>().Single(c => c.Name == "numQty"));
                    }
                    finally
                    {
                        WeightScaleManager.Manager.WeightScaleService.WeightStableReaded -= Counted;
                    }
                    main.Close();
                    return true;
                }
                Control scan = controls.FirstOrDefault(c => c.Name == "tbScan");
                if (scan == null)
                    Click(controls, "btnReceipt");
                else if (!found)
                {
                    scan.Text = "A100";
                    Click(controls, "btnFind");
                    found = true;
                }
                else
                    Click(controls, "btnNext");
                return false;
            });
        }

        void Counted(string scaleId, WeightMeasurement e)
        {
            // Interlocked is used because the event's thread can differ from the thread that reads
            // the count in Press.
            Interlocked.Increment(ref _readings);
        }

        /// <summary>
        /// Focuses the box, presses the panel's net weight (held 400 ms when hold) and waits for the
        /// stable reading.
        /// </summary>
        decimal Press(CTWeightScale panel, NumericUpDown box, bool hold)
        {
            // The panel writes the weight into the focused box, so the box is focused before the
            // press.
            box.Focus();
            // The count is read before the press, so Pump waits only for a reading raised after
            // it.
            int readings = _readings;
            var net = panel.Controls.OfType<TransparentLabel>().Single(l => l.Name == "lblNetWeight");
            // WM_LBUTTONDOWN and WM_LBUTTONUP at (5, 5), as the label gets them from a pen.
            WndProc.Invoke(net, new object[] { Message.Create(net.Handle, 0x0201, (IntPtr)1, (IntPtr)0x50005) });
            if (hold)
                Thread.Sleep(400);
            WndProc.Invoke(net, new object[] { Message.Create(net.Handle, 0x0202, IntPtr.Zero, (IntPtr)0x50005) });
            // Pump gives up after five seconds without failing, so a missing reading shows up as a
            // wrong box value.
            Pump(() => _readings > readings);
            return box.Value;
        }

        static string Label(CTWeightScale panel, string name)
        {
            return panel.Controls.OfType<TransparentLabel>().Single(l => l.Name == name).Text;
        }

        static void Click(IEnumerable<Control> controls, string name)
        {
            ((IButtonControl)controls.Single(c => c.Name == name)).PerformClick();
        }

        /// <summary>
        /// Shows the settings form and runs job once its scale list has loaded (the list loads on a
        /// worker thread).
        /// </summary>
        void ShowSettings(Action<SettingsForm2> job)
        {
            using (var form = new SettingsForm2(false, "", ""))
            {
                Drive(() => form.ShowDialog(), () =>
                {
                    var scales = AllControls(form).OfType<ComboBoxWithFilter>().SingleOrDefault(c => c.Name == "cmbCTWeightScale");
                    // The combo stays missing or disabled until the worker thread has filled it,
                    // so the job waits for that.
                    if (scales == null || !scales.Enabled)
                        return false;
                    job(form);
                    return true;
                });
            }
        }

        static void Pump(Func<bool> done)
        {
            // DoEvents runs messages queued for the UI thread, such as the scanned selection or
            // the weight updates, while the test waits; after five seconds the loop stops without
            // failing.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
