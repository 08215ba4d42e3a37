/*
 * Separate exception type; its constructor only forwards the message to Exception.
 */
using System;

namespace CylaLia.Scales.Exceptions
{
    public class TareScaleException : Exception
    {
        public TareScaleException(String message)
            : base(message)
        {
        }
    }
}
