using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using CylaLia.Scales.Events;
using CylaLia.Scales.Exceptions;
using CylaLia.Tools.CF;
using CylaLia.WebAPI.Model;
using System.Text.RegularExpressions;

namespace CylaLia.Scales.Radwag
{
    /// <summary>
    /// Driver that uses a request and response exchange over the serial port. Each command clears
    /// both buffers, writes the command and reads until the reply ends in CRLF.
    /// </summary>
    class RadwagSerialScale2:BaseSerialPortScale
    {
        bool _cintinuesReading = false;
        readonly object _portLock = new object();
        internal RadwagSerialScale2(string comPort, int baudRate, Parity parity, StopBits stopBits, int dataBits)
        {
            SetPort(comPort, baudRate, parity, stopBits, dataBits);
        }

        /// <summary>
        /// Callers pass all data read so far, so a CRLF that is split across two reads is still
        /// detected.
        /// </summary>
        protected sealed override bool CheckIfDataFinishDownloading(string readData)
        {
            return readData.EndsWith("\r\n");
        }

        Regex r = new Regex(@"(\d+(.\d+)?)");

        /// <summary>
        /// Returns -3 when the port is closed. It returns 0 when no SI frame can be parsed from the
        /// reply.
        /// </summary>
        public sealed override double GetStableWeight()
        {
            double result = 0;
            if (Port.IsOpen)
            {
                bool currentContStatus = _cintinuesReading;
                if (currentContStatus)
                    DisableContinuesReading();
                try
                {
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                Port.Write(RadwagConstants.GetStableWeightCommand, 0, RadwagConstants.GetStableWeightCommand.Length);

                string data = ReadReply();
                // This calls the empty method in this class, which hides the base method, so it
                // returns immediately.
                WaitForCommandExecutionOrTimeout();
                return parseWeight(data);
                }
                finally
                {
                    if (currentContStatus)
                        EnableContinuesReading();
                }
            }
            else
            {
                result = -3;
            }

            Log.Debug("result: {0}", result);
            return result;
        }

        /// <summary>
        /// This hides the base wait loop, so the synchronous reads above are the only thing that
        /// waits for a reply.
        /// </summary>
        void  WaitForCommandExecutionOrTimeout()
        {
        }

