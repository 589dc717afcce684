/*
 * Obtains Microsoft OAuth2 access tokens for a mailbox setting and writes the user name and token
 * into both its incoming and outgoing logins, with the token used as the password. Login and
 * LoginAsync work from a per-mailbox token cache file through TokenCacheHelper and MSAL silent
 * refresh. LoginAsync can also fall back to interactive sign-in, while LoginAsync2 always signs in
 * interactively and tests the token against an IMAP server. Login also keeps a static list of
 * issued tokens per user name, so repeated calls can skip MSAL until a token expires. Exceptions
 * reaching an outer catch are logged, and the error message is placed in Posteingang.Benutzer.
 */
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Microsoft.Identity.Client;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Linq;
using System.Threading.Tasks;
using TelviMex.Core;

namespace TelviMex.Mail
{
    public class clOAUTH_Microsoft
    {
        /// <summary>
        /// The list is static, so all instances share it, but only Login reads and writes it. Login
        /// drops an expired entry before adding a fresh one, so its own calls keep at most one
        /// entry per user name.
        /// </summary>
        private static List<MicrosoftTokenSafe> _AuthHistory = new List<MicrosoftTokenSafe>();
        public delegate void FehlerEventHandler(string Meldung);
        /// <summary>
        /// Only LoginAsync2 raises this event, passing the error message.
        /// </summary>
        public event FehlerEventHandler? Fehler;

