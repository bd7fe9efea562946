/*
 * Loads a JSON list whose $type fields pick a WMI check and a WinSCP check. It then runs the WMI
 * check through PingMonitorEngine.RunCheck against a file-based WMI host. The tests verify how
 * fails count up, how a failed query is logged, and how a pass resets the count. They also verify
 * that reloading carries each check's state into the new objects, while a bad file leaves the
 * current list in place.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Core;
using Xunit;

namespace PingMonitor.Tests
{
    public class EngineTests
    {
        const string List = @"[
  { ""$type"": ""PingMonitor.CheckWMI, PingMonitor"", ""Name"": ""disk"", ""Host"": ""server1"", ""Timeout"": 1000, ""Wql"": ""SELECT * FROM Win32_LogicalDisk"",
    ""Namespace"": ""root\\cimv2"", ""Type"": ""MAX"", ""Property"": ""FreeSpace"", ""Threshold"": 2000, ""Count"": 0 },
  { ""$type"": ""PingMonitor.CheckWinSCP, PingMonitor"", ""Name"": ""files"", ""Protocol"": ""Sftp"", ""Host"": ""localhost"", ""Port"": 2222, ""User"": ""pmtest"",
    ""Pass"": ""pmtest"", ""FingerPrint"": null, ""Type"": ""FILENOTEXISTS"", ""Directory"": ""/tmp"", ""OpenWinSCPSessionName"": null, ""SearchPattern"": null,
    ""NBDays"": 0, ""NBFiles"": 1, ""MinBytes"": 0, ""RecursiveDepth"": 0, ""MaxCount"": 10, ""KeepFileIfMatchContentRegex"": null,
    ""DiscardFileIfMatchContentRegex"": null, ""Charset"": null }
]";

        /// <summary>
        /// Each call makes a fresh WMI root in which server1 reports one disk with the given
        /// FreeSpace, and writes the list beside it.
        /// </summary>
        static string WriteList(string freeSpace)
        {
            string file = Path.Combine(Helpers.WmiHost("[{\"FreeSpace\":" + freeSpace + "}]"), "list.json");
            File.WriteAllText(file, List);
            return file;
        }

        [Fact]
        public void LoadsBothCheckTypesAndRunsThemThroughTheFailRules()
        {
            var log = Helpers.CaptureLog();
            string file = WriteList("3000");
            Assert.True(PingMonitorEngine.LoadList(file));
            Assert.Equal(new[] { typeof(CheckWMI), typeof(CheckWinSCP) }, PingMonitorEngine.Checks.Select(c => c.GetType()));
            CheckWMI wmi = (CheckWMI)PingMonitorEngine.Checks[0];

            PingMonitorEngine.RunCheck(wmi);
            // FreeSpace 3000 is above the threshold of 2000, so the MAX check fails, and each run
            // adds one to NbFails.
            PingMonitorEngine.RunCheck(wmi);
            Assert.Equal(2, wmi.NbFails);
            // A value over the threshold is a failed check but not an error, so nothing is logged
            // at Error level.
            Assert.DoesNotContain(log.GetEvents(), e => e.Level == Level.Error);

            wmi.Host = "unknown";
            // An unknown host makes the query itself fail. That still counts as a fail (3) and
            // logs exactly one Error carrying the exception.
            PingMonitorEngine.RunCheck(wmi);
            Assert.Equal(3, wmi.NbFails);
            Assert.StartsWith("The RPC server is unavailable", wmi.LastMessage);
            Assert.NotNull(log.GetEvents().Single(e => e.Level == Level.Error).ExceptionObject);

            wmi.Host = "server1";
            // A threshold equal to the value passes, since MAX fails only above it, and a pass
            // sets NbFails back to 0.
            wmi.Threshold = 3000;
            PingMonitorEngine.RunCheck(wmi);
            Assert.Equal(0, wmi.NbFails);
            Assert.Equal("maximum value 3000", wmi.LastMessage);
        }

        [Fact]
        public void ReloadKeepsEachCheckState()
        {
            string file = WriteList("3000");
            PingMonitorEngine.LoadList(file);
            Check disk = PingMonitorEngine.Checks[0];
            PingMonitorEngine.RunCheck(disk);

            // Loading again builds new check objects, which take NbFails, LastCheck and
            // LastMessage from the matching checks of the old list.
            Assert.True(PingMonitorEngine.LoadList(file));
            Check reloaded = PingMonitorEngine.Checks[0];
            Assert.NotSame(disk, reloaded);
            Assert.Equal(1, reloaded.NbFails);
            Assert.Equal(disk.LastCheck, reloaded.LastCheck);
            Assert.Equal("maximum value exceeded 3000 > 2000", reloaded.LastMessage);
            // The WinSCP check never ran, so it carries its initial count of 0.
            Assert.Equal(0, PingMonitorEngine.Checks[1].NbFails);

            // An entry without $type cannot be loaded; LoadList returns false and keeps the
            // current list, down to the same objects.
            File.WriteAllText(file, "[{ \"Name\": \"no type\" }]");
            Assert.False(PingMonitorEngine.LoadList(file));
            Assert.Same(reloaded, PingMonitorEngine.Checks[0]);
        }
    }
}
