/*
 * Checks that with Encryption on, a saved check list keeps the WinSCP password out of plain text,
 * and that a list saved unencrypted loads without its password. The constructor turns the setting
 * on and Dispose turns it off; xUnit builds a new instance for each test, so every test starts
 * encrypted.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Core;
using Xunit;

namespace PingMonitor.Tests
{
    public class EncryptionTests : IDisposable
    {
        readonly string _file = Path.Combine(Helpers.NewFolder(), "list.json");

        public EncryptionTests()
        {
            Properties.Settings.Default.Encryption = true;
        }

        public void Dispose()
        {
            Properties.Settings.Default.Encryption = false;
        }

        static CheckWinSCP NewCheck() => new CheckWinSCP() { Name = "files", Host = "localhost", Port = 2222, User = "pmtest", Pass = "s3cret", Directory = "/tmp" };

        [Fact]
        public void SavedListHoldsThePasswordEncrypted()
        {
            PingMonitorEngine.Checks.Clear();
            PingMonitorEngine.Checks.Add(NewCheck());
            Assert.True(PingMonitorEngine.SaveList(_file));
            Assert.DoesNotContain("s3cret", File.ReadAllText(_file));

            PingMonitorEngine.Checks.Clear();
            Assert.True(PingMonitorEngine.LoadList(_file));
            // Loading the list back restores the password, so the encrypted form in the file is
            // one LoadList can reverse.
            Assert.Equal("s3cret", ((CheckWinSCP)PingMonitorEngine.Checks.Single()).Pass);
        }

        [Fact]
        public void PlainPasswordIsRefusedWithoutUI()
        {
            var log = Helpers.CaptureLog();
            PingMonitorEngine.Checks.Clear();
            // Saves with Encryption off to get a file with the password in plain text, then turns
            // encryption back on before loading.
            Properties.Settings.Default.Encryption = false;
            PingMonitorEngine.Checks.Add(NewCheck());
            PingMonitorEngine.SaveList(_file);
            Properties.Settings.Default.Encryption = true;

            Assert.True(PingMonitorEngine.LoadList(_file));
            // The check itself still loads, but its plain password is dropped and an Error is
            // logged instead of a prompt being shown.
            Assert.Null(((CheckWinSCP)PingMonitorEngine.Checks.Single()).Pass);
            Assert.Contains(log.GetEvents(), e => e.Level == Level.Error && e.RenderedMessage.StartsWith("JSON file must be encrypted"));
            // Loading leaves the file as it was; the plain password is not rewritten encrypted.
            Assert.Contains("s3cret", File.ReadAllText(_file));
        }
    }
}