        /// <summary>
        /// Reads from the port until all read so far ends in CRLF, so a reply that comes in several
        /// reads is returned whole.
        /// </summary>
        string ReadReply()
        {
            byte[] bFrom = new byte[1024];
            StringBuilder stringBuilder = new StringBuilder();
            do
            {
                int q = Port.Read(bFrom, 0, bFrom.Length);
                stringBuilder.Append(System.Text.Encoding.UTF8.GetString(bFrom, 0, q));
            }
            while (!CheckIfDataFinishDownloading(stringBuilder.ToString()));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sends the TareCommand and waits for result.
        /// </summary>
        /// <exception cref="TareScaleException">
        /// when the scale does not confirm the tare, reports that the tare range was exceeded or reports a tare timeout
        /// </exception>
        public override void Tare()
        {
            // Continuous mode is switched off during the command so streamed frames do not mix
            // with the reply. It is restored at the end, also when an exception is thrown.
            bool currentContStatus = _cintinuesReading;
            if (currentContStatus)
                DisableContinuesReading();
            
            try
            {
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer ();
            Port.Write(RadwagConstants.TareCommand, 0, RadwagConstants.TareCommand.Length);

            string data = ReadReply();

            Log.Info("Tare response1: {0}", data);
            // The first line only acknowledges the command. The result of the tare comes on a
            // second line. For example, "T A" followed by "T v" means the tare range was exceeded.
            if (data.StartsWith(@"T A"))
            {
                data = ReadReply();

                if (data.StartsWith(@"T v"))
                {
                    throw new TareScaleException(Translator.CurrentTranslator.Translate("Tare range exceeded"));
                }
                else if (data.StartsWith(@"T E"))
                {
                    throw new TareScaleException(Translator.CurrentTranslator.Translate("Tare timeout"));
                }
            }
            else
            {
                throw new TareScaleException(Translator.CurrentTranslator.Translate("Tare not executed correctly"));
            }
            
            Log.Info("Tare response2: {0}", data);
            // The new tare value is read back until the reply ends in CRLF. An empty
            // string is raised when no OT frame is found.
            Port.Write(RadwagConstants.TareValueCommand, 0, RadwagConstants.TareValueCommand.Length);

            data = ReadReply();
            OnTareReading(new ScaleReadingEventArgs { ScaleReadingAsString = parseTareValue(data) }); 
            
            }
            finally
            {
            if (currentContStatus)
                EnableContinuesReading();
            }
        }

        /// <summary>
        /// This sends TareValueCommand and raises TareReading with the 12-character value field of
        /// the OT reply.
        /// </summary>
        public override void TareValue()
        {
            bool currentContStatus = _cintinuesReading;
            if (currentContStatus)
                DisableContinuesReading();

            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
            Port.Write(RadwagConstants.TareValueCommand, 0, RadwagConstants.TareValueCommand.Length);

            string data = ReadReply();
            Log.Info("Tare value response: {0}", data);

            OnTareReading(new ScaleReadingEventArgs { ScaleReadingAsString = parseTareValue(data) });

            if (currentContStatus)
                EnableContinuesReading();
        }

        /// <summary>
        /// Sends the ZeroingCommand and waits for result.
        /// </summary>
        /// <exception cref="ZeroingScaleException">
        /// when the scale does not confirm the zeroing, reports that the zeroing range was exceeded or reports a zeroing timeout
        /// </exception>
        public override void Zeroing()
        {
            bool currentContStatus = _cintinuesReading;
            if(currentContStatus)
                DisableContinuesReading();
            try
            {
            
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();

            Port.Write(RadwagConstants.ZeroingCommand, 0, RadwagConstants.ZeroingCommand.Length);

            string data = ReadReply();
            Log.Info("Zeroing response1: {0}", data);
            // This uses the same two-line reply scheme as Tare, with "Z" prefixes. "Z ^" means the
            // zeroing range was exceeded, and "Z E" means a timeout.
            if (data.StartsWith(@"Z A"))
            {
                data = ReadReply();

                if (data.StartsWith(@"Z ^"))
                {
                    throw new ZeroingScaleException(Translator.CurrentTranslator.Translate("Zeroing range exceeded"));
                }
                else if (data.StartsWith(@"Z E"))
                {
                    throw new ZeroingScaleException(Translator.CurrentTranslator.Translate("Zeroing timeout"));
                }
            }
            else
            {
                throw new ZeroingScaleException(Translator.CurrentTranslator.Translate("Zeroing not executed correctly"));
            }
            Log.Info("Zeroing response2: {0}", data);

            // The tare value is read again after zeroing. TareValue also toggles continuous mode,
            // but it is off at this point, so it does not switch it back on.
            TareValue();
            }
            finally
            {
            if (currentContStatus)
                EnableContinuesReading();
            }
        }

        /// <summary>
        /// Makes up to 3 attempts. After each failure the port is reconnected. If all 3 attempts
        /// fail, the method returns without an exception and continuous mode stays off.
        /// </summary>
        public override void EnableContinuesReading()
        {
            bool add = false;
            int counter = 0;
            while(!add && counter < 3) {

                try
                {
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    Port.Write(RadwagConstants.ContinouesReading, 0, RadwagConstants.ContinouesReading.Length);

                    string response = ReadReply();

                    Log.Info("Enable continues reading response: {0}", response);
                    _cintinuesReading = true;

                    // A new delegate is added on each successful call. Calling this twice without
                    // a disable in between makes each frame get handled twice.
                    Port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);
                    add = true;
                }
                catch (Exception exc)
                {
                    Log.Error("Error when stating continoues reading", exc);
                    Connect();
                }
                finally
                {
                    counter++;
                }
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread. The loop stops when continuous mode is turned
        /// off, so a disable does not leave it stuck on a partial frame.
        /// </summary>
        void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string response;
                // The port is read under the lock that DisableContinuesReading takes, and the
                // reading is raised after it is released, so a listener that waits for the thread
                // of a command does not block that command.
                lock (_portLock)
                {
                if (!_cintinuesReading || !Port.IsOpen || Port.BytesToRead <= 0)
                {
                    return;
                }

                byte[] bFrom = new byte[1024];
                int q = Port.Read(bFrom, 0, bFrom.Length);
                if (q == 0)
                    return;

                response = System.Text.Encoding.UTF8.GetString(bFrom, 0, q);

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(response);
                while (!CheckIfDataFinishDownloading(stringBuilder.ToString()) && _cintinuesReading)
                {

                    bFrom = new byte[1024];
                    q = Port.Read(bFrom, 0, bFrom.Length);
                    if (q == 0)
                        continue;
                    response = System.Text.Encoding.UTF8.GetString(bFrom, 0, q);
                    stringBuilder.Append(response);
                }
                response = stringBuilder.ToString();
                }
                Log.Info("Data from scale: {0}", response);

                // Frames shorter than one 21-character SI record are skipped instead of being
                // reported as 0.
                if (response.Length < 21)
                {
                    return;
                }

                var parsedReading = this.parseWeight(response);
                Log.Trace("Parsed: {0}", parsedReading);
                OnScaleContinuesReading(new ScaleReadingEventArgs() { ScaleReading = parsedReading });
            }
            catch(Exception exc)
            {
                // On an error the handler unsubscribes itself and restarts continuous mode, which
                // also clears the buffers and resends the command.
                Log.Error("Error on bg worker2", exc);
                lock (_portLock)
                {
                Port.DataReceived -= new SerialDataReceivedEventHandler(Port_DataReceived);
                if (_cintinuesReading)
                    EnableContinuesReading();
                }
            }
        }

