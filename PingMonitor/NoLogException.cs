using System;

namespace PingMonitor
{
    /// <summary>
    /// Thrown by a check that failed with LastMessage saying why; the engine counts the fail and
    /// alerts, but logs no error.
    /// </summary>
    public class NoLogException : Exception
    {
    }
}
