using CylaLia.Tools.CF;
using Xunit;

namespace CylaLia.Tests
{
    public class PlatformTests
    {
        // The sign-in sends this id to the server to identify the terminal, so it must not change
        // between calls.
        [Fact]
        public void DeviceIdIsTheSameOnEveryCall()
        {
            string id = DeviceInfo.GetDeviceID();

            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, DeviceInfo.GetDeviceID());
        }

        // The sign-in form prepares the barcode scanner only when this is no emulator.
        [Fact]
        public void ThisMachineIsNoEmulator()
        {
            Assert.False(PlatformDetection.IsEmulator());
        }
    }
}
