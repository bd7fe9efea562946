// Stand-in for the System Monitor ActiveX control (sysmon.ocx) and its interop assemblies
// (AxSystemMonitor, SystemMonitor), which are not served for this platform. It draws no graph:
// it only lists the counter paths it was given, so that F_PerfMon opens and shows its counter.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSystemMonitor
{
    public class AxSystemMonitor : ListBox, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public void AddCounter(string pathName, out SystemMonitor.ICounterItem item)
        {
            Items.Add(pathName);
            item = new CounterItem();
        }

        public void BeginInit() { }

        public void EndInit() { }

        class CounterItem : SystemMonitor.ICounterItem { }
    }
}

namespace SystemMonitor
{
    public interface ICounterItem { }
}