        public override void DisableContinuesReading()
        {
            try
            {
                // The handler is removed before the disable command is written so the handler does
                // not take the command's reply.
                lock (_portLock)
                {
                    Port.DataReceived -= new SerialDataReceivedEventHandler(Port_DataReceived);
                    _cintinuesReading = false;
                }
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                Port.Write(RadwagConstants.DisableContinouesReading, 0, RadwagConstants.DisableContinouesReading.Length);

                string response = ReadReply();
                Log.Info("Disable continues reading response: {0}", response);
            }
            catch (Exception exc)
            {
                Log.Error("disable continues read", exc);
            }

            // The flag is cleared even if the exchange fails, so later commands do not try to
            // re-enable streaming.
            _cintinuesReading = false;
        }

        /// <summary>
        /// Reads a 21-character record that starts at "SI". The sign is at offset 5, and the digits
        /// are at offsets 6 to 14 and are trimmed before parsing. It throws when the record is
        /// missing or cannot be parsed.
        /// </summary>
        private double  parseWeight(string scaleResponse)
        {
            try
            {
                var index = scaleResponse.IndexOf("SI");
                if (index >=0 && scaleResponse.Length >= index + 21)
                {
                    var  buffer = scaleResponse.Substring(index, 21);
                    
                    char sign = buffer[5];
                    var stabOrUnstab = buffer.Substring(6, 9);
                    
                    double result = NumberParser.ParseToDouble(stabOrUnstab.Trim());
                    if (sign == '-')
                    {
                        result *= -1;
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error("parseWeight error", e);
                throw;
            }

            throw new FormatException("No weight record in: " + scaleResponse);
        }

        /// <summary>
        /// Returns the 12 characters at offsets 3 to 14 of a 19-character record that starts at
        /// "OT", without trimming them. It returns an empty string when no such record is found.
        /// </summary>
        private string parseTareValue(string scaleResponse)
        {
            try
            {
                var index = scaleResponse.IndexOf("OT");
                if (index >= 0 && scaleResponse.Length >= index + 19)
                {
                    var buffer = scaleResponse.Substring(index, 19);

                    return buffer.Substring(3, 12);
                }
            }
            catch (Exception e)
            {
                Log.Error("parseWeight error", e);
            }

            return "";
        }
    }
}
