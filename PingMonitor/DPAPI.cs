/*
 * Wraps Windows DPAPI (ProtectedData) with CurrentUser scope, turning SecureStrings into Base64
 * ciphertext and back. Decryption only works with the same entropy bytes used for encryption, and
 * callers here pass the UTF-16 bytes of a setting or JSON property name. DecryptConfigString reads
 * an application setting. If decryption fails in the UI, it asks for the password, puts its
 * encrypted form on the clipboard and returns the typed value for this run.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace PingMonitor
{
    public static class DPAPI
    {
        public static string EncryptString(SecureString input, byte[] entropy)
        {
            // The text is encoded as UTF-16 to match DecryptString. CurrentUser scope means only
            // the same Windows account can decrypt the result.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(ToInsecureString(input)), entropy, DataProtectionScope.CurrentUser));
        }

        public static SecureString DecryptString(string encryptedData, byte[] entropy)
        {
            byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), optionalEntropy: entropy, scope: DataProtectionScope.CurrentUser);
            return ToSecureString(Encoding.Unicode.GetString(decryptedData));
        }

        public static SecureString ToSecureString(this string input)
        {
            if (input == null) return null;
            var secure = new SecureString();
            foreach (var c in input)
                secure.AppendChar(c);
            // MakeReadOnly stops later AppendChar calls on the returned SecureString.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(this SecureString input)
        {
            if (input == null) return null;
            var ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // ZeroFreeBSTR wipes the unmanaged copy before freeing it, even when
                // PtrToStringBSTR throws.
                Marshal.ZeroFreeBSTR(ptr);
            }
        }

        /// <summary>
        /// When Encryption is off, the stored text is returned as is, and a missing or null value
        /// stays null. When it is on, an empty value gives an empty SecureString. Otherwise
        /// propname is the entropy, so a value encrypted under one setting name cannot be decrypted
        /// under another.
        /// </summary>
        internal static SecureString DecryptConfigString(Properties.Settings settings, string propname)
        {
            string encryptedText = (string)settings.PropertyValues[propname]?.PropertyValue;

            if (!Properties.Settings.Default.Encryption)
                return encryptedText.ToSecureString();

            if (String.IsNullOrEmpty(encryptedText))
                return new SecureString();

            try
            {
                return DPAPI.DecryptString(encryptedText, Encoding.Unicode.GetBytes(propname));
            }
            catch
            {
                if (PingMonitorEngine.IsUI)
                {
                    using (var f = new F_AskPass() { Text = String.Format(Properties.Resources.EncryptionFor, propname) })
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            PingMonitorEngine.IsNewCryptedPass = true;
                            Clipboard.SetText(DPAPI.EncryptString(f.txt_pass.Text.ToSecureString(), Encoding.Unicode.GetBytes(propname)));
                            MsgBox.Show(Properties.Resources.CryptedInClipboard, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return f.txt_pass.Text.ToSecureString();
                        }
                }
                else
                    Utils.log.Error(String.Format(Properties.Resources.MustBeEncrypted, propname));

                // Reached outside the UI, or when the password dialog is cancelled.
                return null;
            }
        }
    }
}
