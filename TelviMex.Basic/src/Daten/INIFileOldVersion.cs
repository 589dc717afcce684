/*
 * Reads a value from an INI file through the Windows GetPrivateProfileString call, and returns an
 * empty string when Pfad is empty or the file is missing. For the two connection-string keys, a
 * non-empty value that contains neither "Data Source" nor "Server" is treated as encrypted and is
 * decrypted with AESOldHelper.
 */
using TelviMex.Basic.Helper;
using System.IO;
using System.Text;

namespace TelviMex.Basic.Daten
{
    class INIFileOldVersion
    {
        public string Pfad { get; set; }
        public string WertLesen(string Sektion, string Schlüssel, string Standardwert = "", int BufferSize = 1024)
        {
            if (Pfad == "")
            {
                return "";
            }

            if (!File.Exists(Pfad))
            {
                return "";
            }
            // BufferSize sets both the buffer capacity and nSize, so longer values come back cut
            // short.
            StringBuilder rtn = new StringBuilder(BufferSize);
            GetPrivateProfileString(Sektion, Schlüssel, Standardwert, rtn, BufferSize, Pfad);
            string strValue = rtn.ToString();
            if(Schlüssel == "db_connstr" | Schlüssel == "dbAdmin_connstr") {
                if(!strValue.Contains("Data Source") & !strValue.Contains("Server") & strValue != "")
                {
                    AESOldHelper aes = new();
                    string check = aes.Entschluesseln(strValue, "<LEGACY_AES_KEY>");
                    // If decryption returns an empty result, the stored text is kept unchanged.
                    if (check != "")
                    {
                        strValue = check;
                    }
                }
            }
            return strValue;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string lpApplicationName, string lpSchlüsselName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
    }
}
