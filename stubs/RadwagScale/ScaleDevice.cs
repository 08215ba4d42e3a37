// Stand-in for a Radwag scale (a device): the weighing state and the commands of its text protocol
// (SI, T, OT, Z; C1/C0 are kept per connection by ScalePeer). Replies are built from the state.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RadwagScale
{
    /// <summary>
    /// A 60 kg scale with a simulated load on its pan. Masses are in kg, shown to 0.001 kg.
    /// Zeroing is allowed within 2% of the capacity and clears the tare; taring needs a gross
    /// mass above zero and within the capacity.
    /// </summary>
    public class ScaleDevice
    {
        public const double Capacity = 60.0;
        public const double ZeroRange = Capacity * 0.02;

        readonly object _lock = new object();
        double _load;
        double _zero;
        double _tare;

        public ScaleDevice(double load)
        {
            _load = load;
        }

        /// <summary>
        /// Mass on the pan, from the scale's calibrated zero.
        /// </summary>
        public double Load
        {
            get { lock (_lock) { return _load; } }
            set { lock (_lock) { _load = value; } }
        }

        public double Tare
        {
            get { lock (_lock) { return _tare; } }
        }

        public double Net
        {
            get { lock (_lock) { return _load - _zero - _tare; } }
        }

        /// <summary>
        /// Runs one command line (without its CR LF) and returns the reply lines in order.
        /// </summary>
        public List<string> Execute(string command)
        {
            lock (_lock)
            {
                switch (command)
                {
                    case "SI":
                        return new List<string> { MassFrame() };
                    case "OT":
                        return new List<string> { string.Format(CultureInfo.InvariantCulture, "OT {0,9:0.000} kg  ", _tare) };
                    case "T":
                        double gross = _load - _zero;
                        if (gross <= 0 || gross > Capacity)
                        {
                            return new List<string> { "T A", "T v" };
                        }
                        _tare = gross;
                        return new List<string> { "T A", "T D" };
                    case "Z":
                        if (Math.Abs(_load) > ZeroRange)
                        {
                            return new List<string> { "Z A", "Z ^" };
                        }
                        _zero = _load;
                        _tare = 0;
                        return new List<string> { "Z A", "Z D" };
                    default:
                        return new List<string> { "ES" };
                }
            }
        }

        /// <summary>
        /// "SI", space, stability (space: stable), space, sign, 9-character net mass, space,
        /// 3-character unit: 19 characters before CR LF.
        /// </summary>
        public string MassFrame()
        {
            lock (_lock)
            {
                double net = _load - _zero - _tare;
                return string.Format(CultureInfo.InvariantCulture, "SI   {0}{1,9:0.000} kg ", net < 0 ? '-' : ' ', Math.Abs(net));
            }
        }
    }
}
