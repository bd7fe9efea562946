/*
 * Declares the WMIType enumeration, with exactly two members: MAX and COUNT.
 */
namespace PingMonitor
{
    public enum WMIType { MAX, COUNT }
}
