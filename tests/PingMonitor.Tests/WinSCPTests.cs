/*
 * Runs CheckWinSCP against local SFTP (port 2222), FTP (2121) and implicit FTPS (2990) servers,
 * creating remote files directly in the served folder on local disk. Each test works in its own
 * randomly named subfolder, which Dispose deletes. Over SFTP a check's Directory is the full path,
 * while over FTP it is relative to the FTP root.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using WinSCP;
using Xunit;

namespace PingMonitor.Tests
{
    /// <summary>
    /// Runs against the local SSH and FTP servers started by tests/servers.sh, which serve
    /// /tmp/pingmonitor-tests/remote (the FTP root) to the user pmtest.
    /// </summary>
    public class WinSCPTests : IDisposable
    {
        const string Remote = "/tmp/pingmonitor-tests/remote";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a new folder.
        /// </summary>
        readonly string _folder = "t" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            if (System.IO.Directory.Exists(Path.Combine(Remote, _folder)))
                System.IO.Directory.Delete(Path.Combine(Remote, _folder), true);
        }

        string AddFile(string name, string content, double ageDays = 0)
        {
            string path = Path.Combine(Remote, _folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            // Sets the modification time ageDays back so the age filter can be tested; 0 leaves it
            // at about now.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-ageDays));
            return path;
        }

        CheckWinSCP NewCheck(Protocol protocol, CheckWinSCP.WSType type)
        {
            return new CheckWinSCP()
            {
                Name = "ws",
                Protocol = protocol,
                Host = "localhost",
                Port = protocol == Protocol.Sftp ? 2222 : 2121,
                User = "pmtest",
                Pass = "pmtest",
                Type = type,
                Directory = protocol == Protocol.Sftp ? Remote + "/" + _folder : "/" + _folder
            };
        }

        [Fact]
        public void FileExistsFailsAndListsFilesOverSftp()
        {
            AddFile("a.csv", "1");
            AddFile("b.txt", "2");
            CheckWinSCP c = NewCheck(Protocol.Sftp, CheckWinSCP.WSType.FILEEXISTS);
            c.SearchPattern = "*.csv";
            // Only a.csv matches *.csv. With the default NBFiles that one file already fails the
            // check, and the message lists its path.
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.StartsWith("1 file(s)", c.LastMessage);
            Assert.EndsWith("/" + _folder + "/a.csv", c.LastMessage);

            // Raising NBFiles to 2, above the single match, lets the check pass, so FILEEXISTS
            // fails only when at least NBFiles files match.
            c.NBFiles = 2;
            c.CheckNow();
        }

        [Fact]
        public void FileNotExistsCountsOnlyFilesWithinAgeSizeAndDepth()
        {
            AddFile("new.txt", "12345");
            AddFile("small.txt", "1");
            AddFile("old.txt", "12345", 10);
            AddFile("sub/deep.txt", "12345");
            CheckWinSCP c = NewCheck(Protocol.Sftp, CheckWinSCP.WSType.FILENOTEXISTS);
            // With these filters only new.txt counts: small.txt is under MinBytes, old.txt is
            // older than one day, and deep.txt sits one level down.
            c.NBDays = 1;
            c.MinBytes = 5;
            c.NBFiles = 2;
            // One file is fewer than NBFiles 2, so FILENOTEXISTS fails.
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.Equal("1 file(s)", c.LastMessage);

            // Depth 1 reaches sub/deep.txt, giving 2 files, enough to pass.
            c.RecursiveDepth = 1;
            c.CheckNow();
            Assert.Equal("2 file(s)", c.LastMessage);

            c.NBDays = -5;
            c.MaxCount = 1;
            c.NBFiles = 1;
            // MaxCount 1 stops counting at the first file found, which the message reports as at
            // least 1.
            c.CheckNow();
            Assert.Equal("at least 1 file(s)", c.LastMessage);
        }

        [Fact]
        public void ContentRegexDownloadsOverFtp()
        {
            AddFile("ok.log", "line one\nall good\n");
            AddFile("ko.log", "line one\nERROR: disk\n");
            File.WriteAllBytes(AddFile("latin.log", ""), new byte[] { 0xE9, 0x74, 0xE9, 0x0A });
            // Over FTP the content regexes need each file's content downloaded.
            CheckWinSCP c = NewCheck(Protocol.Ftp, CheckWinSCP.WSType.FILEEXISTS);
            // Only ko.log has content matching ^ERROR, so it alone is reported.
            c.KeepFileIfMatchContentRegex = "^ERROR";
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.EndsWith("/ko.log", c.LastMessage);

            c.KeepFileIfMatchContentRegex = null;
            // Both ok.log and ko.log contain "one", so discarding on ERROR|one leaves only
            // latin.log reported.
            c.DiscardFileIfMatchContentRegex = "ERROR|one";
            // Charset sets how the downloaded bytes are read as text before the regexes run.
            c.Charset = "iso-8859-1";
            c.SearchPattern = "*.log";
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.EndsWith("/latin.log", c.LastMessage);
            Assert.DoesNotContain("ok.log", c.LastMessage);

            // latin.log still matches this keep pattern under the same charset, so the check still
            // fails.
            c.KeepFileIfMatchContentRegex = "^\u00e9t\u00e9$";
            Assert.Throws<NoLogException>(() => c.CheckNow());
        }

        [Fact]
        public void AcknowledgedFilesStayHiddenAcrossReload()
        {
            AddFile("a.csv", "1");
            CheckWinSCP c = NewCheck(Protocol.Sftp, CheckWinSCP.WSType.FILEEXISTS);
            c.NBDays = 1;
            PingMonitorEngine.Checks.Clear();
            PingMonitorEngine.Checks.Add(c);
            PingMonitorEngine.RunCheck(c);
            // NBDays 1 counts the new a.csv, so the run fails once.
            Assert.Equal(1, c.NbFails);

            using (Helpers.AnswerMessageBoxes(DialogResult.Yes))
                c.ResetNbFails(true);
            CheckWinSCP reloaded = NewCheck(Protocol.Sftp, CheckWinSCP.WSType.FILEEXISTS);
            reloaded.NBDays = 1;
            // The acknowledgement comes over from the check in the list, so the reloaded check
            // finds no file.
            reloaded.CopyStateFromCurrentList();
            reloaded.CheckNow();
            Assert.Equal("No file", reloaded.LastMessage);

            // b.csv is a new file, dated a minute ahead of now, after the acknowledgement, so it
            // is reported.
            File.SetLastWriteTime(AddFile("b.csv", "2"), DateTime.Now.AddMinutes(1));
            Assert.Throws<NoLogException>(() => reloaded.CheckNow());
            Assert.EndsWith("/b.csv", reloaded.LastMessage);

            using (Helpers.AnswerMessageBoxes(DialogResult.No))
                reloaded.ResetNbFails(true);
            Assert.Throws<NoLogException>(() => reloaded.CheckNow());
            Assert.StartsWith("2 file(s)", reloaded.LastMessage);
        }

        [Fact]
        public void WrongFingerprintOrPasswordFailsOpen()
        {
            CheckWinSCP c = NewCheck(Protocol.Sftp, CheckWinSCP.WSType.FILENOTEXISTS);
            // Any fingerprint other than the server's makes Open fail with a does-not-match
            // message.
            c.FingerPrint = "ssh-ed25519 255 AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
            Assert.Contains("does not match", Assert.ThrowsAny<Exception>(() => c.CheckNow()).Message);

            c = NewCheck(Protocol.Ftp, CheckWinSCP.WSType.FILENOTEXISTS);
            // A wrong password fails the FTP login, so CheckNow throws.
            c.Pass = "wrong";
            Assert.ThrowsAny<Exception>(() => c.CheckNow());
        }

        [Fact]
        public void ImplicitFtpsChecksTheCertificateFingerprint()
        {
            AddFile("a.csv", "1");
            CheckWinSCP c = NewCheck(Protocol.Ftp, CheckWinSCP.WSType.FILENOTEXISTS);
            // Implicit FTPS starts TLS as soon as it connects, on its own port.
            c.FtpSecure = FtpSecure.Implicit;
            c.Port = 2990;
            using (SHA256 sha = SHA256.Create())
                c.FingerPrint = BitConverter.ToString(sha.ComputeHash(new X509Certificate2("/tmp/pingmonitor-tests/ftps.crt").RawData)).Replace('-', ':');
            c.CheckNow();
            Assert.Equal("1 file(s)", c.LastMessage);

            // Changing the first byte makes the fingerprint differ, so the certificate is rejected
            // and the check throws.
            c.FingerPrint = "00" + c.FingerPrint.Substring(2);
            Assert.ThrowsAny<Exception>(() => c.CheckNow());
        }
    }
}
