/*
 * Example add-in that reports a TCP port open when a connection succeeds within five seconds.
 * Otherwise it throws NoStackTraceExceptionMsg, so the host logs the reason without a stack trace.
 */
using System;
using System.Net.Sockets;
using PMPluginInterface;

namespace PortAddIn
{
    /// <summary>
    /// Example add-in: Check("host:port") connects to that TCP port and fails when it is closed.
    /// </summary>
    public class PortCheck : IPM
    {
        TimeSpan _timeout;

        public void OnLoad()
        {
            _timeout = TimeSpan.FromSeconds(5);
        }

        public string Check(string args)
        {
            // An IPv6 address, which holds colons, fails this two-part test.
            string[] hostPort = (args ?? "").Split(':');
            if (hostPort.Length != 2 || !int.TryParse(hostPort[1], out int port))
                throw new NoStackTraceExceptionMsg("Expected host:port, got '" + args + "'");
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    if (!client.ConnectAsync(hostPort[0], port).Wait(_timeout))
                        throw new NoStackTraceExceptionMsg(args + " : no answer within " + _timeout.TotalSeconds + " s");
                }
                catch (AggregateException ex)
                {
                    // A refused or unresolvable connection comes out of Wait wrapped in an
                    // AggregateException.
                    throw new NoStackTraceExceptionMsg(args + " : " + ex.InnerException.Message);
                }
            }
            return args + " is open";
        }
    }
}
