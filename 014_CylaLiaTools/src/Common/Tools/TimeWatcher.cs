/*
 * Measures elapsed time with a Stopwatch that starts at construction. LogTime stops it and writes
 * a trace line to the LogTime logger: the collected parameters followed by the elapsed time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace CylaLia.Tools.Common.Tools
{
    public class TimeWatcher
    {
        private static Logger _log = LogManager.GetLogger("LogTime");


        private Stopwatch _watch { get; set; }

        private List<string> _parameters { get; set; }

        public TimeWatcher()
        {
            this._watch = new Stopwatch();
            this._watch.Start();
            this._parameters = new List<string>();
        }

        public TimeWatcher(List<string> parameters)
        {
            this._watch = new Stopwatch();            
            this._watch.Start();
            // The caller's list is kept, not copied, so AddParameters also changes it.
            this._parameters = parameters;
        }

        public void AddParameters(string s)
        {
            _parameters.Add(s);
        }

        public void Start()
        {
            this._watch.Start();
        }

        /// <summary>
        /// Stop followed by Start keeps the accumulated time, so elapsed is not reset to zero.
        /// </summary>
        public void Restart()
        {
            this._watch.Stop();
            this._watch.Start();
        }

        public void Stop()
        {
            this._watch.Stop();
        }

        public void LogTime()
        {
            this._watch.Stop();
            _log.Trace(string.Format("{0}{1}", this.PreparingLogInfo(), this._watch.Elapsed));
        }

        /// <summary>
        /// Each parameter is followed by a comma, so ["a","b"] gives "a,b," and the elapsed time
        /// follows directly.
        /// </summary>
        private string PreparingLogInfo() {
            string result = "";
            foreach (string param in _parameters)
            {
                result += param + ',';
            }

            return result;
        }
    }
}
