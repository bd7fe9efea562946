/*
 * Tests CheckPlugin against an add-in defined in this same assembly, which CheckPlugin loads from
 * the assembly's file path. The add-in echoes its argument, or throws on "fail". Its load count is
 * static and is never reset, so a test compares against the count read at its start.
 */
using System;
using System.Linq;
using PMPluginInterface;
using Xunit;

namespace PingMonitor.Tests
{
    /// <summary>
    /// The first public IPM type of this test assembly, which CheckPlugin loads by its path.
    /// </summary>
    public class CountingAddIn : IPM
    {
        /// <summary>
        /// Counts OnLoad calls over the whole test run.
        /// </summary>
        public static int Loads;

        public void OnLoad() => Loads++;

        public string Check(string args)
        {
            if (args == "fail")
                throw new NoStackTraceExceptionMsg("add-in says no");
            return "checked " + args;
        }
    }

    public class PluginTests
    {
        static CheckPlugin NewCheck(string args) => new CheckPlugin() { Name = "addin", Dll = typeof(CountingAddIn).Assembly.Location, Args = args };

        [Fact]
        public void AddInIsLoadedOnceAcrossRunsAndReload()
        {
            int loads = CountingAddIn.Loads;
            CheckPlugin c = NewCheck("a");
            PingMonitorEngine.Checks.Clear();
            PingMonitorEngine.Checks.Add(c);
            PingMonitorEngine.RunCheck(c);
            PingMonitorEngine.RunCheck(c);
            // A fresh check with other Args plays the same check after a reload. The single extra
            // load asserted below shows that CopyStateFromCurrentList carries the loaded add-in
            // over from the list.
            CheckPlugin reloaded = NewCheck("b");
            reloaded.CopyStateFromCurrentList();
            PingMonitorEngine.RunCheck(reloaded);
            Assert.Equal(loads + 1, CountingAddIn.Loads);
            // The new Args reach the kept add-in, so arguments are read on each run rather than at
            // load.
            Assert.Equal("checked b", reloaded.LastMessage);
            Assert.Equal(0, reloaded.NbFails);
        }

        [Fact]
        public void AddInFailureBecomesLastMessageWithoutStackTrace()
        {
            var log = Helpers.CaptureLog();
            CheckPlugin c = NewCheck("fail");
            PingMonitorEngine.RunCheck(c);
            Assert.Equal(1, c.NbFails);
            Assert.Equal("add-in says no", c.LastMessage);
            var e = log.GetEvents().Single(x => x.Level == log4net.Core.Level.Error);
            // This exception type logs an Error with only the check name and message and no
            // exception object.
            Assert.Null(e.ExceptionObject);
            Assert.Equal("addin : add-in says no", e.RenderedMessage);
        }

        [Fact]
        public void MissingDllFails()
        {
            CheckPlugin c = new CheckPlugin() { Name = "addin", Dll = "missing.dll" };
            // CheckNow throws directly, and sets LastMessage before doing so; RunCheck is what
            // turns failures into counts.
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.StartsWith("Plugin not found", c.LastMessage);
        }
    }
}