        /// <summary>
        /// Never prompts the user. Without a cache file it logs and returns the setting unchanged,
        /// and the same happens when the cache holds no account. Otherwise it returns a remembered
        /// token that is still valid, or else a silently refreshed one.
        /// </summary>
        public cl_Mail_Postfach Login(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {
                // The cache name is the mailbox Bezeichnung, trimmed and with spaces and dots
                // removed, so " Mail Büro.1 " gives "MailBüro1". LoginAsync derives the name the
                // same way, so both methods share one cache file.
                var cacheHelper = new TokenCacheHelper(anmeldung.Bezeichnung.Trim().Replace(" ", "").Replace(".", ""));

                if (File.Exists(cacheHelper.CacheFilePath))
                {
                    string clientId = anmeldung.OAUTH2_ClientID;
                    string tenantId = anmeldung.OAUTH2_TenantID;


                    var app = PublicClientApplicationBuilder.Create(clientId)
                            // Microsoft sign-in at the authority host of the Office365API settings (by default the stand-in).
                            .WithAuthority(new Uri(new Uri(TelviMex.Basic.PublicSettings.Instance.Office365API.authorityHost), tenantId).ToString())
                            .WithInstanceDiscovery(false)

                            .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                            .Build();

                    // This must run before GetAccountsAsync, so that the accounts are read from
                    // the cache file.
                    cacheHelper.EnableSerialization(app.UserTokenCache);

                    var scopes = new[] { "offline_access", "email", "https://outlook.office.com/IMAP.AccessAsUser.All",
                 "https://outlook.office.com/POP.AccessAsUser.All", "https://outlook.office.com/SMTP.Send" };


                    var accounts = app.GetAccountsAsync().GetAwaiter().GetResult();

                    // Only the first cached account is used.
                    var account = app.GetAccountsAsync().GetAwaiter().GetResult().FirstOrDefault();

                    try
                    {
                        if (account != null)
                        {
                            if (_AuthHistory.Any(x => (x.Anmeldename ?? "") == (account.Username ?? "")))
                            {
                                var hist = _AuthHistory.First(x => (x.Anmeldename ?? "") == (account.Username ?? ""));
                                // A remembered token is reused until it expires; after that the
                                // entry is dropped and a silent refresh follows.
                                if (hist.ExpiresOn <= DateTimeOffset.Now)
                                {
                                    _AuthHistory.Remove(hist);
                                }
                                else
                                {
                                    anmeldung.Posteingang.Benutzer = account.Username;
                                    anmeldung.Posteingang.Passwort = hist.AccessToken;
                                    anmeldung.Postausgang.Benutzer = account.Username;
                                    anmeldung.Postausgang.Passwort = hist.AccessToken;
                                    return anmeldung;
                                }
                            }

                            // When the cache cannot refresh without the user, this throws
                            // MsalUiRequiredException. That exception is only logged, and the
                            // setting comes back without new credentials.
                            var authResultSilent = app.AcquireTokenSilent(scopes, account).ExecuteAsync().GetAwaiter().GetResult();

                            anmeldung.Posteingang.Benutzer = authResultSilent.Account.Username;
                            anmeldung.Posteingang.Passwort = authResultSilent.AccessToken;
                            anmeldung.Postausgang.Benutzer = authResultSilent.Account.Username;
                            anmeldung.Postausgang.Passwort = authResultSilent.AccessToken;

                            // Stores the new token so that calls until it expires skip MSAL.
                            _AuthHistory.Add(new MicrosoftTokenSafe() { Anmeldename = account.Username, AccessToken = authResultSilent.AccessToken, CreateDate = DateTime.Now, ExpiresOn = authResultSilent.ExpiresOn });

                            return anmeldung;
                        }
                            
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        
                        SYRINEXLog.Write(ex.Message, this, true);
                    }
                    
                }
                else
                {
                    // Without the cache file no silent sign-in is possible. The mailbox must be
                    // connected again interactively.
                    SYRINEXLog.Write("E-Mail Office365 TokenCache nicht vorhanden. E-Mail Account muss neu Verbunden werden.", this, true);
                    return anmeldung;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
                // Callers see the failure as the error text in Posteingang.Benutzer. Postausgang
                // keeps its old values.
                anmeldung.Posteingang.Benutzer = ex.Message;
                
            }
            return anmeldung;
        }

        /// <summary>
        /// Always opens an interactive sign-in without a token cache, using the default authority
        /// for the tenant. It then checks the token by authenticating against the Office 365 IMAP
        /// host on port 993 over SSL and disconnecting again. The credentials are written only
        /// after that check succeeds.
        /// </summary>
        public async Task<cl_Mail_Postfach> LoginAsync2(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {


                // Create public client application builder
                var builder = PublicClientApplicationBuilder.CreateWithApplicationOptions(new PublicClientApplicationOptions
                {
                    ClientId = anmeldung.OAUTH2_ClientID,
                    TenantId = anmeldung.OAUTH2_TenantID,
                    RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient"
                });

                // Build MSAL public client app
                var publicClientApp = builder.Build();

                // Define required scopes for Outlook IMAP/SMTP/POP
                string[] scopes = new[]
                {
                    "email",
                    "offline_access",
                    "https://outlook.office.com/IMAP.AccessAsUser.All",
                    "https://outlook.office.com/POP.AccessAsUser.All",
                    "https://outlook.office.com/SMTP.Send"
                };

                // Acquire authentication result interactively
                var authToken = await publicClientApp.AcquireTokenInteractive(scopes).ExecuteAsync();


                // Create SASL OAuth2 mechanism using the access token
                var oauth2 = new MailKit.Security.SaslMechanismOAuth2(authToken.Account.Username, authToken.AccessToken);

                // Connect to Outlook IMAP server and authenticate
                using (var imapClient = new ImapClient())
                {
                    await imapClient.ConnectAsync("outlook.office365.com", 993, MailKit.Security.SecureSocketOptions.SslOnConnect);
                    await imapClient.AuthenticateAsync(oauth2);
                    await imapClient.DisconnectAsync(true);

                    anmeldung.Posteingang.Benutzer = authToken.Account.Username;
                    anmeldung.Posteingang.Passwort = authToken.AccessToken;
                    anmeldung.Postausgang.Benutzer = authToken.Account.Username;
                    anmeldung.Postausgang.Passwort = authToken.AccessToken;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex.Message, this, true);
                Fehler?.Invoke(ex.Message);
                anmeldung.Posteingang.Benutzer = ex.Message;
            }
            
            return anmeldung;
            
        }
        /// <summary>
        /// First tries a silent refresh from the shared cache file. If no cached account exists or
        /// MSAL needs the user, and onlyRefresh is false, it signs in interactively, and the
        /// serialization set up below stores the new tokens in the same cache. This method neither
        /// reads nor updates _AuthHistory.
        /// </summary>
        public async Task<cl_Mail_Postfach> LoginAsync(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {
                var cacheHelper = new TokenCacheHelper(anmeldung.Bezeichnung.Trim().Replace(" ", "").Replace(".", ""));

                string clientId = anmeldung.OAUTH2_ClientID;
                string tenantId = anmeldung.OAUTH2_TenantID;


                var app = PublicClientApplicationBuilder.Create(clientId)
                        // Microsoft sign-in at the authority host of the Office365API settings (by default the stand-in).
                        .WithAuthority(new Uri(new Uri(TelviMex.Basic.PublicSettings.Instance.Office365API.authorityHost), tenantId).ToString())
                        .WithInstanceDiscovery(false)
                        

                        .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                        .Build();

                // This must come before GetAccountsAsync, so that accounts and refresh tokens from
                // earlier runs are read from the file.
                cacheHelper.EnableSerialization(app.UserTokenCache);

                var scopes = new[] { "offline_access","email", "https://outlook.office.com/IMAP.AccessAsUser.All", 
                 "https://outlook.office.com/POP.AccessAsUser.All", "https://outlook.office.com/SMTP.Send" };

                var accounts = await app.GetAccountsAsync();


                var account = (await app.GetAccountsAsync()).FirstOrDefault();

                bool erfolgreich = false;
                try
                {
                    if (account != null)
                    {
                        var authResultSilent = await app.AcquireTokenSilent(scopes, account).ExecuteAsync();

                            


                        anmeldung.Posteingang.Benutzer = authResultSilent.Account.Username;
                        anmeldung.Posteingang.Passwort = authResultSilent.AccessToken;
                        anmeldung.Postausgang.Benutzer = authResultSilent.Account.Username;
                        anmeldung.Postausgang.Passwort = authResultSilent.AccessToken;
                        erfolgreich = true;
                    }
                }
                catch (MsalUiRequiredException ex)
                {
                    // Only the inner exception is logged here; erfolgreich stays false, so the
                    // interactive path below can still run.
                    SYRINEXLog.Write(ex.InnerException, this);
                }

                // With onlyRefresh true and no silent token, the setting is returned with its
                // previous credentials.
                if (!erfolgreich & !onlyRefresh)
                {

                    var authToken = await app.AcquireTokenInteractive(scopes).ExecuteAsync();
                    anmeldung.Posteingang.Benutzer = authToken.Account.Username;
                    anmeldung.Posteingang.Passwort = authToken.AccessToken;
                    anmeldung.Postausgang.Benutzer = authToken.Account.Username;
                    anmeldung.Postausgang.Passwort = authToken.AccessToken;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
                anmeldung.Posteingang.Benutzer = ex.Message;
            }
            return anmeldung;
        }



    }



    /// <summary>
    /// A remembered access token for one user name, with its creation time and the expiry that
    /// ends its reuse in Login.
    /// </summary>
    public class MicrosoftTokenSafe
    {
        public string Anmeldename { get; set; }
        public string AccessToken { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }




}
