/*
 * Connects to a remote file server through the WinSCP .NET library and counts the files under
 * Directory that pass filters for name pattern, age, size and, optionally, line content, capped at
 * MaxCount. FILEEXISTS fails when at least NBFiles files are found; FILENOTEXISTS fails when fewer
 * are found. The filtering is a lazy LINQ pipeline, so remote listings and content downloads run
 * only while the list is materialised inside the open session. The newest kept file date is stored
 * in _lastMaxDate. When failures are reset from the menu and the user agrees, that date moves to
 * _compareMaxDate, and later FILEEXISTS runs with a positive NBDays then skip files that are not
 * newer. CopyStateFromCurrentList carries both dates over to the matching check in the engine's
 * current list.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WinSCP;

namespace PingMonitor
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CheckWinSCP : Check
    {
        public enum WSType
        {
            FILEEXISTS,
            FILENOTEXISTS
        }

        [JsonProperty(Required = Required.Always, DefaultValueHandling = DefaultValueHandling.Include), JsonConverter(typeof(StringEnumConverter))]
        public Protocol Protocol { get; set; }
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore), JsonConverter(typeof(StringEnumConverter))]
        public FtpSecure FtpSecure { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string Host { get; set; }
        [JsonProperty(Required = Required.Always)]
        public int Port { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string User { get; set; }
        /// <summary>
        /// EncryptingJsonConverter keeps Pass as DPAPI ciphertext in the JSON whenever the
        /// Encryption setting is on.
        /// </summary>
        [JsonProperty(Required = Required.Always), JsonConverter(typeof(EncryptingJsonConverter))]
        public string Pass { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string FingerPrint { get; set; }
        [JsonProperty(Required = Required.Always, DefaultValueHandling = DefaultValueHandling.Include), JsonConverter(typeof(StringEnumConverter))]
        public WSType Type { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string Directory { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string OpenWinSCPSessionName { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string SearchPattern { get; set; }

        /// <summary>
        /// A positive NBDays keeps files written within that many days. A negative value keeps only
        /// files at least that many days old. Zero applies no age filter.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(0.0)]
        public double NBDays { get; set; }

        /// <summary>
        /// The setter rejects 0, so the threshold NBFiles compares against is always at least 1.
        /// </summary>
        uint _nbFiles = 1;
        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(1)]
        public UInt32 NBFiles
        {
            get { return _nbFiles; }
            set
            {
                if (value < 1) throw new ArgumentException();
                _nbFiles = value;
            }
        }

        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(0)]
        public UInt32 MinBytes { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(0)]
        public int RecursiveDepth { get; set; }
        /// <summary>
        /// int.MaxValue means no cap. Any smaller value stops the enumeration after that many
        /// matches.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [DefaultValue(int.MaxValue)]
        public int MaxCount { get; set; } = int.MaxValue;
        [JsonProperty(Required = Required.AllowNull)]
        public string KeepFileIfMatchContentRegex { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string DiscardFileIfMatchContentRegex { get; set; }
        [JsonProperty(Required = Required.AllowNull)]
        public string Charset { get; set; }

        /// <summary>
        /// _lastMaxDate holds the value MaxOrDefault gave for the last run's kept files.
        /// _compareMaxDate is the cut-off that RecursiveGetFiles applies for FILEEXISTS with a
        /// positive NBDays, and it stays DateTime.MinValue until ResetNbFails sets it.
        /// </summary>
        DateTime _lastMaxDate, _compareMaxDate;

        public CheckWinSCP()
        {
        }

        public override void CheckNow()
        {
            LastMessage = null;
            OneTimeMessage = null;

            // This temp folder receives the non-SFTP downloads in MatchContentRegex, so it must
            // exist before any content regex runs.
            System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Application.ProductName));

            // Setup session options
            SessionOptions sessionOptions = new SessionOptions
            {
                Protocol = Protocol,
                HostName = Host,
                PortNumber = Port,
                UserName = User,
                Password = Pass,
                FtpSecure = FtpSecure
            };
            // An SFTP or SCP connection checks an SSH host key, while every other protocol (FTPS,
            // explicit or implicit, and the other TLS protocols) verifies a TLS certificate.
            if (!String.IsNullOrEmpty(FingerPrint))
            {
                if (Protocol != Protocol.Sftp && Protocol != Protocol.Scp)
                    sessionOptions.TlsHostCertificateFingerprint = FingerPrint;
                else
                    sessionOptions.SshHostKeyFingerprint = FingerPrint;
            }

            using (Session session = new Session())
            {
                // Connect
                session.Open(sessionOptions);

                // Nothing is listed yet: the iterator and the Where clauses below run only when
                // ToList pulls items.
                IEnumerable<RemoteFileInfo> fic = RecursiveGetFiles(session, RecursiveDepth, Directory);

                // The Keep filter comes before Discard, so each file may be downloaded once per
                // regex. Only files that survive the name, age and size filters are downloaded at
                // all.
                if (!String.IsNullOrEmpty(KeepFileIfMatchContentRegex))
                    fic = fic.Where(f => MatchContentRegex(session, f, KeepFileIfMatchContentRegex));
                if (!String.IsNullOrEmpty(DiscardFileIfMatchContentRegex))
                    fic = fic.Where(f => !MatchContentRegex(session, f, DiscardFileIfMatchContentRegex));

                // Take stops pulling from the iterator at MaxCount. Directories not yet reached
                // are then never listed, and no further files are downloaded for regex tests.
                List<RemoteFileInfo> l = (MaxCount == int.MaxValue) ? fic.ToList() : fic.Take(MaxCount).ToList();

                _lastMaxDate = l.MaxOrDefault(f => f.LastWriteTime);

                if (l.Any())
                {
                    // A count equal to MaxCount may mean the list was cut short. For example, with
                    // MaxCount 5 and 5 files kept, the message says at least 5.
                    if (MaxCount == l.Count)
                        LastMessage = String.Format(Properties.Resources.AtLeastNFiles, l.Count);
                    else
                        LastMessage = String.Format(Properties.Resources.NFiles, l.Count);
                }
                else
                    LastMessage = String.Format(Properties.Resources.NoFile, l.Count);

                switch (Type)
                {
                    case WSType.FILEEXISTS:
                        // For example, with NBFiles 1 and two files found, the message gets a
                        // blank line and then both full paths, and the check fails.
                        if (l.Count >= NBFiles)
                        {
                            LastMessage += Environment.NewLine;
                            foreach (var f in l)
                                LastMessage += Environment.NewLine + f.FullName;
                            throw new NoLogException();
                        }
                        break;
                    case WSType.FILENOTEXISTS:
                        // FILENOTEXISTS fails when fewer than NBFiles files remain. With the
                        // default NBFiles of 1, that means when none remain.
                        if (l.Count < NBFiles)
                            throw new NoLogException();
                        break;
                    default:
                        LastMessage = Properties.Resources.UnknownFunction;
                        throw new NoLogException();
                }
            }
        }

        /// <summary>
        /// Iterator that yields the matching files in di, newest first, and then, while depth is
        /// above 0, walks each subdirectory newest first with one level less. A depth of 0 reads
        /// only di. A depth of 1 adds its direct subdirectories.
        /// </summary>
        IEnumerable<RemoteFileInfo> RecursiveGetFiles(Session session, int depth, string di)
        {
            Utils.log.Debug(Name + " / Get files from: " + di);
            // An empty SearchPattern becomes a null mask, so all files are listed.
            // OrderByDescending reads the whole listing of di before yielding its first file.
            IEnumerable<RemoteFileInfo> e = session.EnumerateRemoteFiles(di, String.IsNullOrEmpty(SearchPattern) ? null : SearchPattern, EnumerationOptions.None).OrderByDescending(s => s.LastWriteTime);

            // DateTime.Now is read again for each file. With NBDays 2, only files written in the
            // last 48 hours pass.
            if (NBDays > 0)
                e = e.Where(f => f.LastWriteTime >= DateTime.Now.AddDays(-NBDays));
            else if (NBDays < 0)
                e = e.Where(f => f.LastWriteTime <= DateTime.Now.AddDays(NBDays));

            // This applies only to FILEEXISTS with a positive NBDays. While _compareMaxDate is
            // DateTime.MinValue it filters nothing.
            if (Type == WSType.FILEEXISTS && NBDays > 0)
                e = e.Where(f => f.LastWriteTime > _compareMaxDate);

            if (MinBytes > 0)
                e = e.Where(f => f.Length >= MinBytes);

            foreach (RemoteFileInfo f in e)
                yield return f;

            // The post-decrement tests the current depth and then passes the reduced value to each
            // recursive call.
            if (depth-- > 0)
            {
                Utils.log.Debug(Name + " / Get dirs from: " + di);
                // The EnumerateDirectories option lists directories alongside files, which is why
                // the next line keeps only directories.
                IEnumerable<RemoteFileInfo> cl = session.EnumerateRemoteFiles(di, null, EnumerationOptions.EnumerateDirectories).OrderByDescending(s => s.LastWriteTime);

                cl = cl.Where(f => f.IsDirectory);

                // Directories get one extra day of slack. With NBDays 2, folders modified in the
                // last 3 days are entered. With NBDays -7, folders dated at least 6 days ago are
                // entered.
                if (NBDays > 0)
                    cl = cl.Where(f => f.LastWriteTime >= DateTime.Now.AddDays(-1 - NBDays));
                else if (NBDays < 0)
                    cl = cl.Where(f => f.LastWriteTime <= DateTime.Now.AddDays(1 + NBDays));

                foreach (RemoteFileInfo f in cl)
                    foreach (RemoteFileInfo fr in RecursiveGetFiles(session, depth, f.FullName))
                        yield return fr;
            }
        }

        /// <summary>
        /// Returns true as soon as any line of the remote file matches regex. SFTP streams the
        /// content straight from the session, while other protocols first download the file into
        /// the temp folder. An empty Charset reads the content as UTF-8; otherwise
        /// Encoding.GetEncoding resolves the name.
        /// </summary>
        bool MatchContentRegex(Session session, RemoteFileInfo f, string regex)
        {
            string l;
            if (Protocol == Protocol.Sftp)
            {
                Utils.log.Debug(Name + " / Regex stream: " + f.FullName);
                using (var remoteFileStream = session.GetFile(f.FullName, new TransferOptions { TransferMode = TransferMode.Binary }))
                {
                    using (var reader = new StreamReader(remoteFileStream, String.IsNullOrEmpty(Charset) ? Encoding.UTF8 : Encoding.GetEncoding(Charset)))
                    {
                        while ((l = reader.ReadLine()) != null)
                            if (Regex.IsMatch(l, regex)) return true;
                    }
                }
            }
            else
            {
                Utils.log.Debug(Name + " / Regex: " + f.FullName);
                // Passing false keeps the remote file. Overwrite lets a later download of the same
                // file name replace the local copy.
                TransferEventArgs result = session.GetFileToDirectory(f.FullName, Path.Combine(Path.GetTempPath(), Application.ProductName), false,
                    new TransferOptions()
                    {
                        TransferMode = TransferMode.Binary,
                        OverwriteMode = OverwriteMode.Overwrite
                    });

                // A failed transfer is rethrown, which ends the whole check rather than counting
                // as a non-match.
                if (result.Error != null)
                    throw result.Error;

                try
                {
                    using (var remoteFileStream = new FileStream(result.Destination, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var reader = new StreamReader(remoteFileStream, String.IsNullOrEmpty(Charset) ? Encoding.UTF8 : Encoding.GetEncoding(Charset)))
                        {
                            while ((l = reader.ReadLine()) != null)
                                if (Regex.IsMatch(l, regex)) return true;
                        }
                    }
                }
                finally
                {
                    // The finally block deletes the local copy even when a match returns early or
                    // reading throws.
                    File.Delete(result.Destination);
                }
            }
            return false;
        }

        public override MenuItem CreateMenu()
        {
            MenuItem m = base.CreateMenu();
            // The WinSCP menu entry appears only when a saved session name is configured.
            if (!String.IsNullOrEmpty(OpenWinSCPSessionName))
                m.MenuItems.AddRange(new MenuItem[] { new MenuItem("-"),
                                                      new MenuItem(Properties.Resources.OpenWSP, OpenWinSCP)});
            return m;
        }

        /// <summary>
        /// Only a reset from the menu, on a FILEEXISTS check with a positive NBDays, asks the
        /// question. Yes hides files up to the last seen date from later runs, and No clears that
        /// cut-off.
        /// </summary>
        public override void ResetNbFails(bool frommenu)
        {
            base.ResetNbFails(frommenu);
            if (frommenu && Type == WSType.FILEEXISTS && NBDays > 0)
            {
                if (MsgBox.Show(Properties.Resources.IgnoreRemainingErrors, Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    _compareMaxDate = _lastMaxDate;
                else
                    _compareMaxDate = DateTime.MinValue;
            }
        }
        public override void CopyStateFromCurrentList()
        {
            base.CopyStateFromCurrentList();
            // This returns without copying when no check with this name and type exists, or when
            // it is not a CheckWinSCP.
            if (!(PingMonitorEngine.GetFirstCheckWithNameAndType(Name, GetType()) is CheckWinSCP c)) return;
            _lastMaxDate = c._lastMaxDate;
            _compareMaxDate = c._compareMaxDate;
        }

        void OpenWinSCP(object sender, EventArgs e)
        {
            try
            {
                // Double quotes are stripped from the session name before it is wrapped in quotes,
                // so it reaches WinSCP.exe in the application folder as one argument.
                System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinSCP.exe"), "\"" + OpenWinSCPSessionName.Replace("\"", "") + "\"");
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
