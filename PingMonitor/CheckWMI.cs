/*
 * Runs a WQL query against a remote host's WMI namespace and judges the rows in one of two ways:
 * the largest value of one property compared with Threshold, or the row count compared with Count.
 * CheckNow connects a ManagementScope built from Host and Namespace, applies Timeout to both the
 * connection and the search, then branches on Type. When a result breaks the rule, it sets
 * LastMessage and throws NoLogException. A passing MAX check still reports the maximum in
 * LastMessage. CreateMenu adds a separator and an entry that restarts Host.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Management;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace PingMonitor
{
    /// <summary>
    /// OptIn means only members marked with JsonProperty are read from or written to the JSON
    /// configuration.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CheckWMI : Check
    {
        [JsonProperty(Required = Required.Always)]
        public string Host { get; set; }

        /// <summary>
        /// Timeout is in milliseconds, and the same value limits both the scope connection and the
        /// searcher.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(15000)]
        public int Timeout { get; set; } = 15000;

        [JsonProperty(Required = Required.Always)]
        public string Wql { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue("root\\cimv2")]
        public string Namespace { get; set; } = @"root\cimv2";

        [JsonProperty(Required = Required.Always, DefaultValueHandling = DefaultValueHandling.Include), JsonConverter(typeof(StringEnumConverter))]
        public WMIType Type { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        public string Property { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        public decimal Threshold { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        public int Count { get; set; }

        public override void CheckNow()
        {
            LastMessage = null;
            OneTimeMessage = null;
            // With Host "srv1" and the default Namespace, the path becomes \\srv1\root\cimv2.
            ManagementScope m = new ManagementScope($@"\\{Host}\{Namespace}")
            {
                Options = { Timeout = TimeSpan.FromMilliseconds(Timeout) }
            };
            // Connecting before the searcher is built makes an unreachable host or a bad namespace
            // fail here rather than inside the query.
            m.Connect();

            ObjectQuery oq = new ObjectQuery(Wql);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(m, oq)
            {
                Options = { Timeout = TimeSpan.FromMilliseconds(Timeout) }
            })
            {
                switch (Type)
                {
                    case WMIType.MAX:
                        // Because max starts at 0, an empty result set yields 0, which passes for
                        // any Threshold of zero or more.
                        ulong max = 0;
                        using (ManagementObjectCollection rows = searcher.Get())
                            foreach (ManagementObject o in rows.OfType<ManagementObject>())
                            {
                                // Convert.ToUInt64 turns a null property value into 0. A negative
                                // value throws OverflowException, and a missing property name
                                // throws from the Properties indexer.
                                ulong v = Convert.ToUInt64(o.Properties[Property].Value);
                                max = Math.Max(max, v);
                            }
                        // For example, rows with values 40 and 90 and a Threshold of 80 give max
                        // 90, which is over 80, so the check fails with MaxValueOver.
                        if (max > Threshold)
                        {
                            LastMessage = String.Format(Properties.Resources.MaxValueOver, max, Threshold);
                            throw new NoLogException();
                        }
                        else
                            LastMessage = String.Format(Properties.Resources.MaxValue, max);
                        break;

                    case WMIType.COUNT:
                        int i;
                        using (ManagementObjectCollection rows = searcher.Get())
                            i = rows.OfType<ManagementObject>().Count();
                        // The count must match exactly: 3 rows against a Count of 2 fails just as
                        // 1 row does. On success LastMessage stays null.
                        if (i != Count)
                        {
                            LastMessage = String.Format(Properties.Resources.BadCount, i, Count);
                            throw new NoLogException();
                        }
                        break;
                    // Any Type value with no case above ends the check as a failure with
                    // UnknownFunction.
                    default:
                        LastMessage = Properties.Resources.UnknownFunction;
                        throw new NoLogException();
                }
            }
        }
        public override MenuItem CreateMenu()
        {
            MenuItem m = base.CreateMenu();
            m.MenuItems.AddRange(new MenuItem[] { new MenuItem("-"),
                                                  new MenuItem(Properties.Resources.RestartHost, RestartHost)});
            return m;
        }

        void RestartHost(object sender, EventArgs e)
        {
            Utils.RestartHost(Host);
        }
    }
}
