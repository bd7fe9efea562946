/*
 * Hosts a System Monitor ActiveX control charting one performance counter on a given host. The
 * counter path is built as \\host\category(instance)\counter, and any failure is shown in a
 * message box instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PingMonitor
{
	public class F_PerfMon : Form
	{
		private IContainer components;
		private AxSystemMonitor.AxSystemMonitor SM;

		public F_PerfMon(string host, string category, string counter, string instance)
		{
			InitializeComponent();
			Icon = Properties.Resources.Icon1;
			PingMonitorApplicationContext.CheckIcon();
			try
			{
				SystemMonitor.ICounterItem dummy;
				// An empty or null instance becomes the * wildcard, which selects every instance
				// of the category.
				if (string.IsNullOrEmpty(instance))
					SM.AddCounter("\\\\" + host + "\\" + category + "(*)\\" + counter, out dummy);
				else
					SM.AddCounter("\\\\" + host + "\\" + category + "(" + instance + ")\\" + counter, out dummy);
			}
			catch (Exception ex)
			{
				MsgBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			PingMonitorApplicationContext.NormalIcon();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(F_PerfMon));
			SM = new AxSystemMonitor.AxSystemMonitor();
			((ISupportInitialize)SM).BeginInit();
			SuspendLayout();
			SM.Dock = DockStyle.Fill;
			SM.Enabled = true;
			SM.Location = new Point(0, 0);
			SM.Name = "SM";
			SM.OcxState = (AxHost.State)resources.GetObject("SM.OcxState");
			SM.Size = new Size(948, 618);
			SM.TabIndex = 0;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(948, 618);
			Controls.Add(SM);
			Name = "F_PerfMon";
			SizeGripStyle = SizeGripStyle.Show;
			Text = "Performance monitor";
			((ISupportInitialize)SM).EndInit();
			ResumeLayout(false);
		}
	}
}
