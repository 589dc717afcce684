/*
 * Issues and reads the signed tokens that carry a user's identity and roles, and offers a few
 * static lookups. generateToken and generateCustomerToken build claim lists, sign them with
 * HMAC-SHA256 using the configured secret and return the compact token string. The get*FromJWT
 * methods, userIsInRole and AppVersionHigherOrEqualsThan read the current request through a static
 * IHttpContextAccessor, so configJwt must run before any of them. generateToken also needs it when
 * issuing employee or mail-management tokens. When the Encrypted setting is on, the secret is
 * decrypted in the constructor before any signing.
 */
using TelviMex.Basic.Logic.Rechte;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Services
{
    public class Helper
    {
        /// <summary>
        /// Static, so the one accessor set by configJwt serves every Helper instance; until then
        /// every request-reading member throws.
        /// </summary>
        private static IHttpContextAccessor _httpContextAccessor;

        public JWT JwtConfig { get; }
        public AppSettingsHelper AppSettingsHelper { get; }

        private HttpContext JWTCurrent => _httpContextAccessor.HttpContext;
        private cl_RechteCode permissionSrv = new cl_RechteCode();

        /// <summary>
        /// Leaves JwtConfig and AppSettingsHelper null, so token generation fails on an instance
        /// built this way; the static members still work.
        /// </summary>
        public Helper() { }

        public Helper(JWT jwtConfig, AppSettingsHelper appSettingsHelper)
        {
            JwtConfig = jwtConfig;
            this.AppSettingsHelper = appSettingsHelper;

            // With Encrypted true, Secret is replaced on the passed JWT object itself, so the
            // generators later build the signing key from the decrypted value.
            if (this.AppSettingsHelper.ReadAppSetting("Encrypted", false))
            {
                JwtConfig.Secret = AppSettingsHelper.GetDecryptedAppSetting(JwtConfig.Secret);
            }
        }

        /// <summary>
        /// Returns the MD5 digest of the text (read with Encoding.Default) as uppercase hex. With
        /// isPassword true, the literal USERPW is prefixed to the input and ~X to the output,
        /// giving 34 characters instead of 32. The same text only matches an earlier hash when both
        /// use the same flag.
        /// </summary>
        public static string createMD5Hash(string text, bool isPassword = true)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                var byteArray = System.Text.Encoding.Default.GetBytes((isPassword ? "USERPW" : "") + text);

                var byteHashArray = md5.ComputeHash(byteArray);

                var sb = new StringBuilder();

                if (isPassword)
                {
                    sb.Append("~X");
                }

                for (var i = 0; i <= byteHashArray.Length - 1; i++)
                {
                    sb.Append(byteHashArray[i].ToString("X2"));
                }

                var hashId = sb.ToString();

                return hashId.ToUpper();
            }
        }

        /// <summary>
        /// Role precedence is password recovery, then desktop, then mail management, with employee
        /// as the fallback. Only the last two add permission roles, and only when the App-Version
        /// header is 1.6.0 or higher. A refresh token lives one year whatever the other flags are,
        /// a recovery token one hour, and anything else ten minutes.
        /// </summary>
        public async Task<string> generateToken(int id, string firstName, string lastName, string userName, string deviceDescription, string uid, bool isRefreshToken = false, bool isPasswordRecovery = false, bool isDesktop = false, bool isMailmanagement = false)
        {
            List<Claim> claimsList = new List<Claim>
            {
                new Claim("firstName", firstName),
                new Claim("lastName", lastName),
                new Claim("id", id.ToString()),
                new Claim("userName", userName),
                new Claim("deviceUID", uid),
                new Claim("deviceDescription", deviceDescription)
            };

            if (isPasswordRecovery)
            {
                claimsList.Add(new Claim("role", "passwordRecovery"));
                claimsList.Add(new Claim("isPasswordRecovery", "true"));
            }
            else if (isDesktop)
            {
                claimsList.Add(new Claim("role", "TicketsystemDesktop"));
            } 
            else
            {
                if (isMailmanagement)
                {
                    claimsList.Add(new Claim("role", "mailmanagement"));
                }
                else
                {
                    claimsList.Add(new Claim("role", "employee"));
                }

                if (AppVersionHigherOrEqualsThan("1.6.0"))
                {
                    cl_Rechte[] rechte = await permissionSrv.GetRechteFromMitarbeiterAsync(id);

                    if (cl_RechteCode.RechtFür("Zugriff auf Einstellungen", rechte)) claimsList.Add(new Claim("role", "access_settings"));
                    // Added when the user lacks this restricting right, so an employee with no
                    // rights at all gets see_other_worktimes but neither of the other two roles.
                    if (!cl_RechteCode.RechtFür("Nur eigene Arbeitszeit sehen", rechte)) claimsList.Add(new Claim("role", "see_other_worktimes"));
                    if (cl_RechteCode.RechtFür("Auswertungscenter öffnen", rechte)) claimsList.Add(new Claim("role", "see_dashboard"));
                }
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            // The secret's characters become ASCII key bytes, so tokens only verify with the same
            // Secret string.
            var key = Encoding.ASCII.GetBytes(JwtConfig.Secret);
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claimsList.ToArray()),
                Expires = !isRefreshToken
                    ? !isPasswordRecovery ? DateTime.UtcNow.AddMinutes(10) : DateTime.UtcNow.AddHours(1)
                    : DateTime.UtcNow.AddYears(1),
                Issuer = JwtConfig.Issuer,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// The role is passwordCustomer when isPasswordToken is set, even if isPasswordRecovery is
        /// also set; otherwise passwordRecoveryCustomer, else customer. Lifetime is one day for
        /// refresh and password tokens and thirty minutes otherwise; isPasswordRecovery alone does
        /// not lengthen it.
        /// </summary>
        public string generateCustomerToken(int id, string username, string firstName, string lastName, bool isRefreshToken = false, bool isPasswordToken = false, bool isPasswordRecovery = false)
        {
            var claims = new[]
            {
                new Claim("userName", username),
                new Claim("id", id.ToString()),
                new Claim("firstName", firstName),
                new Claim("lastName", lastName),
                new Claim("role", (isPasswordToken ? "passwordCustomer" : (isPasswordRecovery ? "passwordRecoveryCustomer" : "customer"))),
                (isPasswordRecovery ? new Claim("isPasswordRecovery", "true") : null)
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var key = Encoding.ASCII.GetBytes(JwtConfig.Secret);
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = !isRefreshToken
                    ? (isPasswordToken ? DateTime.UtcNow.AddDays(1) : DateTime.UtcNow.AddMinutes(30))
                    : DateTime.UtcNow.AddDays(1),
                Issuer = JwtConfig.Issuer,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Must be called before any request-reading member of any Helper is used.
        /// </summary>
        public static void configJwt(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string getTokenString()
        {
            // Removes every occurrence of the Bearer prefix; a request without an Authorization
            // header yields an empty string.
            return JWTCurrent.Request.Headers["Authorization"].ToString().Replace("Bearer ", "");
        }

        public int getIdFromJWT()
        {
            // A missing id claim makes FirstOrDefault return null, and the Value access then
            // throws; a non-numeric id makes Convert.ToInt32 throw.
            return Convert.ToInt32(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "id").Value);
        }

        public string getFirstNameFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "firstName").Value);
        }

        public string getLastNameFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "lastName").Value);
        }

        public string getUserNameFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "userName").Value);
        }

        public string getDeviceUIDFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "deviceUID").Value);
        }

        public string getDeviceDescriptionFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "deviceDescription").Value);
        }

        /// <summary>
        /// Only recovery tokens carry this claim, so on any other token this throws instead of
        /// returning a false value.
        /// </summary>
        public string getIsPasswordRecoveryFromJWT()
        {
            return Convert.ToString(JWTCurrent.User.Claims.FirstOrDefault(u => u.Type == "isPasswordRecovery").Value);
        }

        public bool userIsInRole(string role)
        {
            return JWTCurrent.User.IsInRole(role);
        }

        /// <summary>
        /// Matching is case-sensitive; anything other than the three texts, including null, gives
        /// 0.
        /// </summary>
        public static int getStatusIdByText(string state)
        {
            switch (state)
            {
                case "open":
                    return 1;
                case "wait":
                    return 2;
                case "finish":
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Every id other than 1 and 2, including 0 and negatives, returns the third text.
        /// </summary>
        public static string getPriorityText(int id)
        {
            switch (id)
            {
                case 1:
                    return "Niedrig";
                case 2:
                    return "Mittel";
                default:
                    return "Hoch";
            }
        }

        /// <summary>
        /// A missing or empty App-Version header gives false. Otherwise both strings are parsed
        /// with System.Version and compared numerically part by part, so a header of 1.10.2 passes
        /// a check against 1.6.0. A header that is not a valid version makes the constructor throw.
        /// </summary>
        public static bool AppVersionHigherOrEqualsThan(string version)
        {
            string appVersion = (string)_httpContextAccessor.HttpContext.Request.Headers["App-Version"];

            if (string.IsNullOrEmpty(appVersion)) return false; else
            {
                int versionCheck = new Version(appVersion).CompareTo(new Version(version));
                // Equal versions pass, so the result is true whenever the header version is at
                // least the requested one.
                if (versionCheck > 0) return true; else if (versionCheck < 0) return false; else return true;
            }
        }
    }
}
