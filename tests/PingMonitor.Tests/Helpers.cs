/*
 * Shared fixtures for the tests: fresh temporary folders, a file-based WMI host, in-memory log
 * capture and automatic answers to message boxes. The assembly attribute turns off parallel test
 * runs, because tests share the static check list, settings, environment variables and log
 * configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PingMonitor.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Five levels up from the test output folder; Win32Tests finds stubs/bin under this root.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        public static string NewFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>
        /// A WMI stand-in root holding the host server1 with the given Win32_LogicalDisk rows.
        /// </summary>
        public static string WmiHost(string logicalDisks)
        {
            string root = NewFolder();
            string ns = Path.Combine(root, "server1", "root", "cimv2");
            Directory.CreateDirectory(ns);
            File.WriteAllText(Path.Combine(ns, "Win32_LogicalDisk.json"), logicalDisks);
            // The variable is process-wide, so the latest call decides which root every later WMI
            // check reads.
            Environment.SetEnvironmentVariable("PINGMONITOR_WMI_ROOT", root);
            return root;
        }

        public static MemoryAppender CaptureLog()
        {
            var log = new MemoryAppender();
            // Attaches the appender to log4net's root logger, so events logged after this call can
            // be read back with GetEvents.
            BasicConfigurator.Configure(log);
            return log;
        }

        /// <summary>
        /// Answers the next message boxes, in turn, with the given buttons, as a user would click
        /// them.
        /// </summary>
        public static Timer AnswerMessageBoxes(params DialogResult[] answers)
        {
            var queue = new System.Collections.Generic.Queue<DialogResult>(answers);
            // A WinForms timer ticks through the message loop, which keeps running while a modal
            // message box is open, so the handler can close the box it finds.
            var t = new Timer() { Interval = 200 };
            t.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null) return;
                // Setting DialogResult closes the modal box with that answer; once the answers run
                // out the timer stops, so Dequeue never runs on an empty queue.
                box.DialogResult = queue.Dequeue();
                if (queue.Count == 0) t.Stop();
            };
            t.Start();
            // Callers wrap the call in using, so disposing stops the timer once the call under
            // test returns.
            return t;
        }
    }
}
