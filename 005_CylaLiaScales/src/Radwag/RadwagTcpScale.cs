/*
 * Drives a scale over TCP by writing command byte arrays from RadwagConstants to a network stream
 * and interpreting the text replies. GetStableWeight reads its reply synchronously. Tare, tare
 * value, zeroing and continuous reading instead write a command, record it in _currentAction, and
 * let one asynchronous read chain deliver reply lines through ScaleMessageReceived. The class
 * subscribes to its own event, and that handler keeps the reply lines whose prefix fits the
 * current action and then moves the state on; for example, a finished tare triggers a tare value
 * query, and its answer re-enables continuous reading. SetConfiguration must run first, because it
 * opens the connection every command writes to.
 */
using CylaLia.Tools.CF;
using CylaLia.Scales.Events;
using CylaLia.WebAPI.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CylaLia.Scales.Radwag
{
    public class RadwagTcpScale : BaseTcpScale
    {
        Regex r = new Regex(@"(\d+(.\d+)?)");
        List<string> _messages = new List<string>();

        /// <summary>
        /// Tells the event handler which command's reply to expect; it selects the prefix filter in
        /// RadwagTcpScale_ScaleMessageReceived and is advanced by the Handle methods.
        /// </summary>
        private CurrentAction _currentAction;
        // Guards _currentAction and the command written with it against the read callback.
        private readonly object _actionLock = new object();
        /// <summary>
        /// Stream the read chain was started on; compared with ns so that after Connect replaces ns
        /// a new chain is started.
        /// </summary>
        private NetworkStream _readingStream;
        /// <summary>
        /// Set while continuous reading is requested; Tare, TareValue and Zeroing send the disable
        /// command first when it is set.
        /// </summary>
        private bool _cintinuesReading;
        private int counter;
        private NetworkStream ns;
        private StreamReader reader;
        private StreamWriter writer;
        public RadwagTcpScale()
        {
            // Subscribing to its own event routes every reply batch from ReadCallback into the
            // state handler.
            ScaleMessageReceived += RadwagTcpScale_ScaleMessageReceived;
        }
        protected sealed override bool CheckIfDataFinishDownloading(string readData)
        {
            // A reply counts as complete only once its CR LF terminator has arrived.
            return readData.EndsWith("\r\n");
        }
        /// <summary>
        /// Reads until the reply ends with CR LF, so a reply split across packets is parsed whole.
        /// </summary>
        public sealed override double GetStableWeight()
        {
            ns.Write(RadwagConstants.GetStableWeightCommand, 0, RadwagConstants.GetStableWeightCommand.Length);

            var bytes = new byte[1024];
            var c = ns.Read(bytes, 0, bytes.Length);

            string readData = Encoding.UTF8.GetString(bytes, 0, c);
            // A read of 0 bytes means the peer closed, so the loop stops instead of waiting for a
            // terminator that will not come.
            while (c > 0 && !CheckIfDataFinishDownloading(readData))
            {
                c = ns.Read(bytes, 0, bytes.Length);
                readData += Encoding.UTF8.GetString(bytes, 0, c);
            }

            WaitForCommandExecutionOrTimeout();

            // Throws when the reply is too short or cannot be parsed.
            return parseWeight(readData);

        }

        private void WaitForCommandExecutionOrTimeout()
        {
        }

        public override void Tare()
        {
            // DisableContinuesReading also sets _currentAction, which the locked block below then
            // overwrites with Tare.
            if (_cintinuesReading)
            {
                DisableContinuesReading();
            }
            // Setting the action and writing the command under one lock keeps the callback from
            // matching this reply against the previous action.
            lock (_actionLock)
            {
            _currentAction = CurrentAction.Tare;
            ns.Write(RadwagConstants.TareCommand, 0, RadwagConstants.TareCommand.Length);
            ExecuteReadAsync();
            }
        }

        /// <summary>
        /// Starts the read chain once per stream; ReadCallback re-arms itself with the same buffer,
        /// so later commands reuse that chain.
        /// </summary>
        private void ExecuteReadAsync()
        {
            // Returns early when a chain already runs on this stream, so repeated commands do not
            // start overlapping reads.
            if (_readingStream == ns)
                return;
            _readingStream = ns;
            // This buffer is passed as the async state and reused by every later read in the
            // chain.
            var bytes = new byte[Connection.ReceiveBufferSize];
            ns.BeginRead(bytes, 0, bytes.Length, ReadCallback, bytes);
        }

        public override void TareValue()
        {
            if (_cintinuesReading)
            {
                DisableContinuesReading();
            }

            lock (_actionLock)
            {
            _currentAction = CurrentAction.TareValue;

            ns.Write(RadwagConstants.TareValueCommand, 0, RadwagConstants.TareValueCommand.Length);

            ExecuteReadAsync();
            }
        }

        public override void Zeroing()
        {
            if (_cintinuesReading)
            {
                DisableContinuesReading();
            }

            lock (_actionLock)
            {
            _currentAction = CurrentAction.Zeroing;

            ns.Write(RadwagConstants.ZeroingCommand, 0, RadwagConstants.ZeroingCommand.Length);

            ExecuteReadAsync();
            }
        }

        public override void EnableContinuesReading()
        {
            var started = false;
            // Allows three attempts; each failed attempt reconnects before the next, and if all
            // three fail the method returns without throwing.
            var counter = 0;
            while (!started && counter < 3)
            {
                try
                {
                    lock (_actionLock)
                    {
                    _cintinuesReading = true;

                    _currentAction = CurrentAction.EnableContinuesReading;

                    ns.Write(RadwagConstants.ContinouesReading, 0, RadwagConstants.ContinouesReading.Length);

                    // After Connect has replaced ns, this starts a fresh chain on the new stream.
                    ExecuteReadAsync();
                    started = true;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error when stating continoues reading", e);
                    Connect();
                }
                counter++;
            }
        }

        /// <summary>
        /// Handles asynchronous read - not sure if proper place for it, but this function follows EnableContinuesReading
        /// </summary>
        /// <param name="result"></param>
        private void ReadCallback(IAsyncResult result)
        {
            var buffer = result.AsyncState as byte[];
            // EndRead returns 0 when the peer closes and throws once Dispose has closed the stream
            // or the connection breaks; the read chain ends in each case.
            int count;
            try
            {
                count = ns.EndRead(result);
            }
            catch (Exception e)
            {
                Log.Debug("Read from scale ended: {0}", e.Message);
                return;
            }
            if (count == 0)
                return;
            var data = Encoding.UTF8.GetString(buffer, 0, count);
            // data LOOK LIKE :
            //SI -0.0000\r\n    SI -0.0000\r\n    SI -0.0000\r\n 
            //OR :
            //T D\r\n
            var splittedMessages = data.Split('\r');
            // Trimming removes the \n left after each split, and empty pieces are dropped; for
            // example "T D\r\n" splits into "T D" and "\n", and only "T D" remains. Each read is
            // split on its own, so a line cut across two reads arrives as two fragments.
            splittedMessages =  splittedMessages.Select(el => el.Trim()).Where(el1 => !string.IsNullOrEmpty(el1)).ToArray();
            // Handlers run synchronously on the callback's thread before the next read is armed,
            // so slow handlers delay further reads.
            OnScaleMessageReceived(this, new ScaleMessageEventArgs(new List<string>(splittedMessages)));
            // Re-arms the chain with the same buffer; the chain continues until EndRead fails or
            // returns 0.
            ns.BeginRead(buffer, 0, buffer.Length, ReadCallback, buffer);
        }

        public override void DisableContinuesReading()
        {
            try
            {
                lock (_actionLock)
                {
                // Records the action so the "C0" acknowledgement is matched; a failed write is
                // only logged, and the flag stays cleared.
                _cintinuesReading = false;

                _currentAction = CurrentAction.DisableContinuesReading;

                ns.Write(RadwagConstants.DisableContinouesReading, 0, RadwagConstants.DisableContinouesReading.Length);
                }
            }
            catch (Exception e)
            {
                Log.Error("disableread", e);
            }
        }

        /// <summary>
        /// SetConfiguration dienes all variables in order to properly communicate with scale. 
        /// </summary>
        /// <param name="config">Holds the scale IP address and port.</param>
        public override void SetConfiguration(Dictionary<string, string> config)
        {
            base.SetConfiguration(config);
            // A missing key throws KeyNotFoundException and a non-numeric port throws
            // FormatException before any connection is attempted.
            ServerAddress = config["scaleIPAddress"];
            ServerPort = int.Parse(config["scaleIPPort"]);
            Connect();
        }

        /// <summary>
        /// Connects to scale.
        /// </summary>
        private void Connect()
        {
            // The TcpClient constructor connects immediately, so an unreachable address throws
            // here.
            Connection = new TcpClient(ServerAddress, ServerPort);
            // 5000 ms; this bounds the synchronous Read calls in GetStableWeight.
            Connection.ReceiveTimeout = 5000;
            ns = Connection.GetStream();
        }

        public override void Dispose(bool disposing)
        {
            ns.Dispose();
            base.Dispose(disposing);
        }


        /// <summary>
        /// parseWeight gets weight from scale. 
        /// </summary>
        /// <param name="scaleResponse">got from scale, represends current scale weight in grams</param>
        /// <returns></returns>
        private double parseWeight(string scaleResponse)
        {
            try
            {
                // Fixed column layout: index 5 holds the sign and the 9 characters from index 6
                // hold the number. A reply shorter than 15 characters throws, and the exception is
                // logged and rethrown.
                var sign = scaleResponse[5]; // sign

                var weightValueString = scaleResponse.Substring(6, 9); // number

                var weight = NumberParser.ParseToDouble(weightValueString.Trim());
                if (sign == '-')
                {
                    weight *= -1;
                }
                return weight;
            }
            catch (Exception e)
            {
                Log.Error("parseWeight error", e);
                throw;
            }
        }
        
        /// <summary>
        /// parseWeight gets tare from scale. 
        /// </summary>
        /// <param name="scaleResponse">got from scale, represends current scale tare in grams</param>
        /// <returns></returns>
        private string parseTareValue(string scaleResponse)
        {
            try
            {
                // Returns 12 characters from index 3 without trimming; a reply shorter than 15
                // characters is logged and yields an empty string.
                return scaleResponse.Substring(3, 12); // number
            }
            catch (Exception e)
            {
                Log.Error("parseWeight error", e);
            }

            return "";
        }

        public event EventHandler<ScaleMessageEventArgs> ScaleMessageReceived;

        private void OnScaleMessageReceived(object sender, ScaleMessageEventArgs e)
        {
            // Copying to a local keeps a concurrent unsubscribe between the check and the call
            // from leaving a null handler.
            var handler = ScaleMessageReceived;
            handler?.Invoke(sender, e);
        }

        private void RadwagTcpScale_ScaleMessageReceived(object sender, ScaleMessageEventArgs e)
        {
            // Holds _actionLock while handlers run; handlers that call EnableContinuesReading or
            // TareValue take the same lock again, which works because Monitor locks are reentrant
            // on one thread.
            lock (_actionLock)
            {
            // Tare, EnableContinuesReading, DisableContinuesReading and Zeroing pass their
            // filtered list even when it is empty; TareValue and ContinuesReading act only on the
            // first matching line.
            if (_currentAction == CurrentAction.Tare)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("T"));
                HandleTare(new List<string>(validMessages));
                return;
            }

            if (_currentAction == CurrentAction.TareValue)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("OT"));
                if (validMessages.Count() > 0)
                {
                    HandleTareValue(validMessages.First());
                    return;
                }
            }

            if (_currentAction == CurrentAction.EnableContinuesReading)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("C1"));
                HandleEnableContinuesReading(new List<string>(validMessages));
                return;
            }

            // Only the first SI line of a batch is used, so a read holding three frames reports
            // one weight.
            if (_currentAction == CurrentAction.ContinuesReading)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("SI"));
                if (validMessages.Count() > 0)
                {
                    HandleContinuous(validMessages.First());
                    return;
                }
            }
            if (_currentAction == CurrentAction.DisableContinuesReading)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("C0"));
                HandleDisableContinuesReading(new List<string>(validMessages));
                return;
            }

            if (_currentAction == CurrentAction.Zeroing)
            {
                var validMessages = e.Messages.Where(el => el.StartsWith("Z"));
                HandleZeroing(new List<string>(validMessages));
                return;
            }
            }
        }

        private void HandleContinuous(string message)
        {
            double weight;
            try
            {
                weight = parseWeight(message);
            }
            catch (Exception e)
            {
                // A frame that cannot be read is reported as an error, not as a weight.
                OnScaleError(this, new ScaleErrorEventArgs(e.Message));
                return;
            }
            Log.Debug("Parsed: {0}", weight);
            OnScaleContinuesReading(new ScaleReadingEventArgs() { ScaleReading = weight });
        }

        private void HandleEnableContinuesReading(List<string> list)
        {
            // "C1 I" leaves the action unchanged, so SI frames are not handled until a later
            // command; only "C1 A" switches to ContinuesReading.
            if (list.Contains("C1 I"))
            {
                return;
            }
            if (list.Contains("C1 A"))
            {
                _currentAction = CurrentAction.ContinuesReading;
            }
        }

        private void HandleDisableContinuesReading(List<string> list)
        {
            if (list.Contains("C0 I"))
            {
                return;
            }
            // Only "C0 A" returns the state to None; any other reply leaves
            // DisableContinuesReading in place.
            if (list.Contains("C0 A"))
            {
                _currentAction = CurrentAction.None;
            }
        }

        private void HandleTare(List<string> messages)
        {
            // Each failure code raises a translated error and restarts continuous reading; a list
            // with none of the four codes changes nothing.
            if (messages.Contains("T v"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Tare range exceeded")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("T E"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Tare timeout")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("T I"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Tare command unavailable")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("T D"))
            {
                // Sleeps on the read callback thread while holding _actionLock, so no reply is
                // processed during these 100 ms; TareValue then asks for the tare, and its handler
                // restarts continuous reading.
                Thread.Sleep(100);
                TareValue();
            }
        }

        private void HandleZeroing(List<string> messages)
        {
            if (messages.Contains("Z ^"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Zeroing range exceeded")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("Z E"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Zeroing timeout")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("Z I"))
            {
                OnScaleError(this, new ScaleErrorEventArgs(Translator.CurrentTranslator.Translate("Zeroing not executed correctly")));
                EnableContinuesReading();
                return;
            }
            if (messages.Contains("Z D"))
            {
                // Success reports a tare reading of zero with the fixed text "0kg" instead of
                // querying the scale.
                OnTareReading(new CylaLia.Scales.Events.ScaleReadingEventArgs() { ScaleReading = 0, ScaleReadingAsString = "0kg" });
                EnableContinuesReading();
            }
        }

        private void HandleTareValue(string message)
        {
            // The caller already filters on "OT", so this check holds for every message passed in
            // from the state handler.
            if (message.StartsWith("OT"))
            {
                var tareValue = parseTareValue(message);
                // ScaleReading keeps its default; only the string from parseTareValue is set, and
                // that string is empty when the reply was too short.
                OnTareReading(new CylaLia.Scales.Events.ScaleReadingEventArgs() { ScaleReadingAsString = tareValue });
                EnableContinuesReading();
                return;
            }
        }
    }
}
