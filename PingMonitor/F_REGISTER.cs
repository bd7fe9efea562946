/*
 * Holds the registration state. Init loads name, email and key from the current user's registry,
 * and Check verifies the key as an ECDSA signature over name + "PingMonitor" + email, setting the
 * static IsRegistered flag. The dialog shows the stored values, and on OK checks the typed ones,
 * saving them only when valid. GetHashedKey returns only a SHA-256 of the key bytes.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PingMonitor
{
	public class F_REGISTER : Form
	{
		static string _Name, _Email, _Key;

		public static bool IsRegistered;

		private IContainer components;
		private Button btn_OK;
		private Label lbl_Name;
		private Label lbl_Email;
		private Label lbl_Key;
		private TextBox txt_Name;
		private TextBox txt_Email;
		private TextBox txt_Key;
		private Button btn_Cancel;

		public F_REGISTER()
		{
			InitializeComponent();
		}

		private void F_REGISTER_Load(object sender, EventArgs e)
		{
			txt_Name.Text = _Name;
			txt_Email.Text = _Email;
			txt_Key.Text = _Key;
		}

		public static void Init()
		{
			using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Zendalia\PingMonitor"))
			{
				if (rk != null)
				{
					_Name = rk.GetValue("Name") as string;
					_Email = rk.GetValue("Email") as string;
					_Key = rk.GetValue("Key") as string;
				}
			}
			Check();
		}

		static void Check()
		{
			// The flag is reset first, so a missing field or any exception, such as bad Base64 or
			// a malformed signature, leaves it false.
			IsRegistered = false;
			if (!string.IsNullOrEmpty(_Name) && !string.IsNullOrEmpty(_Email) && !string.IsNullOrEmpty(_Key))
				try
				{
					ECDsaCng b = new ECDsaCng(CngKey.Import(Convert.FromBase64String("RUNTMSAAAAC/Sbj1L7xjC8Wkb1JU1bMx8QN8HSv6v+AIwrpx1qK6gWOTyr1SDlyKFTcHtigvj8IAhA+le3d4ewGLsjbbFhXu"), CngKeyBlobFormat.EccPublicBlob));
					IsRegistered = b.VerifyData(Encoding.UTF8.GetBytes(_Name + "PingMonitor" + _Email), Convert.FromBase64String(_Key));
					b.Clear();
				}
				catch { }
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			_Name = txt_Name.Text.Trim();
			_Email = txt_Email.Text.Trim();
			// Every whitespace character is removed, not just the ends, so a key pasted with line
			// breaks or spaces still decodes.
			_Key = string.Join(string.Empty, txt_Key.Text.Where(c => !char.IsWhiteSpace(c)));
			Check();
			if (IsRegistered)
			{
				RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("Zendalia").CreateSubKey("PingMonitor");
				rk.SetValue("Name", _Name);
				rk.SetValue("Email", _Email);
				rk.SetValue("Key", _Key);
				rk.Close();

				MsgBox.Show(Properties.Resources.PMIsRegistered, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				DialogResult = DialogResult.OK;
				PingMonitorApplicationContext.CheckForUpdate(true);
			}
			else
			{
				MsgBox.Show(Properties.Resources.BadKey, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// None keeps the dialog open, since the OK button would otherwise close it with
				// OK.
				DialogResult = DialogResult.None;
			}
		}

		public static string GetHashedKey()
		{
			try
			{
				// A Base64 SHA-256 digest is always 44 characters long; the result is null when
				// not registered.
				return IsRegistered ? Convert.ToBase64String(SHA256.Create().ComputeHash(Convert.FromBase64String(_Key))) : null;
			}
			catch
			{
				return null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(F_REGISTER));
			btn_OK = new Button();
			lbl_Name = new Label();
			lbl_Email = new Label();
			lbl_Key = new Label();
			txt_Name = new TextBox();
			txt_Email = new TextBox();
			txt_Key = new TextBox();
			btn_Cancel = new Button();
			SuspendLayout();
			resources.ApplyResources(btn_OK, "btn_OK");
			btn_OK.DialogResult = DialogResult.OK;
			btn_OK.Name = "btn_OK";
			btn_OK.UseVisualStyleBackColor = true;
			btn_OK.Click += new EventHandler(btn_OK_Click);
			resources.ApplyResources(lbl_Name, "lbl_Name");
			lbl_Name.Name = "lbl_Name";
			resources.ApplyResources(lbl_Email, "lbl_Email");
			lbl_Email.Name = "lbl_Email";
			resources.ApplyResources(lbl_Key, "lbl_Key");
			lbl_Key.Name = "lbl_Key";
			resources.ApplyResources(txt_Name, "txt_Name");
			txt_Name.Name = "txt_Name";
			resources.ApplyResources(txt_Email, "txt_Email");
			txt_Email.Name = "txt_Email";
			resources.ApplyResources(txt_Key, "txt_Key");
			txt_Key.Name = "txt_Key";
			resources.ApplyResources(btn_Cancel, "btn_Cancel");
			btn_Cancel.DialogResult = DialogResult.Cancel;
			btn_Cancel.Name = "btn_Cancel";
			btn_Cancel.UseVisualStyleBackColor = true;
			AcceptButton = btn_OK;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btn_Cancel;
			Controls.Add(btn_Cancel);
			Controls.Add(txt_Key);
			Controls.Add(txt_Email);
			Controls.Add(txt_Name);
			Controls.Add(lbl_Key);
			Controls.Add(lbl_Email);
			Controls.Add(lbl_Name);
			Controls.Add(btn_OK);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "F_REGISTER";
			Load += new EventHandler(F_REGISTER_Load);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
