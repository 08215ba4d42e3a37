/*
 * Drives the device wrappers through their event and callback paths and checks what they report.
 * The AT570 UHF reader raises GetMemoryData once per tag during an inventory. CUHFHost passes
 * inventory and memory reads to its IUHFHost form. The camera writes a capture file and raises
 * status events, and NurApiException builds its message from the operation and the error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AT570CamLib_NET;
using AT_UHF_NET;
using NurApiDotNet;
using Xunit;

namespace CylaLia.Tests
{
    // The device wrappers on their stand-ins in stubs/native (two tags in the reader's field).
    public class DeviceTests
    {
        /// <summary>
        /// Only the memory-data callback is recorded; replies and access EPCs are dropped.
        /// </summary>
        class Host : IUHFHost
        {
            public readonly List<string> Data = new List<string>();
            public void GetReply(string Reply) { }
            public void GetMemoryData(string MemoryData) { Data.Add(MemoryData); }
            public void GetAccessEPC(string EPC) { }
        }

        [Fact]
        public void At570ReaderInventoryReportsEveryTagInTheField()
        {
            var uhf = new AT570UHF_NET.AT570UHF_NET();
            var tags = new List<string>();
            // Each tag read in the inventory raises this event once, in reading order.
            uhf.GetMemoryData += tags.Add;
            Assert.True(uhf.AT570UHF_Open());
            uhf.AT570UHF_HWND();
            uhf.AT570UHF_ReadUID(AT570UHF_NET.AT570UHF_NET.UIDREAD_CODE.EPC_GEN2_MULTI_TAG);
            uhf.AT570UHF_Close();
            Assert.Equal(new[] { "3034257BF7194E4000000001", "3034257BF7194E4000000002" }, tags);
        }

        [Fact]
        public void UhfHostReportsAnInventoryAndAMemoryReadToItsForm()
        {
            var host = new Host();
            var uhf = new CUHFHost(host);
            Assert.True(uhf.Open());
            uhf.ReadUID(UIDREAD_CODE.EPC_GEN2_ONE_TAG);
            // The memory read arrives through the same GetMemoryData callback as the inventory, so
            // host.Data holds the EPC first and then the bank contents.
            uhf.BankSelectRead(MEMBANK_CODE.BANK_USER, 0, 3);
            uhf.Close();
            Assert.Equal(new[] { "3034257BF7194E4000000001", "4C4F542D4131" }, host.Data);
        }

        [Fact]
        public void CameraCaptureWritesAnImageAndReportsItsStatus()
        {
            var cam = new AT570CamLib();
            var status = new List<int>();
            cam.OnCameraStatus += status.Add;
            Assert.True(cam.OpenEx(IntPtr.Zero));
            try
            {
                Assert.True(cam.Capture());
                string name = cam.GetCaptureName();
                Assert.True(File.Exists(name), name);
                // The capture file is deleted so the test leaves no image behind.
                File.Delete(name);
            }
            finally
            {
                cam.Close();
            }
            // The status values arrive as ints: two loaded reports, then one off report after
            // Close, in that order.
            Assert.Equal(new[] { (int)AT570CamLib.CameraStatus.CAMERA_LOADED, (int)AT570CamLib.CameraStatus.CAMERA_LOADED, (int)AT570CamLib.CameraStatus.CAMERA_OFF }, status);
        }

        [Fact]
        public void NurApiExceptionCarriesTheLibraryTextOfItsCode()
        {
            // The message joins the operation name, the numeric code and the library's text for
            // that code.
            Assert.Equal("Inventory; NUR API error 16: General error", new NurApiException("Inventory", 16).Message);
        }
    }
}
