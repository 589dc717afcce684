namespace TelviMex.Basic.Helper
{
    /// <summary>
    /// Static entry points; each call creates a new AES_versschlüsseln instance.
    /// </summary>
    public static class EncryptionHelper
    {
        public static string Encrypt(string text, string key)
        {
            return new AES_versschlüsseln().Verschlüsseln(text, key);
        }

        public static string Decrypt(string text, string key)
        {
            return new AES_versschlüsseln().Entschlüsseln(text, key);
        }
    }
}
