using System.Linq;
using System.Net;
using System.Windows.Forms;
using CylaLia.CF.Client;
using CylaLia.Connection;
using CylaLia.Controls.Forms;
using OpenNETCF.IoC;
using OpenNETCF.IoC.UI;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// The session: another user signing in after a log out, a session the server no longer
    /// knows, and a server without a valid licence.
    /// </summary>
    public class SessionTests : WorkflowHost
    {
        static SmartPart MainMenu
        {
            get { return (SmartPart)((Workspace)RootWorkItem.Workspaces.Get(CylaLia.NewWebAPI.Constants.MainWorkspace)).SmartParts.First(p => p.Name == "WMSStart"); }
        }

        [Fact]
        public void LoggingOutAndSigningInAsAnotherUserReloadsTheMainMenu()
        {
            // "Log out" in the quit menu.
            Choice = text => text.Trim().Length == 0 ? 1 : 0;
            SmartPart before = null, after = null;
            string user = null, screen = null;
            int workspaces = 0;
            OnMainMenu(main =>
            {
                before = MainMenu;
                using (Answer<LoginForm>(login =>
                {
                    SignIn(login, "marek", "marek123");
                    return true;
                }))
                    Press("btnQuit");
                after = MainMenu;
                user = RootWorkItem.Services.Get<ConnectionUser>().UserNameWMS;
                Press("btnPicking");
                screen = Screen.Name;
                workspaces = main.Controls.OfType<Workspace>().Count();
            });

            Assert.Equal("marek", user);
            Assert.NotSame(before, after);
            // The workflow shows in the reloaded menu's workspace, the only one on the form.
            Assert.Equal("pickOrders", screen);
            Assert.Equal(1, workspaces);
        }

        [Theory]
        [InlineData("anna", false)]
        [InlineData("marek", true)]
        public void ARequestRefusedForALostSessionSignsInAgainAndGoesOn(string user, bool reloads)
        {
            SmartPart before = null, after = null;
            LoginFormType asked = LoginFormType.Startup;
            string screen = null;
            OnMainMenu(main =>
            {
                before = MainMenu;
                // The server forgets its sessions.
                RestartServer(settings => { });
                using (Answer<LoginForm>(login =>
                {
                    asked = login.FormType;
                    SignIn(login, user, user + "123");
                    return true;
                }))
                    Press("btnPicking");
                screen = Screen.Name;
                after = MainMenu;
            });

            Assert.Equal(LoginFormType.Single, asked);
            Assert.Equal("pickOrders", screen);
            Assert.Equal(reloads, before != after);
            Assert.Empty(_messages);
        }

        /// <summary>
        /// The lost session shows while the pick lists load in a workflow opened before; another
        /// user's sign-in reloads the menu and lets the scanner go, and scans still reach a step.
        /// </summary>
        [Theory]
        [InlineData("Motorola", "barcode2ScanPort")]
        [InlineData("Intermec", "intermecScanPort")]
        [InlineData("Omnii", "psionScanPort")]
        public void AnotherUserSigningInAgainWithTheScannerOnKeepsTheProgramScanning(string vendor, string portKey)
        {
            int port = ScanJobTests.UseScanner(vendor, portKey);
            string screen = null, item = null;
            OnMainMenu(main =>
            {
                Press("btnPicking");
                Press("btnQuit");
                RestartServer(settings => { });
                using (Answer<LoginForm>(login => SignIn(login, "marek", "marek123")))
                    Press("btnPicking");
                screen = Screen.Name;
                Press("btnReceipt");
                ScanJobTests.Scan(port, "5901234123457");
                WaitFor(() => Find<Control>("lblItemCode").Text == "A100");
                item = Find<Control>("lblItemCode").Text;
            });

            Assert.Empty(_messages);
            Assert.Equal("WMSStart", screen);
            Assert.Equal("A100", item);
        }

        [Fact]
        public void AServerLicenceRefusalShowsItsMessage()
        {
            RestartServer(settings => settings["ServerLicenseExpires"] = "2020-01-01");
            string screen = null;
            OnMainMenu(main =>
            {
                using (Answer<LoginForm>(login =>
                {
                    SignIn(login, "anna", "anna123");
                    return true;
                }))
                    Press("btnPicking");
                screen = Screen.Name;
            });

            Assert.Contains(_messages, m => m.Contains("WMS Server does not have a valid license"));
            Assert.Equal("WMSStart", screen);
        }

        /// <summary>
        /// A 401 means a lost session only when the request carried a session's token: then the
        /// sign-in comes again, and the request goes once more with the new token.
        /// </summary>
        [Fact]
        public void A401AsksForTheSignInOnlyForASessionsTokenAndTheRequestGoesOn()
        {
            int asked = 0;
            CylaLia.Tools.Desktop.ExceptionManager.ExceptionManager.Manager.LoginFormLoadAgainEvent += () =>
            {
                asked++;
                var identity = new ServerConnection().Identify(false, "dev1", "term01\\wms", "anna", "anna123", "");
                RootWorkItem.Services.Remove<ConnectionToken>();
                RootWorkItem.Services.Add(new ConnectionToken(identity.Token));
            };
            var connection = new ServerConnection();

            Assert.Equal(HttpStatusCode.Unauthorized, connection.Get("api/Settings/WMSSettings").StatusCode);
            Assert.Equal(0, asked);
            RootWorkItem.Services.Add(new ConnectionToken("forgotten"));
            Assert.Equal(HttpStatusCode.OK, connection.Get("api/Settings/WMSSettings").StatusCode);
            Assert.Equal(1, asked);
        }
    }
}
