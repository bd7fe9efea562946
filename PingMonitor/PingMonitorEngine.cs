using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using PMPluginInterface;

namespace PingMonitor
{
    /// <summary>
    /// Holds the current check list, loads and saves it as JSON (each entry naming its check type
    /// in $type) and runs one check through the fail-counting rules.
    /// </summary>
    public static class PingMonitorEngine
    {
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        /// <summary>
        /// True in the tray program: errors and password prompts are shown, not only logged.
        /// </summary>
        public static bool IsUI { get; set; }

        /// <summary>
        /// Raised while loading when a password was typed in because it could not be decrypted;
        /// the list is then saved again so that the file holds it encrypted.
        /// </summary>
        public static bool IsNewCryptedPass { get; set; }

        public static List<Check> Checks { get; private set; } = new List<Check>();

        public static Check GetFirstCheckWithNameAndType(string name, Type type)
        {
            return Checks.FirstOrDefault(c => c.Name == name && c.GetType() == type);
        }

        public static bool LoadList(string file)
        {
            Utils.log.Info(Properties.Resources.LoadingJSON + " " + file);
            try
            {
                List<Check> l = JsonConvert.DeserializeObject<List<Check>>(File.ReadAllText(file), JsonSettings) ?? new List<Check>();
                foreach (Check c in l)
                    c.CopyStateFromCurrentList();
                Checks = l;
            }
            catch (Exception ex)
            {
                IsNewCryptedPass = false;
                ShowError(String.Format(Properties.Resources.ProblemInJSON, file), ex);
                return false;
            }
            if (IsNewCryptedPass)
            {
                IsNewCryptedPass = false;
                return SaveList(file);
            }
            return true;
        }

        public static bool SaveList(string file)
        {
            Utils.log.Info(Properties.Resources.SavingJSON + " " + file);
            try
            {
                File.WriteAllText(file, JsonConvert.SerializeObject(Checks, typeof(List<Check>), JsonSettings));
                return true;
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.ProblemSavingJSON + file, ex);
                return false;
            }
        }

        static void ShowError(string message, Exception ex)
        {
            Utils.log.Error(message, ex);
            if (IsUI)
                MsgBox.Show(message + Environment.NewLine + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Runs one check: success clears its fail count; a NoLogException counts a fail without
        /// logging; an add-in's NoStackTraceExceptionMsg counts a fail and logs its message alone;
        /// any other exception counts a fail and is logged with its stack trace.
        /// </summary>
        public static void RunCheck(Check c)
        {
            PingMonitorApplicationContext.CheckIcon();
            try
            {
                c.CheckNow();
                c.ResetNbFails(false);
            }
            catch (NoLogException)
            {
                c.NbFails++;
            }
            catch (NoStackTraceExceptionMsg ex)
            {
                c.NbFails++;
                c.LastMessage = ex.Message;
                Utils.log.Error(c.Name + " : " + ex.Message);
            }
            catch (Exception ex)
            {
                c.NbFails++;
                c.LastMessage = ex.Message;
                Utils.log.Error(c.Name, ex);
            }
            finally
            {
                c.LastCheck = DateTime.Now;
                PingMonitorApplicationContext.NormalIcon();
            }
        }
    }
}
