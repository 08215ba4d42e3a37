using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Connection;
using CylaLia.Controls;
using CylaLia.Controls.Controls;
using CylaLia.Controls.Forms;
using CylaLia.Tools.Common.Tools;
using CylaLia.Tools.Config;
using NewWebAPIClients.Actions;
using OpenNETCF.IoC;
using Renvaren.Controls.AdvancedList;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// Puts the chosen company (a static of the program, kept in app.config) back as it was.
    /// </summary>
    class KeptCompany : IDisposable
    {
        /// <summary>
        /// These initializers run when the object is created, so the snapshot is the company in
        /// force at the start of the using block, before the test changes it.
        /// </summary>
        readonly string _name = CompanyManager.Manager.CompanyName;
        readonly string _database = CompanyManager.Manager.DatabaseName;
        readonly string _server = CompanyManager.Manager.ServerName;

        public void Dispose()
        {
            // SetCompany's out flag is not needed here; the point is only that all three values go
            // back together.
            bool unused;
            CompanyManager.Manager.SetCompany(_name, _database, _server, out unused);
        }
    }

    /// <summary>
    /// The main menu's local actions: quit, settings, timer history, take photo, switch to PDC.
    /// </summary>
    public class MenuJobTests : WorkflowHost
    {
        /// <summary>
        /// With choice 0 the first button of the quit question is pressed and the program quits;
        /// with choice 2 it stays open.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public void QuitEndsTheProgramAndTheSessionAndCancelKeepsBoth(int choice, bool ends)
        {
            string token = null;
            bool shown = false;
            // Only a box whose text is blank, which 263 expects to be the quit question, gets the
            // theory's button; any other box gets button 0.
            Choice = text => text.Trim().Length == 0 ? choice : 0;

            OnMainMenu(main =>
            {
                // Read before quitting, because the token is needed afterwards to ask the server
                // whether the session survived.
                token = RootWorkItem.Services.Get<ConnectionToken>().Token;
                Press("btnQuit");
                shown = Application.OpenForms.OfType<MainForm>().Any(f => f.Visible);
            });

            Assert.Equal(new[] { "" }, _messages.Select(m => m.Trim()));
            Assert.Equal(!ends, shown);
            // E.g. choice 0: ends is true, so the main form must be hidden and the old token
            // refused with 401; with choice 2 the token still gets 200.
            Assert.Equal(ends ? HttpStatusCode.Unauthorized : HttpStatusCode.OK, WmsSettingsStatus(token));
        }

        HttpStatusCode WmsSettingsStatus(string token)
        {
            // GetResponse throws a WebException for error statuses such as 401, so the status is
            // then read from the exception's response.
            var request = (HttpWebRequest)WebRequest.Create(new PelvoTec.ConfigurationManager().GetAppSetting("serverAddress") + "api/Settings/WMSSettings");
            request.Headers.Add("token", token);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException ex)
            {
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        [Fact]
        public void TheSettingsShowTheServersPrintersAndSaveTheChosenOneInAppConfig()
        {
            List<string> printers = null;
            OnMainMenu(main =>
            {
                bool loaded = false;
                using (Answer<QuavoRa.Forms.SettingsForm2>(form =>
                {
                    var combos = AllControls(form).OfType<ComboBoxWithFilter>().ToList();
                    var printerCombo = combos.Single(c => c.Name == "cbPrinterName");
                    var scaleCombo = combos.Single(c => c != printerCombo);
                    // Printers, then scales, load on a thread of the form, which at last focuses
                    // Save; Save is pressed a tick after that.
                    bool wasLoaded = loaded;
                    // The scale combo counts as loaded whether it was bound to a source or filled
                    // item by item. Together with wasLoaded, the step goes on only once loaded has
                    // held on two ticks in a row, i.e. a tick after Save took the focus.
                    loaded = printerCombo.DataSource != null && (scaleCombo.DataSource != null || scaleCombo.ComboBox.Items.Count > 0)
                        && ImageButtons(form).Single(b => b.Name == "ibtnSave").Focused;
                    if (!wasLoaded || !loaded)
                        return false;
                    // Each entry is a key and a name, e.g. "P2 Zebra ZT410 - dispatch".
                    printers = ((BindingSource)printerCombo.DataSource).Cast<KeyValuePair<string, string>>().Select(p => p.Key + " " + p.Value).ToList();
                    // "dispatch" typed, and Enter (its key down, then its key press) on the one row left.
                    printerCombo.ComboBox.Text = "dispatch";
                    // 0x100 is WM_KEYDOWN and 0x102 is WM_CHAR; the two together make the Enter
                    // that picks the filtered row.
                    foreach (Message key in new[] { Message.Create(printerCombo.ComboBox.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero),
                        Message.Create(printerCombo.ComboBox.Handle, 0x102, (IntPtr)'\r', IntPtr.Zero) })
                        WndProc.Invoke(printerCombo.ComboBox, new object[] { key });
                    AllControls(form).Single(c => c.Name == "tbxDefaultWhsForProductionReceipt").Text = "WH9";
                    ImageButtons(form).Single(b => b.Name == "ibtnSave").PerformClick();
                    return true;
                }))
                    Press("btnSettings");
            });

            Assert.Equal(new[] { "P1 Zebra ZT410 - goods in", "P2 Zebra ZT410 - dispatch", "P3 Office laser" }, printers);
            // P2 is the key of the only printer whose text holds "dispatch".
            Assert.Equal("P2", new ConfigReader().ReadValue("PrinterName"));
            Assert.Equal("WH9", new ConfigReader().ReadValue("DefaultWhsForProductionReceipt"));
            Assert.Empty(_messages);
        }

        [Fact]
        public void OnAMultiTenantServerEachTapOnTheCompanyBoxWithoutAPasswordWarnsOnce()
        {
            // The restarted server holds no sessions and has MultiTenant set in its settings.
            RestartServer(settings => settings["MultiTenant"] = true);
            // The third constructor argument is left empty, which the test name and the expected
            // warning tie to a missing password.
            using (var form = new QuavoRa.Forms.SettingsForm2(true, "anna", ""))
            {
                int step = 0;
                Drive(() => form.ShowDialog(), () =>
                {
                    var company = AllControls(form).Single(c => c.Name == "tbxCompanyName");
                    // A tap on the box, then one elsewhere on the form (WM_ACTIVATE, as the form takes it), then Cancel.
                    if (step == 0)
                        foreach (int button in new[] { 0x201, 0x202 })
                            WndProc.Invoke(company, new object[] { Message.Create(company.Handle, button, IntPtr.Zero, (IntPtr)0x50005) });
                    else if (step == 1)
                        WndProc.Invoke(form, new object[] { Message.Create(form.Handle, 0x0006, (IntPtr)1, IntPtr.Zero) });
                    else
                        ImageButtons(form).Single(b => b.Name == "ibtnCancel").PerformClick();
                    // One action per tick: tap on tick 1, activation on tick 2, Cancel on tick 3,
                    // and then the step reports done.
                    return ++step == 3;
                });
            }

            // The tap and the activation together must produce exactly one warning.
            Assert.Equal(new[] { "You are using SAP Multi Tenant, please enter your login and password before selecting the database" }, _messages.Select(m => m.Trim()));
        }

        [Fact]
        public void TheTimerHistoryShowsTheTransactionsTheMessageQueueReported()
        {
            // The program started by OnMainMenu is expected to listen on this port, as the
            // TcpClient below relies on.
            int port = FreePort();
            new ConfigReader().SetValue("msmqPort", port.ToString());
            List<string> rows = null;
            OnMainMenu(main =>
            {
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    // One JSON object per line. WZ 71 is reported running and then finished with a
                    // message, so the later report must update the earlier one: the history ends
                    // up with two rows, not three.
                    byte[] lines = Encoding.UTF8.GetBytes("{\"TransactionName\":\"WZ 71\",\"Status\":false}\n{\"TransactionName\":\"PZ 72\",\"Status\":false}\n"
                        + "{\"TransactionName\":\"WZ 71\",\"Status\":true,\"Message\":\"Posted\"}\n");
                    client.GetStream().Write(lines, 0, lines.Length);
                }
                // Waits for the last line to be handled before opening the history, else WZ 71
                // could still show as running.
                WaitFor(() => CylaLia.Tools.Common.PopUpTimer.PopUpTimerManager.Manager.ListTimerObject.Any(t => t.TransactionName == "WZ 71" && t.Status));
                using (Answer<FormComboPickerList>(form =>
                {
                    CTList list = AllControls(form).OfType<CTList>().Single();
                    rows = list.DataRows.Cast<Row>().Select(r => r["DocType"] + " | " + r["Status"] + " | " + r["Message"]).ToList();
                    form.Close();
                    return true;
                }))
                    Press("btnTimer");
            });

            Assert.Equal(new[] { "Document: PZ 72 | Status: Running | ", "Document: WZ 71 | Status: Finish | Posted" }, rows);
        }

        [Fact]
        public void APhotoTakenInAGoodsReceiptIsUploadedAndKeptInItsAttachment()
        {
            // A unique name keeps runs apart, and the file is removed in finally.
            string picture = Path.Combine(Path.GetTempPath(), "pallet-" + Guid.NewGuid().ToString("N") + ".png");
            byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0xFF, 0x10 };
            File.WriteAllBytes(picture, bytes);
            string attachment = null;
            // The file dialog opens in its last folder or else on the desktop, which a new machine
            // may lack: the picture's folder stands in for it.
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.GetTempPath());
            try
            {
                OnMainMenu(main =>
                {
                    // On this platform the photo is a picture file chosen in the file dialog.
                    using (Answer<Form>(form =>
                    {
                        // Answer sees every form; forms without the file name label are skipped by
                        // returning false, so the step waits for the file dialog.
                        Label label = form.Controls.OfType<Label>().FirstOrDefault(l => l.Text == "File name:");
                        if (label == null)
                            return false;
                        // The combo level with the label is the file name box.
                        form.Controls.OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - label.Top)).First().Text = picture;
                        form.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                        return true;
                    }))
                    {
                        // The Answer stays active over the whole goods receipt flow so that it
                        // catches the dialog opened by btnPhoto.
                        Press("btnReceipt");
                        Find<CTTextBox2>("tbScan").Text = "A100";
                        Press("btnFind");
                        Press("btnNext");
                        Press("btnPhoto");
                    }
                    attachment = (string)RootWorkItem.Services.Get<WorkflowsService>().Workflow.DataBinding.Object.Header["Attachment"];
                });

                // The program prefixes the stored name; the picture's own name follows the
                // underscore.
                Assert.EndsWith("_" + Path.GetFileName(picture), attachment);
                // The upload must arrive byte for byte in the program's Attachments folder.
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Folder, "Attachments", attachment)));
                Assert.Empty(_messages);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
                File.Delete(picture);
                // Attachment is still null if the test failed before the header was read.
                if (attachment != null)
                    File.Delete(Path.Combine(Folder, "Attachments", attachment));
            }
        }

        [Fact]
        public void SwitchToPdcStartsTheProgramNamedByTheKey()
        {
            // The script touches its own path plus ".ran", so that marker file shows it was
            // started.
            string program = Path.Combine(Folder, "pdc.sh"), ran = program + ".ran";
            File.WriteAllText(program, "#!/bin/sh\ntouch \"$0.ran\"\n");
            // The script needs the execute bit for Process.Start to run it.
            System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
            new ConfigReader().SetValue(Consts.PdcPath, program);
            try
            {
                OnMainMenu(main => Press("btnPdc"));
                // The program is started without waiting for it, so the marker is polled for up to
                // 50 × 100 ms = 5 s.
                for (int i = 0; i < 50 && !File.Exists(ran); i++)
                    System.Threading.Thread.Sleep(100);

                Assert.True(File.Exists(ran));
                Assert.Empty(_messages);
            }
            finally
            {
                File.Delete(program);
                File.Delete(ran);
            }
        }

        /// <summary>
        /// The company choice: the list holds the companies of the user whose credentials are
        /// given; the one chosen is kept in app.config, and a move to another database ends the
        /// session while choosing the same one again keeps it.
        /// </summary>
        [Fact]
        public void TheChosenCompanyIsKeptAndOnlyAnotherDatabaseEndsTheSession()
        {
            using (new KeptCompany())
            {
                bool unused;
                // The starting database is OLD_DB, so the first choice of DEMO_WHS is a move to
                // another database.
                CompanyManager.Manager.SetCompany("Old company", "OLD_DB", "WMSSRV01", out unused);
                // Before the first description comes, the picker would register a bare one.
                RootWorkItem.Items.Add(new CylaLia.WebAPI.Model.UI.AppDescription.CT_Application { WidthFactor = 1, HeightFactor = 1 }, "App:description");
                List<string> offered = null;
                // Signs in as anna, then opens the company choice with marek's credentials and
                // picks DEMO_WHS. Returns whether a session token remains afterwards.
                Func<bool> chooseDemo = () =>
                {
                    // A session must exist before the choice, so that the check at the end means
                    // something.
                    Assert.Equal(DialogResult.OK, ShowSignIn(this, "anna", "anna123"));
                    using (Answer<FormComboPickerList>(form =>
                    {
                        CTList list = AllControls(form).OfType<CTList>().Single();
                        offered = Column(list, "DatabaseName");
                        Tap(list, offered.IndexOf("DEMO_WHS"));
                        return true;
                    }))
                        Drive(() => new CylaLia.Controls.Tools.CompanyTools().ShowSelectionCompanyForm("marek", "marek123"), () => true);
                    return RootWorkItem.Services.Get<ConnectionToken>() != null;
                };

                // First call: OLD_DB to DEMO_WHS is a different database, so the session ends and
                // the result is false.
                Assert.False(chooseDemo());
                Assert.Equal(new[] { "DEMO_WHS" }, offered);
                Assert.Equal("Demo Warehouse Ltd", new ConfigReader().ReadValue("companyName"));
                Assert.Equal("DEMO_WHS", new ConfigReader().ReadValue("databaseName"));
                // Second call: DEMO_WHS is already chosen, so the session is kept and the result
                // is true.
                Assert.True(chooseDemo());
            }
        }
    }
}
