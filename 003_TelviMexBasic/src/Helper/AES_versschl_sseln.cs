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
            aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(passwort));
            byte[] daten = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(daten).ToArray());
        }

        public string Entschlüsseln(string text, string passwort)
        {
            return Entschluesseln(text, passwort);
        }
    }
}
