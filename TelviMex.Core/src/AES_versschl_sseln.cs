/*
 * Encrypts strings with Rijndael, keyed by the MD5 digest of a UTF-8 passphrase, and keeps such
 * strings in files. Verschlüsseln returns Base64 of a random 16-byte IV followed by the
 * ciphertext, and Entschlüsseln expects exactly that layout and the same passphrase.
 * datei_schreiben and datei_lesen wrap the pair around file contents with one fixed passphrase, so
 * each reads what the other writes.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;


namespace TelviMex.Core
{
    public class AES_versschlüsseln
    {
        public string Verschlüsseln(string text, string passwort)
        {
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {
                    // MD5 always yields 16 bytes, so the key is 128 bits for any passphrase
                    // length.
                    byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes(passwort));
                    rijndael.Key = key;
                    rijndael.GenerateIV();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The IV is written ahead of the ciphertext so Entschlüsseln can take it
                        // from the first 16 bytes.
                        ms.Write(rijndael.IV, 0, rijndael.IV.Length);
                        using (CryptoStream cs = new CryptoStream(ms, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] array = Encoding.UTF8.GetBytes(text);
                            cs.Write(array, 0, array.Length);
                            // Emits the last padded block before ms.ToArray is read, because the
                            // CryptoStream is only disposed after the return value is built.
                            // Example: 5 text bytes pad to 16, and with the 16-byte IV that makes
                            // 32 bytes, or 44 Base64 characters.
                            cs.FlushFinalBlock();
                            return Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
        }

        public string Entschlüsseln(string text, string passwort)
        {
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {

                    byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes(passwort));
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        // Reads back the IV prefix; Key and IV must both be set before
                        // CreateDecryptor, which is why they are assigned first.
                        byte[] iv = new byte[16];
                        ms.Read(iv, 0, 16);
                        rijndael.IV = iv;
                        rijndael.Key = key;
                        using (CryptoStream cs = new CryptoStream(ms, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }


        public string datei_lesen(string pfad)
        {
            if (!Directory.Exists(Path.GetDirectoryName(pfad)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pfad));
            }


            // A missing file returns an empty string; an existing one is read whole and decrypted.
            if (File.Exists(pfad))
            {
                StreamReader sr = new StreamReader(new FileStream(pfad, FileMode.Open));
                string inhalt = Entschlüsseln(sr.ReadToEnd(), "<ENCRYPTION_PASSWORD>");
                sr.Close();
                return inhalt;
            }

            return "";
        }


        public void datei_schreiben(string pfad, string inhalt)
        {
            if (!Directory.Exists(Path.GetDirectoryName(pfad)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pfad));
            }

            if (File.Exists(pfad))
            {
                try
                {
                    // A failed delete is only logged, and FileMode.Create below still truncates or
                    // creates the file.
                    File.Delete(pfad);
                }
                catch (Exception ex)
                {

                    SYRINEXLog.Write(ex, this);
  
                }
                
            }

            StreamWriter sw = new StreamWriter(new FileStream(pfad, FileMode.Create));
            sw.Write(Verschlüsseln(inhalt, "<ENCRYPTION_PASSWORD>"));
            sw.Close();

        }
    }
}
