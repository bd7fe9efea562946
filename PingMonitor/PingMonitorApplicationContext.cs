/*
 * Loads the check list, puts an icon in the tray and starts a timer whose ticks run each check of
 * the current list in turn. The engine swaps the icon through CheckIcon and NormalIcon while a
 * check runs. A balloon appears whenever a passing check starts failing. The menu is rebuilt from
 * the list each time it opens, so a reload shows at once.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace PingMonitor
{
    /// <summary>
    /// The tray program: the notification icon and its menu, and the timer that runs the checks
    /// and alerts when one of them starts failing.
    /// </summary>
    public class PingMonitorApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Static so that the engine's calls to CheckIcon and NormalIcon reach it; until the
        /// constructor sets it, those calls do nothing.
        /// </summary>
        static NotifyIcon _notifyIcon;
        readonly string _file;
        readonly Timer _timer;

        public PingMonitorApplicationContext(string file)
        {
            _file = file;
            PingMonitorEngine.LoadList(_file);
            _notifyIcon = new NotifyIcon() { Icon = Properties.Resources.Icon1, Text = Application.ProductName, ContextMenu = new ContextMenu(), Visible = true };
            _notifyIcon.ContextMenu.Popup += BuildMenu;
            // The setting is in seconds, so the default 60 gives 60000 ms; a setting of 0 or less
            // throws here, since the timer refuses intervals under 1.
            _timer = new Timer() { Interval = Properties.Settings.Default.Interval * 1000 };
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        public static void CheckIcon()
        {
            if (_notifyIcon != null)
                _notifyIcon.Icon = Properties.Resources.IconCheck;
        }

        public static void NormalIcon()
        {
            if (_notifyIcon != null)
                _notifyIcon.Icon = Properties.Resources.Icon1;
        }

        void BuildMenu(object sender, EventArgs e)
        {
            Menu.MenuItemCollection items = _notifyIcon.ContextMenu.MenuItems;
            items.Clear();
            foreach (Check c in PingMonitorEngine.Checks)
                items.Add(c.CreateMenu());
            items.Add("-");
            items.Add(Properties.Resources.Execute, Execute_Click);
            items.Add(Properties.Resources.OpenPerfmon, (s, a) => new F_PerfMon(Environment.MachineName, "Processor", "% Processor Time", null).Show());
            items.Add(F_REGISTER.IsRegistered ? Properties.Resources.txt_RegisteredVersion : Properties.Resources.txt_UnregisteredVersion, (s, a) => { using (F_REGISTER f = new F_REGISTER()) f.ShowDialog(); });
            items.Add(Properties.Resources.ReloadList, (s, a) => PingMonitorEngine.LoadList(_file));
            items.Add(Properties.Resources.Exit, Exit_Click);
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped while the checks run so that slow checks never overlap the next tick; the
            // interval thus counts from the end of a run, and the finally restarts the timer even
            // if a run throws.
            _timer.Stop();
            try
            {
                // A copy, so that a change to the list during the run does not break the loop.
                foreach (Check c in PingMonitorEngine.Checks.ToList())
                    RunCheck(c);
            }
            finally
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Runs a check through the engine and shows the alert when it turns from success to
        /// failure.
        /// </summary>
        static void RunCheck(Check c)
        {
            // Example: 0 fails before and 1 after gives a balloon; going from 1 to 2 on the next
            // tick gives none, and only a success, which resets the count to 0, arms it again.
            bool wasOK = c.NbFails == 0;
            PingMonitorEngine.RunCheck(c);
            if (wasOK && c.NbFails > 0 && _notifyIcon != null)
                _notifyIcon.ShowBalloonTip(10000, Properties.Resources.PMAlert + c.Name, String.IsNullOrEmpty(c.LastMessage) ? c.Name : c.LastMessage, ToolTipIcon.Error);
        }

        void Execute_Click(object sender, EventArgs e)
        {
            using (F_LIST f = NewExecuteList())
                if (f.ShowDialog() == DialogResult.OK)
                    ExecuteChecked(f);
        }

        /// <summary>
        /// The "Execute now" dialog, one item per check of the current list.
        /// </summary>
        public static F_LIST NewExecuteList()
        {
            F_LIST f = new F_LIST() { Text = Properties.Resources.Execute };
            foreach (Check c in PingMonitorEngine.Checks)
                f.clb_list.Items.Add(new F_LIST.Item() { Text = c.Name, Value = c.Guid });
            return f;
        }

        public static void ExecuteChecked(F_LIST f)
        {
            foreach (F_LIST.Item i in f.clb_list.CheckedItems.Cast<F_LIST.Item>().ToList())
            {
                Check c = PingMonitorEngine.Checks.FirstOrDefault(x => x.Guid == i.Value);
                if (c != null)
                    RunCheck(c);
            }
        }

        /// <summary>
        /// Asks the UpdateUrl address (with the hashed key) for the newest version: its first line
        /// is the version, its second the web site that offers it.
        /// </summary>
        public static void CheckForUpdate(bool showNoNewVersion)
        {
            try
            {
                string[] answer;
                // Empty lines are dropped, so the version and site lines are found whether the
                // answer ends its lines with CRLF or LF; a missing key is sent as an empty key=.
                using (WebClient wc = new WebClient())
                    answer = wc.DownloadString(Properties.Settings.Default.UpdateUrl + "?key=" + Uri.EscapeDataString(F_REGISTER.GetHashedKey() ?? "")).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A badly formed answer throws here (or at answer[1]) and ends in the catch;
                // Version counts missing parts below 0, so 1.2 is lower than 1.2.0.0.
                if (new Version(answer[0].Trim()) > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    if (MsgBox.Show(answer[0].Trim() + Environment.NewLine + Properties.Resources.VisitSite + " ?", Properties.Resources.CheckUpdate, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        Process.Start(answer[1].Trim());
                }
                else if (showNoNewVersion)
                    MsgBox.Show(Properties.Resources.NoNewVersion, Properties.Resources.CheckUpdate, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Utils.log.Error(Properties.Resources.CheckUpdate, ex);
                if (showNoNewVersion)
                    MsgBox.Show(ex.Message, Properties.Resources.CheckUpdate, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void Exit_Click(object sender, EventArgs e)
        {
            _timer.Stop();
            // Hidden before exiting so that the icon does not stay in the tray.
            _notifyIcon.Visible = false;
            Application.Exit();
        }
    }
}
