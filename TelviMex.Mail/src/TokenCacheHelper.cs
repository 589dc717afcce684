using Microsoft.Identity.Client;
using System.Security.Cryptography;
using System.IO;
using TelviMex.Basic;

namespace TelviMex.Mail
{
    public class TokenCacheHelper
    {
        public string CacheFilePath { get; set; }
        public readonly object FileLock = new object();


        public TokenCacheHelper(string Postfachname)
        {
            // One cache file per mailbox name in the settings folder. If it is missing there, the
            // file in the parent folder is used when one exists.
            CacheFilePath = Path.Combine(PublicSettings.SettingsPath, Postfachname + ".msalcache.bin3");
            if(File.Exists(CacheFilePath) == false)
            {
                CacheFilePath = Path.Combine(PublicSettings.SettingsPath, Postfachname + ".msalcache.bin3");
            }

            CacheFilePath = Path.Combine(PublicSettings.SettingsPath, Postfachname + ".msalcache.bin3");

            // Prüfen, ob die Datei fehlt
            if (!File.Exists(CacheFilePath))
            {
                // Oberes Verzeichnis ermitteln
                var parentDir = Directory.GetParent(PublicSettings.SettingsPath);

                if (parentDir != null)
                {
                    // Neuer Pfad im oberen Verzeichnis
                    string parentPath = Path.Combine(parentDir.FullName, Postfachname + ".msalcache.bin3");

                    // Prüfen, ob die Datei im oberen Verzeichnis existiert
                    if (File.Exists(parentPath))
                    {
                        CacheFilePath = parentPath; // auf die Datei im Parent zeigen
                    }
                }
            }
        }





        /// <summary>
        /// MSAL calls this before every cache access; a missing file loads an empty cache.
        /// </summary>
        public void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // On Windows the file is DPAPI-encrypted for the current Windows user, so another
                // account or machine cannot decrypt it; elsewhere (no DPAPI) it is plain.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? (OperatingSystem.IsWindows() ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser) : File.ReadAllBytes(CacheFilePath))
                        : null);
            }
        }

        /// <summary>
        /// Writes only when MSAL reports a change, which avoids re-encrypting the file on every
        /// token read.
        /// </summary>
        public void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                // The same lock as the read, so a read never sees a half-written file within this
                // instance.
                lock (FileLock)
                {
                    // reflect changesgs in the persistent store
                    File.WriteAllBytes(CacheFilePath, OperatingSystem.IsWindows()
                        ? ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser)
                        : args.TokenCache.SerializeMsalV3());
                }
            }
        }

        /// <summary>
        /// Must be called on the client's token cache before any token request, or tokens are not
        /// persisted.
        /// </summary>
        public void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
