/*
 * A read-only rich-text viewer for long reports. Callers set Title and Message, or build the text
 * piece by piece with AppendText and AppendLine, and may show the form modal or not. Printing
 * pages through the box's own text by cutting off whatever each page held. A finished print
 * therefore leaves the box empty and closes the form with OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace PingMonitor
{
	public class F_LONG_MESSAGE : Form, IStatutAdd
	{
		private IContainer components;
		private Button btn_Close;
		private RichTextBox txt_LongMessage;
		private Button btn_Print;

		public string Message { set { txt_LongMessage.Text = value; } }

		public string Title { set { Text = value; } }

		public Button BtnClose { get { return btn_Close; } }

		/// <summary>
		/// Only true changes the font, to a fixed-width face; false leaves the current font, so
		/// this setter cannot switch back.
		/// </summary>
		public bool NonProportionalFont { set { if (value) txt_LongMessage.Font = new Font("Courier New", 10); } }

		public bool PrintVisible { set { btn_Print.Visible = value; } }

		public F_LONG_MESSAGE()
		{
			InitializeComponent();
			Icon = Properties.Resources.Icon1;
		}

		public void AppendText(string text, Color? color = null, bool bold = false)
		{
			RichTextBoxTool.AppendText(txt_LongMessage, text, color, bold);
		}

		public void AppendLine(string text = null, Color? color = null, bool bold = false)
		{
			RichTextBoxTool.AppendLine(txt_LongMessage, text, color, bold);
		}

		public void GoToBegin()
		{
			txt_LongMessage.SelectionStart = 0;
			txt_LongMessage.ScrollToCaret();
		}

		private void btn_Print_Click(object sender, EventArgs e)
		{
			using (PrintDocument pd = new PrintDocument() { OriginAtMargins = true })
			{
				pd.PrintPage += PrintPage;
				pd.Print();
			}
			// A modal form closes once DialogResult is set, but a non-modal one does not, so it is
			// closed explicitly.
			DialogResult = DialogResult.OK;
			if (!Modal)
				Close();
		}

		void PrintPage(object sender, PrintPageEventArgs e)
		{
			using (Font font = new Font("Courier new", 9))
			{
				// The rectangle starts at the origin because OriginAtMargins already moves drawing
				// to the margin corner.
				Rectangle rect = new Rectangle(Point.Empty, e.MarginBounds.Size);
				StringFormat fmt = StringFormat.GenericTypographic;
				fmt.SetTabStops(0, new float[] { 20 });

				int charsFitted, linesFitted;
				// charsFitted is how much of the text fits on one page. For example, with 5000
				// characters and 3000 fitting, those 3000 print, the last 2000 stay and another
				// page is requested.
				e.Graphics.MeasureString(txt_LongMessage.Text, font, rect.Size, fmt, out charsFitted, out linesFitted);

				e.Graphics.DrawString(txt_LongMessage.Text, font, Brushes.Black, rect, fmt);
				txt_LongMessage.Text = txt_LongMessage.Text.Substring(charsFitted);
				e.HasMorePages = txt_LongMessage.Text.Length > 0;
			}
		}

		private void btn_Close_Click(object sender, EventArgs e)
		{
			if (!Modal)
				Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(F_LONG_MESSAGE));
			btn_Close = new Button();
			txt_LongMessage = new RichTextBox();
			btn_Print = new Button();
			SuspendLayout();
			resources.ApplyResources(btn_Close, "btn_Close");
			btn_Close.DialogResult = DialogResult.OK;
			btn_Close.Name = "btn_Close";
			btn_Close.Click += new EventHandler(btn_Close_Click);
			resources.ApplyResources(txt_LongMessage, "txt_LongMessage");
			txt_LongMessage.BackColor = SystemColors.Window;
			txt_LongMessage.Name = "txt_LongMessage";
			txt_LongMessage.ReadOnly = true;
			resources.ApplyResources(btn_Print, "btn_Print");
			btn_Print.Name = "btn_Print";
			btn_Print.Click += new EventHandler(btn_Print_Click);
			AcceptButton = btn_Close;
			CancelButton = btn_Close;
			resources.ApplyResources(this, "$this");
			Controls.Add(btn_Print);
			Controls.Add(btn_Close);
			Controls.Add(txt_LongMessage);
			Name = "F_LONG_MESSAGE";
			ResumeLayout(false);
		}
	}
}
