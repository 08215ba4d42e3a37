/*
 * Provides the shared base for scale drivers: a lazily created logger, status flags for the last
 * command and for errors, and events for continuous readings, tare readings and errors, all of
 * which are dropped while PauseEvents is set. BaseSerialPortScale adds a serial port built from
 * stored settings, opened by Connect and rebuilt on demand by the Port getter. Incoming serial
 * data is gathered in a buffer until the driver's end-of-reply check passes. The whole reply is
 * then published through DataReceived and the ContinuesReading event, and CommandExecuted is set,
 * which is the flag WaitForCommandExecutionOrTimeout polls for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;
using CylaLia.Scales.Events;
using NLog;

namespace CylaLia.Scales
{
    public abstract class BaseScale:IDisposable
    {
        NLog.Logger _log;
        public NLog.Logger Log
        {
            get
            {
                // The logger is fetched on first use and cached, and every instance asks for the
                // same "Scales" logger name.
                if (_log == null)
                {
                    _log = LogManager.GetLogger("Scales");
                }
                return _log;
            }
        }

        /// <summary>
        /// true when last command was successfully executed
        /// </summary>
        public bool CommandExecuted { get; internal set; }

        /// <summary>
        /// true when any error occured
        /// </summary>
        public bool ErrorOccured { get; internal set; }

        /// <summary>
        /// timeout in miliseconds used when waiting for the response
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Data received while executing command
        /// </summary>
        public string DataReceived { get; internal set; }

        /// <summary>
        /// Scale interface used
        /// </summary>
        public ConnectionInterface Interface { get; set; }
        
        public void Dispose()
        {
            Dispose(true);
        }

        public event EventHandler<ScaleReadingEventArgs> ScaleContinuesReading;

        protected void OnScaleContinuesReading(ScaleReadingEventArgs args)
        {
            // While PauseEvents is true a reading is dropped rather than queued, so listeners miss
            // any reading taken during a command.
            if (PauseEvents)
                return;
            if (ScaleContinuesReading != null)
            {
                ScaleContinuesReading(this, args);
            }
        }


        /// <summary>
        /// Disables scale events. Used when executing commands and we have to be wait for command result
        /// </summary>
        public bool PauseEvents { get; set; }

        public event EventHandler<ScaleReadingEventArgs> TareReading;

        protected void OnTareReading(ScaleReadingEventArgs args)
        {
            if (PauseEvents)
                return;
            if (TareReading != null)
            {
                TareReading(this, args);
            }
        }

        protected void OnScaleError(object sender, ScaleErrorEventArgs args)
        {
            if (PauseEvents)
                return;

            // Unlike the other raisers, this one passes on the sender chosen by the caller rather
            // than this scale.
            if (ScaleError != null)
            {
                ScaleError(sender, args);
            }

        }

        public event EventHandler<ScaleErrorEventArgs> ScaleError;

        public abstract void SetConfiguration(Dictionary<string,string> config);

        public abstract void Dispose(bool disposing);

        protected abstract bool CheckIfDataFinishDownloading(string readData);

        public abstract double GetStableWeight();

        public abstract void Tare();

        public abstract void Zeroing();

        public abstract void EnableContinuesReading();

        public abstract void DisableContinuesReading();

        public abstract void TareValue();

    }

    public abstract class BaseSerialPortScale : BaseScale
    {
        StringBuilder _dataBuffer = new StringBuilder();

        private SerialPort _connectionPort = null;

        protected void SetPort(string comPort, int baudRate, Parity parity, StopBits stopBits, int dataBits)
        {
            ComPort = comPort;
            BaudRate = baudRate;
            Parity = parity;
            StopBits = stopBits;
            DataBits = dataBits;
            // Connect runs at once, so calling SetPort with new settings reopens the port with
            // them.
            Connect();
            
        }

        protected void Connect()
        {
            // Any earlier port is closed and released first, so this object never holds two open
            // ports.
            DisposeSerialPort();

            _connectionPort = new SerialPort(ComPort, BaudRate, Parity, DataBits, StopBits);
            _connectionPort.ErrorReceived += _connectionPort_ErrorReceived;
            _connectionPort.ReadTimeout = 5000;
            _connectionPort.WriteTimeout = 5000;
            try
            {
                _connectionPort.Open();
            }
            catch (Exception ex)
            {
                // A failed Open is logged and flagged in ErrorOccured instead of being thrown, and
                // the unopened SerialPort object stays in the field.
                Log.Error("Error on port setting", ex);
                 ErrorOccured = true;
            }
            // CommandExecuted is cleared after both success and failure, so a later wait does not
            // see a stale completion.
            CommandExecuted = false;
        } 


        /// <summary>
        /// current serial port
        /// </summary>
        public SerialPort Port
        {
            get
            {
                // The port is built only when the field is null, and a failed Open leaves it set,
                // so this getter can return a closed port and callers need to check IsOpen.
                if (_connectionPort == null)
                {
                    SetPort(ComPort, BaudRate, Parity, StopBits, DataBits);
                }
                return _connectionPort;
            }
        }

        public string ComPort { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }

        void _connectionPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            ErrorOccured = true;
            Log.Error("Error on serial port: {0}", e.EventType);
        }

        void _connectionPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var data = _connectionPort.ReadExisting();
            _dataBuffer.Append(data);
            Log.Debug("Data received: {0}", data);
            // The end check is given only the newest chunk, while the published reply is the whole
            // buffer; with a CRLF check, chunks "SI " and "12.5 g\r\n" publish "SI 12.5 g\r\n".
            if (CheckIfDataFinishDownloading(data))
            {
                DataReceived = _dataBuffer.ToString();
                OnContinuesReading(this, new ScaleReadingEventArgs() { ScaleReadingAsString = _dataBuffer.ToString() });
                // The buffer is emptied only after listeners have run, so the next reply starts
                // from nothing.
                _dataBuffer.Length = 0;
                CommandExecuted = true;
            }
        }

        internal event EventHandler<ScaleReadingEventArgs> ContinuesReading;

        protected void  OnContinuesReading(object sender, ScaleReadingEventArgs e)
        {
            if (ContinuesReading != null)
            {
                // The delegate is copied to a local before it is invoked.
                var handler = ContinuesReading;
                if (handler != null)
                {
                    handler(sender, e);
                }
            }
        }

        protected void WaitForCommandExecutionOrTimeout()
        {
            // Spins without sleeping until a reply completes, an error is flagged or 15 seconds
            // pass, and the Timeout property is not consulted; neither flag is cleared here, so
            // one left set earlier makes it return at once.
            DateTime start = DateTime.Now;
            DateTime curTime;
            do
            {
                if (CommandExecuted || ErrorOccured)
                    break;
                curTime = DateTime.Now;
            } while (curTime.Subtract(start) < new TimeSpan(0, 0, 15));
        }


        void DisposeSerialPort()
        {
            if (_connectionPort != null)
            {
                // Errors while closing are swallowed, and if Close throws, the field keeps the old
                // port.
                try
                {
                        _connectionPort.Close();
                        _connectionPort.ErrorReceived -= _connectionPort_ErrorReceived; ;
                        _connectionPort.Dispose();
                        _connectionPort = null;
                }
                catch { }
            }
        }

        #region maybe_move_to_parent_classes
        public override void SetConfiguration(Dictionary<string, string> config)
        {
        }

        public override void Dispose(bool disposing)
        {
            // Disposing only releases the serial port, and the disposing argument is not used.
            DisposeSerialPort();
        }
        #endregion
    }
}
