/*
 * Drives the program's forms and dialogs without user input and checks what they show or do.
 * Several tests use the static PingMonitorEngine.Checks list shared by all test classes, so they
 * reset it before use.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PingMonitor.Tests
{
    public class DialogTests
    {
        [Fact]
        public void ExecuteNowRunsExactlyTheCheckedChecks()
        {
            // Clearing the shared list makes the checklist form show only the three checks added
            // below.
            PingMonitorEngine.Checks.Clear();
            foreach (string name in new[] { "one", "two", "three" })
                PingMonitorEngine.Checks.Add(new CheckPlugin() { Name = name, Dll = "missing.dll" });
            using (F_LIST f = PingMonitorApplicationContext.NewExecuteList())
            {
                Assert.Equal(new[] { "one", "two", "three" }, f.clb_list.Items.Cast<F_LIST.Item>().Select(i => i.Text));
                f.clb_list.SetItemChecked(0, true);
                f.clb_list.SetItemChecked(2, true);
                PingMonitorApplicationContext.ExecuteChecked(f);
            }
            // Items 0 and 2 were checked, so one and three each failed once and two never ran: {1,
            // 0, 1}.
            Assert.Equal(new[] { 1, 0, 1 }, PingMonitorEngine.Checks.Select(c => c.NbFails));
        }

        [Fact]
        public void ViewLastResultShowsTheFailureInRedBold()
        {
            CheckPlugin c = new CheckPlugin() { Name = "addin", Dll = "missing.dll" };
            // Running the check through the engine stores the failure as its last result, which
            // the menu item then shows.
            PingMonitorEngine.RunCheck(c);
            c.CreateMenu().MenuItems.Cast<MenuItem>().Single(m => m.Text == "View last result").PerformClick();
            // The menu click opens the result form itself, so the test finds it among the open
            // forms; Last picks the newest one.
            using (F_LONG_MESSAGE f = Application.OpenForms.OfType<F_LONG_MESSAGE>().Last())
            {
                RichTextBox box = f.Controls.OfType<RichTextBox>().Single();
                Assert.Equal("addin", f.Text);
                Assert.Matches("Plugin not found : .*missing.dll$", box.Text.Trim());
                // Selects the word Problem (7 characters) in the heading to read its colour and
                // font.
                box.Select(box.Text.IndexOf("Problem with addin"), 7);
                Assert.Equal(Color.Red.ToArgb(), box.SelectionColor.ToArgb());
                Assert.True(box.SelectionFont.Bold);
            }
        }

        [Fact]
        public void PerformanceMonitorShowsAllInstancesOfTheCounter()
        {
            // The (*) instance in the counter path means every instance of the counter is shown,
            // not one named instance.
            using (F_PerfMon f = new F_PerfMon("host1", "Processor", "% Processor Time", null))
                Assert.Equal(@"\\host1\Processor(*)\% Processor Time", f.Controls.OfType<AxSystemMonitor.AxSystemMonitor>().Single().Items[0]);
        }

        [Fact]
        public void MadeUpKeyLeavesProgramUnregistered()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Zendalia\PingMonitor"))
            {
                rk.SetValue("Name", "Someone");
                rk.SetValue("Email", "someone@example.org");
                rk.SetValue("Key", Convert.ToBase64String(new byte[64]));
            }
            try
            {
                // Init reads the values written above from the registry, so it must run after
                // them.
                F_REGISTER.Init();
                Assert.False(F_REGISTER.IsRegistered);
                Assert.Null(F_REGISTER.GetHashedKey());
            }
            finally
            {
                // The key is deleted even when an assertion fails, so later runs start with no
                // registration data.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Zendalia\PingMonitor");
            }
        }
    }
}
