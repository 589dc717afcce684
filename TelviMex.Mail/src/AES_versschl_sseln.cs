/*
 * Encrypts and decrypts strings with AES (Rijndael with its default 128-bit block), using a key
 * that is the MD5 hash of a password, and stores such encrypted text in files. Verschlüsseln
 * outputs Base64 of a random 16-byte IV followed by the ciphertext, and Entschlüsseln reads that
 * same layout back, so the two must stay in step. datei_schreiben and datei_lesen wrap them with
 * one fixed password literal and create the file's directory first.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelviMex.Mail
{
    public
        class AES_versschlüsseln
    {
        public string Verschlüsseln(string text, string passwort)
        {

            RijndaelManaged aes = new RijndaelManaged();


            MD5CryptoServiceProvider hash_aes = new MD5CryptoServiceProvider();


            // MD5 always yields 16 bytes, so the key is 128 bits whatever the password length.
            byte[] key = hash_aes.ComputeHash(Encoding.UTF8.GetBytes(passwort));
            hash_aes.Clear();


            aes.Key = key;


            // A fresh random IV on each call means the same text and password give different
            // output every time.
            aes.GenerateIV();
            byte[] iv = aes.IV;


            MemoryStream encrypted_stream = new MemoryStream();
            // The IV is written first and unencrypted, so Entschlüsseln can take the first 16
            // bytes back as the IV.
            encrypted_stream.Write(iv, 0, iv.Length);


            CryptoStream crypt_stream = new CryptoStream(encrypted_stream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            byte[] plain_bytes = Encoding.UTF8.GetBytes(text);
            crypt_stream.Write(plain_bytes, 0, plain_bytes.Length);
            // FlushFinalBlock writes the last padded block, which would otherwise be missing from
            // encrypted_stream before ToArray. Example: 5 bytes of text pad to one 16-byte block,
            // so with the IV the output is 32 bytes, or 44 Base64 characters.
            crypt_stream.FlushFinalBlock();


            string encoded = Convert.ToBase64String(encrypted_stream.ToArray());


            crypt_stream.Close();
            aes.Clear();

            return encoded;
        }

        public string Entschlüsseln(string text, string passwort)
        {

            string plaintext = null;
            try
            {
                // --- Initialize a new instance of the RijndaelManaged class to decrypt
                RijndaelManaged aes = new RijndaelManaged();
                // Must equal the IV length written by Verschlüsseln, which is 16 bytes, the AES
                // block size.
                int iv_length = 16;


                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes(passwort));
                md5.Clear();


                // FromBase64String throws on malformed input, and a wrong password usually fails
                // on padding; the catch below turns both into an empty result.
                MemoryStream encrypted_stream = new MemoryStream(Convert.FromBase64String(text));
                byte[] iv = new byte[iv_length];
                encrypted_stream.Read(iv, 0, iv_length);


                aes.IV = iv;
                aes.Key = key;


                CryptoStream crypt_stream = new CryptoStream(encrypted_stream, aes.CreateDecryptor(), CryptoStreamMode.Read);
                // The buffer is ciphertext length plus one byte, which is always at least the
                // plaintext size because padding only removes bytes. Example: a 32-byte stream
                // gives a 17-byte buffer for at most 15 bytes of text.
                byte[] buffer = new byte[(int)encrypted_stream.Length - iv_length + 1];
                // read holds the number of decrypted bytes, so only those bytes are decoded into
                // the string.
                int read = crypt_stream.Read(buffer, 0, buffer.Length);
                plaintext = Encoding.UTF8.GetString(buffer, 0, read);
                crypt_stream.Close();

                aes.Clear();
            }
            catch (Exception ex)
            {
                // Any failure gives an empty string rather than null or an exception, so callers
                // cannot tell a failed decryption from empty text.
                plaintext = "";
            }
            return plaintext;
        }

        public string datei_lesen(string pfad)
        {
            // The directory is created even when only reading, so a later write to the same path
            // finds it in place.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pfad)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pfad));
            }

            if (System.IO.File.Exists(pfad))
            {
                StreamReader sr = new StreamReader(new FileStream(pfad, FileMode.Open));
                // Uses the same password literal as datei_schreiben; if one is changed without the
                // other, existing files decrypt to an empty string.
                string inh = Entschlüsseln(sr.ReadToEnd(), "FILE_ENCRYPTION_PASSWORD_PLACEHOLDER");
                sr.Close();
                return inh;
            }
            else
            {
                // A missing file gives an empty string, the same result as a file that fails to
                // decrypt.
                return "";
            }
        }

        public void datei_schreiben(string pfad, string inhalt)
        {
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pfad)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pfad));
            }
            // A failed delete is ignored because FileMode.Create below truncates an existing file
            // anyway.
            if (System.IO.File.Exists(pfad))
            {
                try
                {
                    System.IO.File.Delete(pfad);
                }
                catch (Exception)
                {
                }

            }
            StreamWriter sr = new StreamWriter(new FileStream(pfad, FileMode.Create));
            sr.Write(Verschlüsseln(inhalt, "FILE_ENCRYPTION_PASSWORD_PLACEHOLDER"));
            sr.Close();
        }
    }
}
