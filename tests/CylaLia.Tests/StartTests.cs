/*
 * Tests the program's start against the server: the sign-in form with a right and a wrong
 * password, a full start that reaches the served main menu and saves its images, and a start with
 * no server address. Sign-in tests show the form alone through ShowSignIn, while the start tests
 * run RunProgram under Drive with a check that closes the main form once it has looked at it.
 * Every test also asserts what _messages collected.
 */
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
    /// The program's start: sign-in, the served main menu, and the setup check.
    /// </summary>
    public class StartTests : ProgramHost
    {
        [Fact]
        public void SignInWithTheRightPasswordOpensTheSession()
        {
            // The token is removed first, so a token present afterwards can only come from this
            // sign-in.
            RootWorkItem.Services.Remove<ConnectionToken>();

            Assert.Equal(DialogResult.OK, ShowSignIn(this, "anna", "anna123"));

            Assert.Empty(_messages);
            Assert.False(string.IsNullOrEmpty(RootWorkItem.Services.Get<ConnectionToken>().Token));
            Assert.Equal("anna", RootWorkItem.Services.Get<ConnectionUser>().UserNameWMS);
        }

        [Fact]
        public void SignInWithAWrongPasswordShowsTheServersMessageAndStays()
        {
            // With no token beforehand, the null check below shows that a refused sign-in stores
            // none.
            RootWorkItem.Services.Remove<ConnectionToken>();

            Assert.Equal(DialogResult.Cancel, ShowSignIn(this, "anna", "wrong"));

            Assert.Equal(new[] { "Wrong user name or password" }, _messages);
            Assert.Null(RootWorkItem.Services.Get<ConnectionToken>());
        }

        [Fact]
        public void TheStartSignsInAndShowsTheServedMainMenu()
        {
            // The Images folder is deleted first, so the two File.Exists checks prove this start
            // wrote the images again.
            string images = Path.Combine(Folder, "Images");
            if (Directory.Exists(images))
                Directory.Delete(images, true);
            RootWorkItem.Services.Remove<ActionsService>();
            List<string> buttons = null;

            Drive(RunProgram, () =>
            {
                MainForm main = MainMenuAfterSignIn();
                // Until the main menu shows after sign-in the check reports that it is not done.
                if (main == null)
                    return false;
                var menu = AllControls(main).OfType<SmartPart>().Single(p => p.Name == "WMSStart");
                // Only buttons that got a default image are listed, in the order of the menu's
                // controls, so the expected names are the five whose images loaded.
                buttons = menu.Controls.OfType<ImageButton>().Where(b => b.ImageDefault != null).Select(b => b.Name).ToList();
                // Closing the main form lets the program's run end after the buttons are read.
                main.Close();
                return true;
            });

            Assert.Empty(_messages);
            Assert.Equal(new[] { "btnReceipt", "btnPicking", "btnSettings", "btnTimer", "btnQuit" }, buttons);
            Assert.True(File.Exists(Path.Combine(images, "receipt.png")));
            Assert.True(File.Exists(Path.Combine(images, "quit_grey.png")));
        }

        [Fact]
        public void AStartWithoutAServerAddressEndsWithItsMessage()
        {
            // With no server address in the configuration, the start shows only this message, and
            // the second assertion checks that no sign-in form was left open.
            WriteConfig(null);

            Drive(RunProgram, () => false);

            Assert.Equal(new[] { "Błąd Nie znaleziono narzędzia do konfiguracji. Proszę ręcznie dodać plik konfiguracyjny i ponownie uruchomić aplikację." }, _messages);
            Assert.Empty(Application.OpenForms.OfType<LoginForm>());
        }
    }
}
