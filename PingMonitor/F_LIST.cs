/*
 * A checked-list picker dialog. Callers fill clb_list with Item entries, each pairing a label with
 * a Guid, and read the checked rows after OK; one checkbox ticks or clears every row.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace PingMonitor
{
	public class F_LIST : Form
	{
		private IContainer components;
		private Button btn_OK;
		private Button btn_cancel;
		public CheckedListBox clb_list;
		private CheckBox chk_all;

		public F_LIST()
		{
			InitializeComponent();
			clb_list.DisplayMember = "Text";
			clb_list.ValueMember = "Value";
		}

		public class Item
		{
			public override string ToString()
			{
				return Text;
			}

			public string Text { get; set; }
			public Guid Value { get; set; }
		}

		/// <summary>
		/// Each row is set to the checkbox's state, so unchecking it also clears rows the user had
		/// ticked by hand.
		/// </summary>
		private void chk_all_CheckedChanged(object sender, EventArgs e)
		{
			for (int i = 0; i < clb_list.Items.Count; i++)
				clb_list.SetItemChecked(i, chk_all.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			clb_list = new CheckedListBox();
			btn_OK = new Button();
			btn_cancel = new Button();
			chk_all = new CheckBox();
			SuspendLayout();
			clb_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			clb_list.CheckOnClick = true;
			clb_list.FormattingEnabled = true;
			clb_list.Location = new Point(12, 12);
			clb_list.Name = "clb_list";
			clb_list.Size = new Size(472, 229);
			clb_list.TabIndex = 0;
			btn_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btn_OK.DialogResult = DialogResult.OK;
			btn_OK.Location = new Point(12, 297);
			btn_OK.Name = "btn_OK";
			btn_OK.Size = new Size(75, 23);
			btn_OK.TabIndex = 2;
			btn_OK.Text = "OK";
			btn_OK.UseVisualStyleBackColor = true;
			btn_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btn_cancel.DialogResult = DialogResult.Cancel;
			btn_cancel.Location = new Point(409, 297);
			btn_cancel.Name = "btn_cancel";
			btn_cancel.Size = new Size(75, 23);
			btn_cancel.TabIndex = 3;
			btn_cancel.Text = "Cancel";
			btn_cancel.UseVisualStyleBackColor = true;
			chk_all.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			chk_all.AutoSize = true;
			chk_all.Location = new Point(17, 262);
			chk_all.Name = "chk_all";
			chk_all.Size = new Size(123, 17);
			chk_all.TabIndex = 1;
			chk_all.Text = "Check / uncheck all";
			chk_all.UseVisualStyleBackColor = true;
			chk_all.CheckedChanged += new EventHandler(chk_all_CheckedChanged);
			AcceptButton = btn_OK;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btn_cancel;
			ClientSize = new Size(496, 332);
			Controls.Add(chk_all);
			Controls.Add(btn_cancel);
			Controls.Add(btn_OK);
			Controls.Add(clb_list);
			Name = "F_LIST";
			Text = "Select items";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
