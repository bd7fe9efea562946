/*
 * Json.NET converter for string properties such as CheckWinSCP.Pass. When the Encryption setting
 * is on, it writes the value as DPAPI ciphertext and decrypts it on read. The entropy is the
 * UTF-16 bytes of the last dot-separated segment of the JSON path. For example, "Checks[2].Pass"
 * gives "Pass", so the ciphertext does not depend on where the check sits in the list.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Text;

namespace PingMonitor
{
    public class EncryptingJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!Properties.Settings.Default.Encryption)
            {
                writer.WriteValue(value);
                return;
            }

            string s = (string)value;
            // A null or empty password is written as JSON null rather than encrypted.
            if (String.IsNullOrEmpty(s))
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(DPAPI.EncryptString(s.ToSecureString(), Encoding.Unicode.GetBytes(writer.Path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last())));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (!Properties.Settings.Default.Encryption)
                return reader.Value;

            string encryptedInput = reader.Value as string;
            // An empty or non-string token is returned unchanged, without any decryption attempt.
            if (String.IsNullOrEmpty(encryptedInput))
                return reader.Value;
            try
            {
                return DPAPI.DecryptString(encryptedInput, Encoding.Unicode.GetBytes(reader.Path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Last())).ToInsecureString();
            }
            catch
            {
                // When decryption fails, the UI asks for the password again. Outside the UI an
                // error is logged and the property becomes null.
                if (PingMonitorEngine.IsUI)
                {
                    using (var f = new F_AskPass() { Text = String.Format(Properties.Resources.EncryptionFor, reader.Path) })
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            PingMonitorEngine.IsNewCryptedPass = true;
                            // The typed password is used for this load only; IsNewCryptedPass
                            // flags that the stored value must be re-encrypted.
                            return f.txt_pass.Text;
                        }
                }
                else
                    Utils.log.Error(String.Format(Properties.Resources.MustBeEncrypted, reader.Path));
                return null;
            }
        }

        /// <summary>
        /// CanConvert accepts only strings.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
