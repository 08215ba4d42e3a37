/*
 * Tests the Radwag scale drivers that ScaleFactory returns, run against a ScalePeer that answers
 * from a ScaleDevice on the loopback address. xUnit builds a new instance for each test, so each
 * test gets its own device and peer, and Dispose stops the peer afterwards. ConnectTcp sets the
 * device's load and then asks the factory for a TCP scale pointed at the peer's port. WaitFor
 * hooks one event, runs a command and blocks until that event arrives. One test runs its own
 * listener so it can send a bad reply, and the serial test checks only what the factory reads from
 * its settings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using CylaLia.Scales;
using CylaLia.Scales.Events;
using RadwagScale;
using Xunit;

namespace CylaLia.Tests
{
    /// <summary>
    /// The Radwag drivers, created through ScaleFactory, against the scale stand-in
    /// (stubs/RadwagScale) hosted here on 127.0.0.1.
    /// </summary>
    public class ScaleTests : IDisposable
    {
        /// <summary>
        /// The state the peer answers from: tests set Load before connecting and read Net after
        /// zeroing to check what the command changed.
        /// </summary>
        readonly ScaleDevice _device = new ScaleDevice(0);
        readonly ScalePeer _peer;

        public ScaleTests()
        {
            _peer = new ScalePeer(_device);
            _peer.Start(0);
        }

        public void Dispose()
        {
            _peer.Stop();
        }

        /// <summary>
        /// The load is set before the driver connects, so the first reading already sees it.
        /// </summary>
        BaseScale ConnectTcp(double load)
        {
            _device.Load = load;
            return ConnectTcpAt(_peer.Port);
        }

        static BaseScale ConnectTcpAt(int port)
        {
            return ScaleFactory.GetScale(SupportedScales.Radwag, ConnectionInterface.Tcp, new Dictionary<string, string>
            {
                { "scaleIPAddress", "127.0.0.1" },
                { "scaleIPPort", port.ToString() }
            });
        }

        /// <summary>
        /// The handler is hooked before the command runs, so an event raised during the command is
        /// not missed. The null check keeps only the first event that accept lets through, or the
        /// first of any if accept is null.
        /// </summary>
        static T WaitFor<T>(Action<EventHandler<T>> subscribe, Action command, Func<T, bool> accept = null) where T : EventArgs
        {
            T received = null;
            var done = new ManualResetEvent(false);
            subscribe((s, e) =>
            {
                if (received == null && (accept == null || accept(e)))
                {
                    received = e;
                    done.Set();
                }
            });
            command();
            // WaitOne returns false after 5000 ms with no event, and the assertion then names the
            // missing event type.
            Assert.True(done.WaitOne(5000), typeof(T).Name + " not raised");
            return received;
        }

        [Fact]
        public void TcpScaleReadsTheWeightOnThePan()
        {
            using (BaseScale scale = ConnectTcp(12.345))
            {
                Assert.Equal(ConnectionInterface.Tcp, scale.Interface);
                Assert.Equal(12.345, scale.GetStableWeight(), 3);
            }
        }

        [Fact]
        public void TcpStableWeightFailsOnAReplyWithoutAWeight()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            // This one-shot server reads up to 16 bytes of the driver's command without checking
            // them, then answers with a line that carries no weight.
            listener.BeginAcceptTcpClient(r =>
            {
                var stream = listener.EndAcceptTcpClient(r).GetStream();
                stream.Read(new byte[16], 0, 16);
                var reply = System.Text.Encoding.ASCII.GetBytes("SI ?\r\n");
                stream.Write(reply, 0, reply.Length);
            }, null);
            using (BaseScale scale = ConnectTcpAt(port))
            {
                // ThrowsAny passes for any exception type the driver raises.
                Assert.ThrowsAny<Exception>(() => scale.GetStableWeight());
            }
            listener.Stop();
        }

        [Fact]
        public void TcpTareReportsTheTareAndResumesTheNetReading()
        {
            var log = new System.IO.StringWriter();
            // The peer writes the commands it receives to this log, which is read after the scale
            // is closed.
            _peer.Log = log;
            using (BaseScale scale = ConnectTcp(2.5))
            {
                var tare = WaitFor<ScaleReadingEventArgs>(h => scale.TareReading += h, scale.Tare);
                Assert.Equal("    2.500 kg", tare.ScaleReadingAsString);

                // The empty command only waits for the next continuous reading. After the tare of
                // 2.5 kg, the net weight on the pan reads 0.
                var reading = WaitFor<ScaleReadingEventArgs>(h => scale.ScaleContinuesReading += h, () => { });
                Assert.Equal(0.0, reading.ScaleReading, 3);
            }
            lock (log)
            {
                // Exactly one "> OT" line means the tare command was sent once.
                Assert.Single(log.ToString().Split('\n'), line => line.Trim() == "> OT");
            }
        }

        [Fact]
        public void TcpZeroingReportsAZeroTare()
        {
            using (BaseScale scale = ConnectTcp(0.4))
            {
                var zero = WaitFor<ScaleReadingEventArgs>(h => scale.TareReading += h, scale.Zeroing);
                Assert.Equal("0kg", zero.ScaleReadingAsString);
                Assert.Equal(0.0, _device.Net, 3);
            }
        }

        [Fact]
        public void TcpErrorReplyRaisesTheScaleError()
        {
            using (BaseScale scale = ConnectTcp(5))
            {
                // At a load of 5 the device refuses the zeroing, so the driver raises ScaleError
                // with the device's text and Net stays at 5.0.
                var error = WaitFor<ScaleErrorEventArgs>(h => scale.ScaleError += h, scale.Zeroing);
                Assert.Equal("Zeroing range exceeded", error.Message);
                Assert.Equal(5.0, _device.Net, 3);
            }
        }

        /// <summary>
        /// Mono's SerialPort cannot open a pseudo-terminal (it sets DTR through an ioctl a pty
        /// refuses), so the serial driver is checked only for the port the factory opens.
        /// </summary>
        [Fact]
        public void SerialScaleOpensThePortFromTheSettings()
        {
            // The settings keys are spelled as the factory reads them. The text values become an
            // int, a Parity and a StopBits, and the properties keep those values even though
            // opening the missing port sets ErrorOccured.
            using (var scale = (BaseSerialPortScale)ScaleFactory.GetScale(SupportedScales.Radwag, ConnectionInterface.RS232, new Dictionary<string, string>
            {
                { "scaleComPort", "/nonexistent/ttyScale" },
                { "scaleBaundRate", "9600" },
                { "scaleParity", "Even" },
                { "scaleStopBits", "One" },
                { "scaleDataBits", "7" }
            }))
            {
                Assert.Equal("/nonexistent/ttyScale", scale.ComPort);
                Assert.Equal(9600, scale.BaudRate);
                Assert.Equal(Parity.Even, scale.Parity);
                Assert.Equal(StopBits.One, scale.StopBits);
                Assert.Equal(7, scale.DataBits);
                Assert.True(scale.ErrorOccured);
            }
        }
    }
}
