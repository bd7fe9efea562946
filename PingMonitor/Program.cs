using System;
using System.IO;
using System.Windows.Forms;

namespace PingMonitor
{
    /// <summary>
    /// Start of the tray program; the checks list file is the first argument, else PingMonitor.json
    /// beside the program.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            PingMonitorEngine.IsUI = true;
            log4net.Config.XmlConfigurator.Configure();
            F_REGISTER.Init();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new PingMonitorApplicationContext(args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PingMonitor.json")));
        }
    }
}
