/*
 * Decrypts Base64 text whose first 16 bytes are the AES initialization vector and whose remaining
 * bytes are the ciphertext. The key is the MD5 hash of the UTF-8 password, and the plaintext is
 * returned as UTF-8.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelviMex.Basic.Helper
{
    public class AESOldHelper
    {
        public string Entschluesseln(string text, string passwort)
        {
            try
            {
                RijndaelManaged aes = new();
                int IVLen = 16;

                // MD5 always yields 16 bytes, which is a valid AES-128 key length.
                var DES = new MD5CryptoServiceProvider();
                byte[] HashMD5 = DES.ComputeHash(Encoding.UTF8.GetBytes(passwort));
                DES.Clear();


                MemoryStream mStream =
                    new MemoryStream(Convert.FromBase64String(text));
                byte[] iv = new byte[16];
                // Reading the IV first leaves the stream positioned at the ciphertext, which the
                // CryptoStream below then consumes.
                mStream.Read(iv, 0, IVLen);

                aes.IV = iv;
                aes.Key = HashMD5;

                using (CryptoStream cryptStream = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (MemoryStream dst = new MemoryStream())
                {
                    byte[] buff = new byte[1024];
                    int read;
                    do
                    {
                        read = cryptStream.Read(buff, 0, buff.Length);
                        dst.Write(buff, 0, read);
                    } while (read > 0);
                    return Encoding.UTF8.GetString(dst.ToArray());
                }
            }
            catch (Exception)
            {
                // Any failure, such as invalid Base64 or a padding error, returns an empty string
                // instead of throwing.
                return "";
            }
        }
    }
}
