/*
 * Tests shared tools one at a time: the translator's language file, the exception manager's
 * sign-in-again event, the company setting, choosing a weight scale by a scanned ID, and the queue
 * service that fills the timer history. They work through shared Manager objects and ConfigReader
 * settings, and two of them put back what they change in finally blocks. The queue test reaches
 * its service over a local TCP port through Send and WaitFor, which both retry at 100 ms steps for
 * about five seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CylaLia.Gateway.Plugin.Interfaces.Models.Weight;
using CylaLia.Tools;
using CylaLia.Tools.CF;
using CylaLia.Tools.CF.MSMQ;
using CylaLia.Tools.Common.PopUpTimer;
using CylaLia.Tools.Common.Tools;
using CylaLia.Tools.Common.WeightScale;
using CylaLia.Tools.Config;
using CylaLia.Tools.Desktop.ExceptionManager;
using Xunit;

namespace CylaLia.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void TranslatorUsesTheLanguageFileOfTheSettingAndFallsBackToTheText()
        {
            string languages = Path.Combine(Utils.GetApplicationDirectory(), "Languages");
            Directory.CreateDirectory(languages);
            // The line pairs a source text with its translation, separated by a tab; the file name
            // without ".txt" is the value given to uiLanguage below.
            File.WriteAllText(Path.Combine(languages, "tools-test.txt"), "Tools test: scan\tSkanuj (test)\n", Encoding.UTF8);
            var config = new ConfigReader();
            // The current language is kept so the finally block can restore it for later tests.
            string language = config.ReadValue("uiLanguage");
            try
            {
                config.SetValue("uiLanguage", "tools-test");
                // The translator is reset after the setting changes, so CurrentTranslator is built
                // again from the new language.
                Translator.ResetTranslator();

                Assert.Equal("Skanuj (test)", Translator.CurrentTranslator.Translate("Tools test: scan"));
                // A text that is not in the file comes back unchanged.
                Assert.Equal("Tools test: no translation", Translator.CurrentTranslator.Translate("Tools test: no translation"));
            }
            finally
            {
                config.SetValue("uiLanguage", language);
                // A second reset gives later tests a translator for the restored language.
                Translator.ResetTranslator();
            }
        }

        [Fact]
        public void ALostConnectionAsksForTheSignInAgain()
        {
            int signIns = 0;
            LoginFormLoadAgainHandler signInAgain = () => signIns++;
            ExceptionManager.Manager.LoginFormLoadAgainEvent += signInAgain;
            try
            {
                // A different message with a null second argument raises no event; the next call,
                // with the ErrorConnection message and a second exception given, raises it exactly
                // once.
                ExceptionManager.Manager.CatchException(new Exception("Other error"), null);
                Assert.Equal(0, signIns);

                ExceptionManager.Manager.CatchException(new Exception("ErrorConnection"), new Exception());
                Assert.Equal(1, signIns);
            }
            finally
            {
                // The manager is shared, so a handler left attached would go on counting in later
                // tests.
                ExceptionManager.Manager.LoginFormLoadAgainEvent -= signInAgain;
            }
        }

        [Fact]
        public void ChangingTheCompanyDatabaseNeedsANewSession()
        {
            bool needSessionRelogin;
            // This first call only sets a known starting company, so its needSessionRelogin value
            // is not checked.
            CompanyManager.Manager.SetCompany("Tools Test Ltd", "TOOLS_DB1", "sql-tools", out needSessionRelogin);

            CompanyManager.Manager.SetCompany("Tools Test Limited", "TOOLS_DB1", "sql-tools", out needSessionRelogin);
            // Only the company name changes here, on the same database, so no new session is
            // needed.
            Assert.False(needSessionRelogin);

            CompanyManager.Manager.SetCompany("Tools Test Limited", "TOOLS_DB2", "sql-tools", out needSessionRelogin);
            // The database changes from TOOLS_DB1 to TOOLS_DB2, so a new session is needed, and
            // the new name is saved in the databaseName setting.
            Assert.True(needSessionRelogin);
            Assert.Equal("TOOLS_DB2", new ConfigReader().ReadValue("databaseName"));
        }

        [Fact]
        public void AScannedScaleIdChoosesThatScale()
        {
            var scales = new List<WeightDefinition>
            {
                new WeightDefinition { ID = "W-01", Name = "Ramp scale" },
                new WeightDefinition { ID = "W-02", Name = "Table scale" }
            };

            // A code that matches no scale ID returns false; a matching ID returns true and stores
            // both that scale's ID and its name.
            Assert.False(WeightScaleManager.Manager.ScannerAction("ITEM-55", scales));
            Assert.True(WeightScaleManager.Manager.ScannerAction("W-02", scales));
            Assert.Equal("W-02", WeightScaleSettings.Manager.WeightScaleId);
            Assert.Equal("Table scale", WeightScaleSettings.Manager.WeightScaleName);
        }

        [Fact]
        public void QueueMessagesFillTheTimerHistory()
        {
            int port = ProgramHost.FreePort();
            // The port is set before the service starts; the service runs on a background thread,
            // so the test goes on while it runs and the thread does not keep the process alive.
            new ConfigReader().SetValue("msmqPort", port.ToString());
            new Thread(() => new MSMQService().Start()) { IsBackground = true }.Start();

            // A new GUID in the name keeps this transaction apart from timer entries that other
            // tests left in the shared manager.
            string transaction = "Delivery " + Guid.NewGuid().ToString("N");
            Send(port, "{\"TransactionName\":\"" + transaction + "\",\"Status\":false}\n");
            // SingleOrDefault gives null until the entry appears, which is the value WaitFor keeps
            // polling past.
            PopUpTimerObject running = WaitFor(() => PopUpTimerManager.Manager.ListTimerObject.SingleOrDefault(t => t.TransactionName == transaction));
            Assert.False(running.Status);

            Send(port, "{\"TransactionName\":\"" + transaction + "\",\"Status\":true,\"Message\":\"Posted\"}\n");
            // Status is a bool, so the lambda turns it into the object or null to suit WaitFor's
            // class constraint.
            WaitFor(() => running.Status ? running : null);
            Assert.Equal("Posted", running.Message);
            Assert.True(running.StopDateTime >= running.StartDateTime);
            // Still one entry: the second message updates the existing timer rather than adding
            // another.
            Assert.Single(PopUpTimerManager.Manager.ListTimerObject, t => t.TransactionName == transaction);
        }

        private static void Send(int port, string line)
        {
            // Attempts 0 to 50 make 51 tries 100 ms apart, about five seconds, before the
            // SocketException is thrown on.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(line);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    return;
                }
                catch (SocketException)
                {
                    // The service may not listen yet.
                    if (attempt == 50)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Calls found up to 50 times, 100 ms apart, and returns its first non-null value; after
        /// about five seconds it throws TimeoutException.
        /// </summary>
        private static T WaitFor<T>(Func<T> found) where T : class
        {
            for (int i = 0; i < 50; i++)
            {
                T value = found();
                if (value != null)
                    return value;
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }
    }
}
