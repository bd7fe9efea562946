using System.Drawing;
using System.Windows.Forms;

namespace PingMonitor
{
    /// <summary>
    /// Appends text at the end of a RichTextBox in a colour (null: the box's own) and bold when
    /// asked.
    /// </summary>
    public static class RichTextBoxTool
    {
        public static void AppendText(RichTextBox box, string text, Color? color = null, bool bold = false)
        {
            int start = box.TextLength;
            box.AppendText(text ?? "");
            box.Select(start, box.TextLength - start);
            box.SelectionColor = color ?? box.ForeColor;
            box.SelectionFont = new Font(box.Font, bold ? FontStyle.Bold : FontStyle.Regular);
            box.Select(box.TextLength, 0);
        }

        public static void AppendLine(RichTextBox box, string text = null, Color? color = null, bool bold = false)
        {
            AppendText(box, text + System.Environment.NewLine, color, bold);
        }
    }
}
