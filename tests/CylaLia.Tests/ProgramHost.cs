using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Connection;
using CylaLia.Controls;
using CylaLia.Controls.Forms;
using NewWebAPIClients.Actions;
using OpenNETCF.IoC;
using OpenNETCF.IoC.UI;
using Renvaren.Controls.MessageBox;
using Renvaren.Controls.OutlookControls;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// Runs the program's own classes against the server stand-in hosted here; app.config beside
    /// CylaLia.exe points at it for each test and is put back afterwards, with the program's static
    /// session.
    /// </summary>
    public abstract class ProgramHost : IDisposable
    {
        protected static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string ConfigFile = Path.Combine(Folder, "app.config");

        readonly byte[] _savedConfig;
        readonly WmsServer.Server _server;
        protected readonly List<string> _messages = new List<string>();

        /// <summary>
        /// The button Drive presses in a message box, from the box's text: the first by default; -1
        /// closes the box without a choice.
        /// </summary>
        protected Func<string, int> Choice = text => 0;

        protected ProgramHost()
        {
            ProgramState.Reset();
            _savedConfig = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
            int port = FreePort();
            _server = new WmsServer.Server(port, Path.Combine(Folder, "Data")) { Log = TextWriter.Null };
            _server.Start();
            WriteConfig("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            ProgramState.Reset();
            _server.Dispose();
            StopRestartedServer();
            if (_savedConfig != null)
                File.WriteAllBytes(ConfigFile, _savedConfig);
            else
                File.Delete(ConfigFile);
        }

        protected static void WriteConfig(string serverAddress)
        {
            File.WriteAllText(ConfigFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + (serverAddress == null ? "" : "<add key=\"serverAddress\" value=\"" + serverAddress + "\" />")
                + "</appSettings></configuration>");
        }

        /// <summary>
        /// Runs a modal start driven by a timer in its own message loop: every message box is
        /// recorded and answered with its first button, and step runs on each tick until it
        /// returns true (forms still open after 20 seconds are closed so the test cannot hang).
        /// </summary>
        protected void Drive(Action start, Func<bool> step)
        {
            DateTime deadline = DateTime.Now.AddSeconds(20);
            bool busy = false, done = false;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    MessageBoxForm box = Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(f => f.Visible);
                    if (box != null)
                    {
                        string text = string.Join(" ", box.Controls.OfType<Label>().Select(l => l.Text));
                        _messages.Add(text);
                        int choice = Choice(text);
                        if (choice < 0)
                            box.Close();
                        else
                            box.Choose(choice);
                    }
                    else if (DateTime.Now > deadline)
                    {
                        timer.Stop();
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                            form.Close();
                    }
                    else if (!busy && !done)
                    {
                        // Posted, so that this tick ends and the timer goes on ticking inside any
                        // message box the step opens.
                        busy = true;
                        System.Threading.SynchronizationContext.Current.Post(_ =>
                        {
                            done = step();
                            busy = false;
                        }, null);
                    }
                };
                timer.Start();
                start();
            }
        }

        /// <summary>
        /// Types the user and password into the sign-in form and presses its OK (accept) button.
        /// </summary>
        protected static void SignIn(LoginForm form, string user, string password)
        {
            var boxes = AllControls(form).OfType<CTTextBox>().ToList();
            boxes.Single(b => b.PasswordChar == '\0').Text = user;
            boxes.Single(b => b.PasswordChar == '*').Text = password;
            // Accept sits bottom left, cancel bottom right, settings and company above them.
            ImageButtons(form).OrderBy(b => b.Left).ThenByDescending(b => b.Top).First().PerformClick();
        }

        /// <summary>A control's window procedure, to hand it a message as its window gets it.</summary>
        protected static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        protected static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                    yield return child;
            }
        }

        protected static IEnumerable<ImageButton> ImageButtons(Control parent)
        {
            return AllControls(parent).OfType<ImageButton>();
        }

        protected static DialogResult ShowSignIn(ProgramHost test, string user, string password)
        {
            using (var form = new LoginForm())
            {
                form.FormType = LoginFormType.Master;
                DialogResult result = DialogResult.None;
                test.Drive(() => result = form.ShowDialog(), () =>
                {
                    if (!form.Visible)
                        return false;
                    SignIn(form, user, password);
                    // Not closing: the sign-in was refused, so it is cancelled.
                    if (form.DialogResult == DialogResult.None)
                        ImageButtons(form).OrderByDescending(b => b.Left).ThenByDescending(b => b.Top).First().PerformClick();
                    return true;
                });
                return result;
            }
        }

        /// <summary>
        /// For a step of Drive(RunProgram, ...): signs in as anna while the sign-in form is up; the
        /// main form once it shows, else null.
        /// </summary>
        protected static MainForm MainMenuAfterSignIn()
        {
            LoginForm login = Application.OpenForms.OfType<LoginForm>().FirstOrDefault(f => f.Visible);
            if (login != null)
            {
                SignIn(login, "anna", "anna123");
                return null;
            }
            return Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
        }

        protected static void RunProgram()
        {
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>Stops the server stand-in: requests then reach no server.</summary>
        protected void StopServer()
        {
            _server.Stop();
        }

        WmsServer.Server _restarted;
        string _restartedData;

        /// <summary>
        /// Starts the server stand-in again on its port (the sessions it held are gone), over a copy
        /// of its data whose settings.json the given action may change.
        /// </summary>
        protected void RestartServer(Action<Newtonsoft.Json.Linq.JObject> changeSettings)
        {
            string data = Path.Combine(Path.GetTempPath(), "wms-data-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.Combine(Folder, "Data"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(data, file.Substring(Path.Combine(Folder, "Data").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string settingsFile = Path.Combine(data, "settings.json");
            var settings = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(settingsFile));
            changeSettings(settings);
            File.WriteAllText(settingsFile, settings.ToString());
            int port = new Uri(_server.Address).Port;
            _server.Stop();
            StopRestartedServer();
            _restartedData = data;
            _restarted = new WmsServer.Server(port, data) { Log = TextWriter.Null };
            _restarted.Start();
        }

        void StopRestartedServer()
        {
            if (_restarted == null)
                return;
            _restarted.Dispose();
            Directory.Delete(_restartedData, true);
            _restarted = null;
        }
    }
}
