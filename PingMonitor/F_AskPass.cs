/*
 * A modal password prompt where OK and Cancel, also bound to Enter and Escape, set DialogResult,
 * and the caller reads the typed text from the public txt_pass box.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace PingMonitor
{
	public class F_AskPass : Form
	{
		private IContainer components;
		private Button btn_OK;
		private Button btn_Cancel;
		private Label label1;
		public TextBox txt_pass;

		public F_AskPass()
		{
			InitializeComponent();
			Icon = Properties.Resources.Icon1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(F_AskPass));
			btn_OK = new Button();
			btn_Cancel = new Button();
			label1 = new Label();
			txt_pass = new TextBox();
			SuspendLayout();
			resources.ApplyResources(btn_OK, "btn_OK");
			btn_OK.DialogResult = DialogResult.OK;
			btn_OK.Name = "btn_OK";
			btn_OK.UseVisualStyleBackColor = true;
			resources.ApplyResources(btn_Cancel, "btn_Cancel");
			btn_Cancel.DialogResult = DialogResult.Cancel;
			btn_Cancel.Name = "btn_Cancel";
			btn_Cancel.UseVisualStyleBackColor = true;
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			resources.ApplyResources(txt_pass, "txt_pass");
			txt_pass.Name = "txt_pass";
			AcceptButton = btn_OK;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btn_Cancel;
			Controls.Add(txt_pass);
			Controls.Add(label1);
			Controls.Add(btn_Cancel);
			Controls.Add(btn_OK);
			Name = "F_AskPass";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
