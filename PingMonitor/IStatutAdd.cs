/*
 * Contract for writing status text, with optional color and bold styling.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PingMonitor
{
    public interface IStatutAdd
    {        
        /// <summary>
        /// Only AppendLine lets the text argument be omitted.
        /// </summary>
        void AppendLine(String txt = null, Color? color = null, bool bold = false);
        void AppendText(String txt, Color? color = null, bool bold = false);
    }

}
