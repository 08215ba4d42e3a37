/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace CylaLia.Scales.Exceptions
{
    public class InvalidScaleException : Exception
    {
        public InvalidScaleException(String message)
            : base(message)
        {
        }
    }
}
