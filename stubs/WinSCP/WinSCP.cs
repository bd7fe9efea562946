// Stand-in for the WinSCP .NET assembly (WinSCPnet.dll), which no registry here serves. It keeps
// only the members CheckWinSCP calls and hands the real work on to served packages: SFTP to
// SSH.NET, FTP and FTPS to FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using FluentFTP;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace WinSCP
{
    /// <summary>
    /// WinSCP's Protocol also has Webdav and S3, which this stub leaves out.
    /// </summary>
    public enum Protocol { Sftp, Scp, Ftp }

    public enum FtpSecure { None, Implicit, Explicit }

    [Flags]
    public enum EnumerationOptions { None = 0, EnumerateDirectories = 4 }

    public enum TransferMode { Binary }

    public enum OverwriteMode { Overwrite }

    public sealed class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public FtpSecure FtpSecure { get; set; }
        public string SshHostKeyFingerprint { get; set; }
        public string TlsHostCertificateFingerprint { get; set; }
    }

    public sealed class TransferOptions
    {
        public TransferMode TransferMode { get; set; }
        public OverwriteMode OverwriteMode { get; set; }
    }

    public sealed class RemoteFileInfo
    {
        public string FullName { get; internal set; }
        public DateTime LastWriteTime { get; internal set; }
        public long Length { get; internal set; }
        public bool IsDirectory { get; internal set; }
    }

    public sealed class TransferEventArgs
    {
        public string Destination { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public sealed class Session : IDisposable
    {
        SftpClient _sftp;
        FtpClient _ftp;

        public void Open(SessionOptions options)
        {
            // SCP sessions are served over SFTP, on the same SSH server.
            if (options.Protocol == Protocol.Ftp)
                OpenFtp(options);
            else
                OpenSftp(options);
        }

        void OpenSftp(SessionOptions options)
        {
            string actual = null;
            _sftp = new SftpClient(options.HostName, options.PortNumber, options.UserName, options.Password);
            _sftp.HostKeyReceived += (s, e) =>
            {
                actual = e.HostKeyName + " " + e.KeyLength + " " + e.FingerPrintSHA256;
                // An empty SshHostKeyFingerprint accepts any host key here. WinSCP instead refuses
                // to open an SSH session unless a fingerprint, or an explicit choice to accept any
                // key, is given.
                e.CanTrust = String.IsNullOrEmpty(options.SshHostKeyFingerprint)
                    || SameFingerprint(options.SshHostKeyFingerprint, e.FingerPrintSHA256)
                    || SameFingerprint(options.SshHostKeyFingerprint, e.FingerPrintMD5);
            };
            try
            {
                _sftp.Connect();
            }
            catch (SshConnectionException) when (actual != null && !String.IsNullOrEmpty(options.SshHostKeyFingerprint))
            {
                throw new Exception($"Host key fingerprint is {actual}, which does not match the expected {options.SshHostKeyFingerprint}.");
            }
        }

        void OpenFtp(SessionOptions options)
        {
            // An SSH host key can only be checked on a session that runs over SSH.
            if (!String.IsNullOrEmpty(options.SshHostKeyFingerprint))
                throw new ArgumentException("SshHostKeyFingerprint is set for a session that does not run over SSH.");
            _ftp = new FtpClient(options.HostName, options.UserName, options.Password, options.PortNumber);
            _ftp.Config.EncryptionMode = options.FtpSecure == FtpSecure.Explicit ? FtpEncryptionMode.Explicit
                : options.FtpSecure == FtpSecure.Implicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
            _ftp.ValidateCertificate += (c, e) =>
            {
                // An empty TlsHostCertificateFingerprint accepts any certificate in this stub.
                // WinSCP instead verifies the certificate against the system's trusted
                // certificates.
                using (SHA256 sha = SHA256.Create())
                    e.Accept = String.IsNullOrEmpty(options.TlsHostCertificateFingerprint)
                        || SameFingerprint(options.TlsHostCertificateFingerprint, BitConverter.ToString(sha.ComputeHash(e.Certificate.GetRawCertData())));
            };
            _ftp.Connect();
        }

        /// <summary>
        /// Compares the last word of a fingerprint ("ssh-ed25519 255 base64", or hex bytes) with
        /// the actual one, ignoring Base64 padding, and the case and separators of hex bytes.
        /// </summary>
        static bool SameFingerprint(string expected, string actual)
        {
            string e = expected.Trim().Split(' ').Last().TrimEnd('=');
            actual = actual.TrimEnd('=');
            if (e == actual)
                return true;
            string Hex(string s) => Regex.Replace(s, "[-: ]", "").ToLowerInvariant();
            return Regex.IsMatch(e, "^[0-9a-fA-F:-]+$") && Hex(e) == Hex(actual);
        }

        /// <summary>
        /// Lists the files of path whose name matches the mask (* and ? wildcards), and with
        /// EnumerateDirectories its directories too, never "." or "..".
        /// </summary>
        public IEnumerable<RemoteFileInfo> EnumerateRemoteFiles(string path, string mask, EnumerationOptions options)
        {
            IEnumerable<RemoteFileInfo> files;
            if (_sftp != null)
                files = _sftp.ListDirectory(path).Where(f => f.Name != "." && f.Name != "..")
                    .Select(f => new RemoteFileInfo { FullName = f.FullName, LastWriteTime = f.LastWriteTime, Length = f.Length, IsDirectory = f.IsDirectory }).ToList();
            else
            {
                if (!_ftp.DirectoryExists(path))
                    throw new Exception($"Error listing directory '{path}'. No such file or directory.");
                files = _ftp.GetListing(path).Where(f => f.Type != FtpObjectType.Link)
                    .Select(f => new RemoteFileInfo { FullName = f.FullName, LastWriteTime = f.Modified, Length = f.Size, IsDirectory = f.Type == FtpObjectType.Directory }).ToList();
            }
            if (!options.HasFlag(EnumerationOptions.EnumerateDirectories))
                files = files.Where(f => !f.IsDirectory);
            if (mask != null)
            {
                Regex wildcard = new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                files = files.Where(f => f.IsDirectory || wildcard.IsMatch(f.FullName.Substring(f.FullName.LastIndexOf('/') + 1)));
            }
            return files;
        }

        public Stream GetFile(string remoteFilePath, TransferOptions options = null)
        {
            return _sftp != null ? (Stream)_sftp.OpenRead(remoteFilePath) : _ftp.OpenRead(remoteFilePath);
        }

        public TransferEventArgs GetFileToDirectory(string remoteFilePath, string localDirectory, bool remove = false, TransferOptions options = null)
        {
            var result = new TransferEventArgs { Destination = Path.Combine(localDirectory, remoteFilePath.Substring(remoteFilePath.LastIndexOf('/') + 1)) };
            try
            {
                if (_sftp != null)
                    using (var local = File.Create(result.Destination))
                        _sftp.DownloadFile(remoteFilePath, local);
                else if (_ftp.DownloadFile(result.Destination, remoteFilePath) == FtpStatus.Failed)
                    throw new Exception($"Can't download '{remoteFilePath}'.");
                if (remove)
                {
                    if (_sftp != null)
                        _sftp.DeleteFile(remoteFilePath);
                    else
                        _ftp.DeleteFile(remoteFilePath);
                }
            }
            catch (Exception ex)
            {
                result.Error = ex;
            }
            return result;
        }

        public void Dispose()
        {
            _sftp?.Dispose();
            _ftp?.Dispose();
        }
    }
}
