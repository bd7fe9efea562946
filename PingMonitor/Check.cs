using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PingMonitor
{
    /// <summary>
    /// Base of every check in the list: its name from the JSON file, and the state of its last
    /// runs (message, consecutive fails, time), which a reload of the list carries over.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Check
    {
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        public string LastMessage { get; set; }

        public string OneTimeMessage { get; set; }

        public int NbFails { get; set; }

        public DateTime LastCheck { get; set; }

        public Guid Guid { get; } = Guid.NewGuid();

        public abstract void CheckNow();

        public virtual MenuItem CreateMenu()
        {
            return new MenuItem(Name, new MenuItem[] { new MenuItem(Properties.Resources.Resetfails, (s, e) => ResetNbFails(true)),
                                                       new MenuItem(Properties.Resources.ViewLastStatus, ViewLastStatus)});
        }

        public virtual void ResetNbFails(bool frommenu)
        {
            NbFails = 0;
        }

        public virtual void CopyStateFromCurrentList()
        {
            Check c = PingMonitorEngine.GetFirstCheckWithNameAndType(Name, GetType());
            if (c == null) return;
            NbFails = c.NbFails;
            LastCheck = c.LastCheck;
            LastMessage = c.LastMessage;
        }

        void ViewLastStatus(object sender, EventArgs e)
        {
            F_LONG_MESSAGE f = new F_LONG_MESSAGE() { Title = Name, PrintVisible = true };
            // Shown first: Mono's RichTextBox applies colours only once its window exists.
            f.Show();
            IStatutAdd s = f;
            s.AppendLine(Properties.Resources.LastCheck + " : " + LastCheck);
            if (NbFails > 0)
                s.AppendLine(String.Format(Properties.Resources.ProblemWith, Name), Color.Red, true);
            else
                s.AppendLine(Properties.Resources.OK, Color.Green, true);
            s.AppendLine(LastMessage);
            f.GoToBegin();
        }
    }
}
