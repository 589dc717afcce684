using TelviMex.Basic;
using DevExpress.XtraEditors;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TelviMex.UI.Module
{
    public partial class mod_Boards : XtraUserControl
    {
        private int _userID;
        public mod_Boards(int userID)
        {
            InitializeComponent();
            _userID = userID;
        }
        private async void mod_Boards_Load(object sender, EventArgs e)
        {
            // If the login request throws (server unreachable, a stored password that is no Base64,
            // a reply without data), the token stays empty and the check below reports it.
            string accessToken = null;
            try
            {
                accessToken = await GenerateTokenAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);  // Gibt alle Details der Ausnahme aus
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                MessageBox.Show("Token konnte nicht generiert werden.");
                return;
            }

            var baseUrl = PublicSettings.Instance.TicketApp.Host + "/boards";

            string theme = "dark";
            // "%23" is the URL-encoded '#', so each value arrives at the page as a hex colour.
            string themeGreen = "%232B593F";
            string themeYellow = "%2389632A";
            string themeRed = "%23ED0000";
            string themeAccent = "%232383E2";
            string themeBackground1 = "%23202020";
            string themeBackground2 = "%23282828";
            string themeBackground3 = "%232c2c2c";

            var urlBuilder = new StringBuilder();
            urlBuilder.Append(baseUrl)
                 .Append("?theme=").Append(theme)
                 .Append("&green=").Append(themeGreen)
                 .Append("&yellow=").Append(themeYellow)
                 .Append("&red=").Append(themeRed)
                 .Append("&accent=").Append(themeAccent)
                 .Append("&background1=").Append(themeBackground1)
                 .Append("&background2=").Append(themeBackground2)
                 .Append("&background3=").Append(themeBackground3)
                 .Append("&token=").Append(accessToken);

            var url = urlBuilder.ToString();

            // Setting Source also triggers WebView2's implicit initialisation of the browser
            // environment.
            wv_Boards.Source = new Uri(url);
        }
        private async Task<string> GenerateTokenAsync()
        {   
            var username = PublicSettings.Instance.TicketApp.User;
            // The stored setting is Base64 of UTF-8 text in the form "ivhex:cipherhex". That is
            // why it is decoded to bytes and then back to a string before decrypting.
            var encryptedPassword = Convert.FromBase64String(PublicSettings.Instance.TicketApp.Password);
            var cipherText = Encoding.UTF8.GetString(encryptedPassword);
            var password = DecryptPassword(cipherText);  // Hier Passwort entschlüsseln

            var loginData = new
            {
                username = username,
                password = password,
                mobileLogin = 1
            };

            var json = JsonSerializer.Serialize(loginData);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            using (var client = new HttpClient())
            {
                var requestUri = PublicSettings.Instance.TicketApp.Host + "/api/user/login";
                var response = await client.PostAsync(requestUri, content);

                // A non-success status falls through to string.Empty, which the Load handler
                // reports as a failed token.
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    var tokenResponse = JsonSerializer.Deserialize<TokenResponse>(responseString);

                    // The response must contain "data.token". A body without "data" throws
                    // here instead of returning an empty string.
                    return tokenResponse.data.token;  // Hier nur den Token zurückgeben
                }
            }

            return string.Empty;
        }

        private string DecryptPassword(string cipherText)
        {
            // This must encode to 16, 24 or 32 UTF-8 bytes. Any other length makes setting aes.Key
            // throw, and the method then returns null.
            var key = "REPLACE_WITH_32_CHAR_SECRET_KEY!";

            try
            {
                using (Aes aes = Aes.Create())
                {
                    if (aes == null)
                    {
                        throw new InvalidOperationException("AES-Provider ist nicht verfügbar.");
                    }

                    // Setze den Schlüssel
                    aes.Key = Encoding.UTF8.GetBytes(key);

                    // Trenne den IV und den verschlüsselten Text mit dem Trennzeichen ':'
                    var parts = cipherText.Split(':');

                    // Konvertiere den IV von hex zu byte array
                    var ivBytes = FromHexString(parts[0]);
                    // The IV must be exactly 16 bytes, so parts[0] must hold 32 hex characters.
                    // Otherwise the assignment throws and the method returns null.
                    aes.IV = ivBytes;

                    // Konvertiere den verschlüsselten Text von hex zu byte array
                    var cipherTextBytes = FromHexString(parts[1]);

                    // Entschlüsseln
                    var decryptor = aes.CreateDecryptor();
                    // TransformFinalBlock removes the default PKCS7 padding. A wrong key or IV
                    // usually surfaces here as a CryptographicException.
                    var decryptedBytes = decryptor.TransformFinalBlock(cipherTextBytes, 0, cipherTextBytes.Length);

                    // Konvertiere das entschlüsselte Byte-Array in einen String
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);  // Gibt alle Details der Ausnahme aus
                // Every failure ends here with null, including input without ':' (parts[1] is out
                // of range) and bad hex.
                return null;
            }
        }

        // Hilfsmethode zum Konvertieren eines Hex-Strings in ein byte[]
        public static byte[] FromHexString(string hexString)
        {
            // An odd length drops the last character, so "abc" yields one byte, 0xAB. A non-hex
            // pair makes Convert.ToByte throw.
            var byteArray = new byte[hexString.Length / 2];
            for (int i = 0; i < byteArray.Length; i++)
            {
                byteArray[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return byteArray;
        }
        private class TokenResponse
        {
            public TokenData data { get; set; }
        }

        private class TokenData
        {
            public string token { get; set; }
            public string refreshToken { get; set; }
        }
    }
}
