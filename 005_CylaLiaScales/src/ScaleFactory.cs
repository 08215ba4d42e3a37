using System;
using System.Collections.Generic;
using System.IO.Ports;
using CylaLia.Scales.Exceptions;
using CylaLia.Scales.Radwag;

namespace CylaLia.Scales
{
    /// <summary>
    /// Creates a connected scale driver for a maker and an interface from the settings that the
    /// interface's settings control stores.
    /// </summary>
    public static class ScaleFactory
    {
        /// <summary>
        /// RS232 reads scaleComPort, scaleBaundRate, scaleParity, scaleStopBits and scaleDataBits
        /// (parity and stop bits as enum names); Tcp reads scaleIPAddress and scaleIPPort.
        /// </summary>
        /// <exception cref="InvalidScaleException">for a maker or interface without a driver</exception>
        public static BaseScale GetScale(SupportedScales scale, ConnectionInterface connectionInterface, Dictionary<string, string> config)
        {
            BaseScale result = null;
            if (scale == SupportedScales.Radwag)
            {
                if (connectionInterface == ConnectionInterface.RS232)
                {
                    result = new RadwagSerialScale2(config["scaleComPort"],
                        int.Parse(config["scaleBaundRate"]),
                        (Parity)Enum.Parse(typeof(Parity), config["scaleParity"]),
                        (StopBits)Enum.Parse(typeof(StopBits), config["scaleStopBits"]),
                        int.Parse(config["scaleDataBits"]));
                }
                else if (connectionInterface == ConnectionInterface.Tcp)
                {
                    result = new RadwagTcpScale();
                    result.SetConfiguration(config);
                }
            }

            if (result == null)
            {
                throw new InvalidScaleException("Unsupported scale: " + scale + " over " + connectionInterface);
            }

            result.Interface = connectionInterface;
            return result;
        }
    }
}
