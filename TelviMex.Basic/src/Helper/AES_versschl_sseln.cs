using System.Security.Cryptography;
using System.Text;

namespace TelviMex.Basic.Helper
{
    /// <summary>
    /// AES-CBC mit dem MD5 des Passworts als Schlüssel; der zufällige IV steht vor dem Base64-Text.
    /// </summary>
    public class AES_versschlüsseln : AESOldHelper
    {
        public string Verschlüsseln(string text, string passwort)
        {
            using Aes aes = Aes.Create();
            using MD5 md5 = MD5.Create();
            aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(passwort));
            byte[] klartext = Encoding.UTF8.GetBytes(text);
            byte[] daten = aes.CreateEncryptor().TransformFinalBlock(klartext, 0, klartext.Length);
            return Convert.ToBase64String(aes.IV.Concat(daten).ToArray());
        }

        public string Entschlüsseln(string text, string passwort)
        {
            return Entschluesseln(text, passwort);
        }
    }
}
