/*
 * Checks that the scanner vendor setting picks the matching scanner class, that each vendor's
 * scanner reports barcodes sent as text lines to a local TCP port, and that the decoder setting
 * switches on only the decoders it names. Each test first resets the scanner settings through
 * UseScanner. Tests that read barcodes then point the vendor's port setting at a free port with
 * ScanPort, and drive the scanner through ScanWith, which initializes, starts, feeds and stops it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CylaLia.Intermec;
using CylaLia.Omnii;
using CylaLia.Scanner;
using CylaLia.Symbol;
using CylaLia.Tools.Config;
using Xunit;

namespace CylaLia.Tests
{
    public class ScannerTests
    {
        [Theory]
        [InlineData("Motorola", typeof(SymbolBarcodeScanner))]
        [InlineData("Intermec", typeof(IntermecBarcodeScanner))]
        [InlineData("Omnii", typeof(OmniiBarcodeScanner))]
        [InlineData("None", null)]
        public void TheScannerVendorSettingSelectsTheScanner(string vendor, Type scannerType)
        {
            UseScanner(vendor);

            // A using statement accepts a null resource, so the "None" row reaches the assertion
            // and compares null with null.
            using (BarcodeScanner scanner = BarcodeScannerFacade.GetBarcodeScanner())
                Assert.Equal(scannerType, scanner == null ? null : scanner.GetType());
        }

        [Fact]
        public void NoScannerWhenTheBuiltInScannerIsOff()
        {
            UseScanner("Motorola");
            // UseScanner has just set builtinScanner to True, so this write overrides it while the
            // vendor stays Motorola; the null result then comes from the switch alone.
            new ConfigReader().SetValue("builtinScanner", "False");

            Assert.Null(BarcodeScannerFacade.GetBarcodeScanner());
        }

        [Fact]
        public void MotorolaScannerReportsEachBarcodeAndReadsAgain()
        {
            UseScanner("Motorola");
            int port = ScanPort("barcode2ScanPort");

            // Both newline-ended barcodes go in one write and must come back as two events in
            // order; the second one shows the scanner reads again after reporting the first.
            var scans = ScanWith(port, "A-100\nB-200\n", 2);

            Assert.Equal(new[] { "A-100", "B-200" }, scans);
        }

        [Fact]
        public void IntermecScannerReportsTheBarcode()
        {
            UseScanner("Intermec");
            int port = ScanPort("intermecScanPort");

            Assert.Equal(new[] { "LOC-01-02" }, ScanWith(port, "LOC-01-02\n", 1));
        }

        [Fact]
        public void OmniiScannerReportsTheBarcodeBytesAsUtf8()
        {
            UseScanner("Omnii");
            int port = ScanPort("psionScanPort");

            // ScanWith sends this text as UTF-8, so getting the same non-ASCII letters back shows
            // the scanner decodes the received bytes as UTF-8.
            Assert.Equal(new[] { "ŻÓŁW-7" }, ScanWith(port, "ŻÓŁW-7\n", 1));
        }

        [Fact]
        public void MotorolaScannerSwitchesOnOnlyTheDecodersOfTheSetting()
        {
            UseScanner("Motorola");
            ScanPort("barcode2ScanPort");
            // The list mixes two known names with one unknown name; CODE128 is left out so its
            // lookup checks that unlisted decoders stay off.
            new ConfigReader().SetValue("scannerDecoders", "QRCODE;EAN13;NOSUCHCODE");

            // The scanner is only created here, never initialized or started, so the test reads
            // nothing but its decoder table.
            using (BarcodeScanner scanner = BarcodeScannerFacade.GetBarcodeScanner(new ConfigReader().ReadValue("scannerVendor"), true))
            {
                var decoders = scanner.SupportedDecoders;
                Assert.True(decoders["QRCODE"]);
                Assert.True(decoders["EAN13"]);
                Assert.False(decoders["CODE128"]);
            }
        }

        [Fact]
        public void IntermecScannerSwitchesOnOnlyTheDecodersOfTheSetting()
        {
            UseScanner("Intermec");
            ScanPort("intermecScanPort");
            // Intermec decoders go by their full "Enable ..." texts, so the setting and the
            // lookups below use those texts rather than short codes.
            new ConfigReader().SetValue("scannerDecoders", "Enable QR Code;Enable EAN 13");

            using (BarcodeScanner scanner = BarcodeScannerFacade.GetBarcodeScanner(new ConfigReader().ReadValue("scannerVendor"), true))
            {
                var decoders = scanner.SupportedDecoders;
                Assert.True(decoders["Enable QR Code"]);
                Assert.True(decoders["Enable EAN 13"]);
                Assert.False(decoders["Enable Code 128"]);
            }
        }

        /// <summary>
        /// Writes all four scanner settings so each test starts from the same values whatever
        /// earlier tests left: built-in scanner on, the given vendor, the default port and an empty
        /// decoder list.
        /// </summary>
        private static void UseScanner(string vendor)
        {
            var config = new ConfigReader();
            config.SetValue("builtinScanner", "True");
            config.SetValue("scannerVendor", vendor);
            config.SetValue("scannerPort", "Default");
            config.SetValue("scannerDecoders", "");
        }

        /// <summary>
        /// Points the stand-in's setting at a free port of this machine. The stand-in reads app.config
        /// in the program's folder, which the test runner's shadow copy of the program does not share.
        /// </summary>
        private static int ScanPort(string settingKey)
        {
            // The port number is stored as text under the given key, and the same number is
            // returned for the test's TCP client.
            int port = ProgramHost.FreePort();
            new PelvoTec.ConfigurationManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.config")).SetAppSettings(settingKey, port.ToString(), "");
            return port;
        }

        /// <summary>
        /// Starts the scanner of the settings, sends the lines to the stand-in's port and returns the
        /// barcodes the scanner reported.
        /// </summary>
        private static string[] ScanWith(int port, string lines, int count)
        {
            // The collection carries barcodes from the thread that raises BarcodeScan to the test
            // thread, where TryTake waits for each with a timeout.
            var scans = new BlockingCollection<string>();
            using (BarcodeScanner scanner = BarcodeScannerFacade.GetBarcodeScanner())
            {
                // The handler is attached before Start, so a barcode that arrives right after the
                // scanner starts still reaches the collection.
                scanner.BarcodeScan += (sender, e) => scans.Add(e.Data);
                // A failed Initialize fails the test here instead of surfacing later as a
                // five-second timeout.
                Assert.True(scanner.Initialize());
                scanner.Start();

                // The client closes right after its single write, so every expected barcode is a
                // newline-separated part of that one stream.
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(lines);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }

                var result = new string[count];
                for (int i = 0; i < count; i++)
                    Assert.True(scans.TryTake(out result[i], 5000), "barcode " + (i + 1) + " did not arrive");
                scanner.Stop();
                return result;
            }
        }
    }
}
