using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using log4net;

namespace PingMonitor
{
    /// <summary>
    /// Shared helpers: the program's log, MaxOrDefault and the restart of a remote host.
    /// </summary>
    public static class Utils
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(Utils));

        /// <summary>
        /// The maximum of selector over source, or the result type's default when source is empty.
        /// </summary>
        public static TResult MaxOrDefault<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return source.Any() ? source.Max(selector) : default(TResult);
        }

        /// <summary>
        /// After confirmation, asks host to restart at once, under the credentials of the Restart*
        /// settings.
        /// </summary>
        public static void RestartHost(string host)
        {
            if (MsgBox.Show(String.Format(Properties.Resources.RestartHostConfirm, host), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                Properties.Settings settings = Properties.Settings.Default;
                using (new Impersonate(settings.RestartDomain, settings.RestartUser, DPAPI.DecryptConfigString(settings, "RestartPassword").ToInsecureString()))
                using (Process p = Process.Start(new ProcessStartInfo("shutdown.exe", @"/r /t 0 /m \\" + host) { UseShellExecute = false }))
                    p.WaitForExit();
                MsgBox.Show(Properties.Resources.RestartHostOK, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
