using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using PMPluginInterface;

namespace PingMonitor
{
    /// <summary>
    /// Runs an add-in implementing IPM: loaded and given OnLoad once, on the first run, then asked
    /// Check(Args) on each run. The add-in reports a failed check by throwing.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CheckPlugin : Check
    {
        /// <summary>
        /// The add-in's DLL, relative to the program's folder or absolute.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Dll { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        public string Args { get; set; }

        IPM _plugin;

        public override void CheckNow()
        {
            LastMessage = null;
            OneTimeMessage = null;
            if (_plugin == null)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Dll);
                Type t = File.Exists(path) ? Assembly.LoadFrom(path).GetExportedTypes().FirstOrDefault(x => typeof(IPM).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract) : null;
                if (t == null)
                {
                    LastMessage = String.Format(Properties.Resources.PluginNotFound, path);
                    throw new NoLogException();
                }
                IPM plugin = (IPM)Activator.CreateInstance(t);
                plugin.OnLoad();
                _plugin = plugin;
                Utils.log.Info(Properties.Resources.PluginLoaded + " : " + path);
            }
            LastMessage = _plugin.Check(Args);
        }

        /// <summary>
        /// Keeps the add-in loaded across a reload of the list, so OnLoad is not called again.
        /// </summary>
        public override void CopyStateFromCurrentList()
        {
            base.CopyStateFromCurrentList();
            if (PingMonitorEngine.GetFirstCheckWithNameAndType(Name, GetType()) is CheckPlugin c && c.Dll == Dll)
                _plugin = c._plugin;
        }
    }
}
