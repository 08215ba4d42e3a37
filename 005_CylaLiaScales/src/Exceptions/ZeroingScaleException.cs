/*
 * Distinct exception type that only hands its message to Exception.
 */
using System;

namespace CylaLia.Scales.Exceptions
{
    public class ZeroingScaleException : Exception
    {
        public ZeroingScaleException(String message)
            : base(message)
        {
        }
    }
}
