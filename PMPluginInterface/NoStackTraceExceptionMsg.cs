/*
 * Exception subclass whose sole constructor forwards its message to the base Exception.
 */
using System;

namespace PMPluginInterface
{
    public class NoStackTraceExceptionMsg: Exception
    {
        public NoStackTraceExceptionMsg(string message) : base(message) { }
    }
}
