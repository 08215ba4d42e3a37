/*
 * Defines an exception type that takes no message and carries no data of its own.
 */
using System;

namespace NewWebAPIClients.Exceptions
{
    public class PropertyNotSetException : Exception
    {
        public PropertyNotSetException()
        {
        }
    }
}
