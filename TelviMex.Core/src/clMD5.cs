using System;
using System.Security.Cryptography;
using System.Text;

namespace TelviMex.Core
{
    public class clMD5
    {


        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the UTF-8 bytes of input. A null input
        /// throws from GetBytes.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                var erg = "";
                // Konvertiere den Eingabestring in ein Byte-Array und berechne den Hash.
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Erstelle einen String-Builder, um den berechneten Hash zu speichern
                var sBuilder = new StringBuilder();

                // schleife durch jeden Byte des Hash-Datenarrays und formatiere jedes einen hexadezimalen String.
                for (int i = 0, loopTo = data.Length - 1; i <= loopTo; i++)
                    sBuilder.Append(data[i].ToString("x2"));

                // gebe die hexadezimale Zeichenfolge zurück.
                erg = sBuilder.ToString();
                return erg;
            }

        }
    }
}
