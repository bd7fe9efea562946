/*
 * Checks that Utils.RestartHost asks for confirmation and runs shutdown.exe only after a Yes.
 * Putting stubs/bin first on PATH makes the shutdown.exe found there the one run, and the test
 * reads its command line from the file named by SHUTDOWN_STANDIN_LOG.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PingMonitor.Tests
{
    public class Win32Tests
    {
        [Fact]
        public void RestartHostSendsTheRequestOnlyWhenConfirmed()
        {
            string log = Path.Combine(Helpers.NewFolder(), "shutdown.log");
            Environment.SetEnvironmentVariable("SHUTDOWN_STANDIN_LOG", log);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Helpers.Root, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            using (Helpers.AnswerMessageBoxes(DialogResult.No))
                Utils.RestartHost("server1");
            // After No, nothing was run, so the log file was never created.
            Assert.False(File.Exists(log));

            // Yes confirms the restart, and OK answers the message box that follows it.
            using (Helpers.AnswerMessageBoxes(DialogResult.Yes, DialogResult.OK))
                Utils.RestartHost("server1");
            // Mono parses the argument string as a shell does, folding \\ into one backslash.
            Assert.Matches(@"shutdown\.exe /r /t 0 /m \\{1,2}server1$", File.ReadAllText(log).Trim());
        }
    }
}
