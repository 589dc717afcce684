/*
 * Signs mailbox accounts in to Microsoft over OAuth 2 and writes the resulting user name and
 * access token into both the incoming and outgoing server settings of a cl_Mail_Postfach, which
 * every method returns. Login works only from a token cache file that must already exist, reusing
 * tokens held in a static in-memory list until they expire and otherwise asking MSAL silently.
 * LoginAsync opens the same per-mailbox cache, tries silently first and falls back to an
 * interactive sign-in unless onlyRefresh is set. LoginAsync2 always signs in interactively without
 * a persistent cache and checks the token with an IMAP login before storing it. On failure every
 * method puts the exception message into Posteingang.Benutzer instead of throwing.
 */
using TelviMex.Core;
using TelviMex.Mail;
using TelviMex.Mail.OAUTH;
using MailKit.Net.Imap;
using MailKit.Security;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TelviMex.Mail.OAUTH
{
    public class clOAUTH_Microsoft
    {

        /// <summary>
        /// Static, so entries are shared by all instances and keyed only by account user name; an
        /// entry is added only when none matched or the matching one was just removed.
        /// </summary>
        static List<MicrosoftTokenSafe> _AuthHistory = new List<MicrosoftTokenSafe>();
        public delegate void FehlerEventHandler(string Meldung);
        /// <summary>
        /// Raised only by LoginAsync2, with the exception message.
        /// </summary>
        public event FehlerEventHandler Fehler;

        public cl_Mail_Postfach Login(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {
                // The cache name is the mailbox label trimmed, with spaces and dots removed, e.g.
                // "Sales Box 2.0" becomes "SalesBox20"; LoginAsync builds the same name, so both
                // share one cache.
                var cacheHelper = new TokenCacheHelper(anmeldung.Bezeichnung.Trim().Replace(" ", "").Replace(".", ""));
                // Without the cache file this path never signs in, because it has no interactive
                // fallback.
                if (File.Exists(cacheHelper.CacheFilePath))
                {
                    var clientId = anmeldung.OAUTH2_ClientID;
                    var tenantId = anmeldung.OAUTH2_TenantID;

                    // Create the public client application (desktop app), with a default redirect URI
                    IPublicClientApplication app = PublicClientApplicationBuilder.Create(clientId)
                        // Microsoft sign-in at the authority host of the Office365API settings (by default the stand-in).
                        .WithAuthority(new Uri(new Uri(TelviMex.Basic.PublicSettings.Instance.Office365API.authorityHost), tenantId).ToString())
                        .WithInstanceDiscovery(false)
                        .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                        .Build();
                    // Must run before GetAccountsAsync so the accounts and tokens come from the
                    // per-mailbox cache.
                    cacheHelper.EnableSerialization(app.UserTokenCache);

                    // offline_access asks for a refresh token, which later silent calls use to
                    // renew the access token.
                    var scopes = new string[] { "offline_access", "email", "https://outlook.office.com/IMAP.AccessAsUser.All", "https://outlook.office.com/POP.AccessAsUser.All", "https://outlook.office.com/SMTP.Send" };

                    var accountsAwaiter = app.GetAccountsAsync().GetAwaiter();
                    accountsAwaiter.GetResult();

                    accountsAwaiter = app.GetAccountsAsync().GetAwaiter();
                    // With several cached accounts the first is used; with none the method returns
                    // the mailbox unchanged and logs nothing.
                    IAccount? account = accountsAwaiter.GetResult().FirstOrDefault();

                    try
                    {
                        if (account != null)
                        {
                            // A cached entry counts as expired when ExpiresOn equals the current
                            // time; if it has not expired, MSAL is not contacted.
                            if (_AuthHistory.Any(x => x.Anmeldename == account.Username))
                            {
                                var authhistory = _AuthHistory.First(x => x.Anmeldename == account.Username);
                                // An entry whose token has expired is dropped and a fresh token
                                // is fetched silently; until then it is returned as is, without
                                // asking MSAL.
                                if (authhistory.ExpiresOn <= DateTimeOffset.Now)
                                {
                                    _AuthHistory.Remove(authhistory);
                                }
                                else
                                {
                                    anmeldung.Posteingang.Benutzer = account.Username;
                                    anmeldung.Posteingang.Passwort = authhistory.AccessToken;
                                    anmeldung.Postausgang.Benutzer = account.Username;
                                    anmeldung.Postausgang.Passwort = authhistory.AccessToken;
                                    return anmeldung;
                                }
                            }


                            
                            // MSAL answers from its cache or renews with the refresh token, and
                            // throws MsalUiRequiredException when only user interaction could
                            // help.
                            var authToken = app.AcquireTokenSilent(scopes, account).ExecuteAsync().GetAwaiter().GetResult();

                            anmeldung.Posteingang.Benutzer = authToken.Account.Username;
                            anmeldung.Posteingang.Passwort = authToken.AccessToken;
                            anmeldung.Postausgang.Benutzer = authToken.Account.Username;
                            anmeldung.Postausgang.Passwort = authToken.AccessToken;

                            _AuthHistory.Add(new MicrosoftTokenSafe { Anmeldename = account.Username, AccessToken = authToken.AccessToken, CreateDate = DateTime.Now, ExpiresOn = authToken.ExpiresOn });
                            return anmeldung;
                        }
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        // The mailbox is then returned with its previous credentials untouched.
                        SYRINEXLog.Write(ex.Message, this, true);
                    }



                    
                }
                else
                {
                    // The mailbox is returned unchanged, so callers cannot tell this case from
                    // success by the returned object alone.
                    SYRINEXLog.Write("E-Mail Office365 TokenCache nicht vorhanden. E-Mail Account muss neu Verbunden werden.", this, true);
                    return anmeldung;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
                // Failure is signalled by overwriting the user name with the message; Passwort
                // keeps its old value.
                anmeldung.Posteingang.Benutzer = ex.Message;
            }
            return anmeldung;
        }



        public async Task<cl_Mail_Postfach> LoginAsync2(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {
                var options = new PublicClientApplicationOptions
                {
                    ClientId = anmeldung.OAUTH2_ClientID,
                    TenantId = anmeldung.OAUTH2_TenantID,
                    RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient",
                };

                // No cache serialization is enabled here, so the token lives only in this app
                // instance's memory.
                var app = PublicClientApplicationBuilder.CreateWithApplicationOptions(options).Build();


                var scopes = new string[] { "email", "offline_access", "https://outlook.office.com/IMAP.AccessAsUser.All", "https://outlook.office.com/POP.AccessAsUser.All", "https://outlook.office.com/SMTP.Send" };
                // Opens a sign-in prompt on every call, since no cached account is consulted
                // first.
                var authToken = await app.AcquireTokenInteractive(scopes).ExecuteAsync();


                // XOAUTH2 pairs the signed-in user name with the access token as the IMAP
                // credential.
                var oauth2 = new SaslMechanismOAuth2(authToken.Account.Username, authToken.AccessToken);

                using (var client = new ImapClient())
                {
                    // Port 993 with SslOnConnect uses TLS from the first byte rather than
                    // STARTTLS.
                    await client.ConnectAsync("outlook.office365.com", 993, SecureSocketOptions.SslOnConnect);
                    await client.AuthenticateAsync(oauth2);

                    await client.DisconnectAsync(true);

                    // Credentials are written only after the IMAP authentication succeeded; a
                    // rejected token goes to the catch block instead.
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

        public async Task<cl_Mail_Postfach> LoginAsync(cl_Mail_Postfach anmeldung, bool onlyRefresh)
        {
            try
            {
                var cacheHelper = new TokenCacheHelper(anmeldung.Bezeichnung.Trim().Replace(" ", "").Replace(".", ""));
                var clientId = anmeldung.OAUTH2_ClientID;
                var tenantId = anmeldung.OAUTH2_TenantID;
                // Create the public client application (desktop app), with a default redirect URI
                IPublicClientApplication app = PublicClientApplicationBuilder.Create(clientId)
                    .WithWindowsEmbeddedBrowserSupport()
                    // Microsoft sign-in at the authority host of the Office365API settings (by default the stand-in).
                    .WithAuthority(new Uri(new Uri(TelviMex.Basic.PublicSettings.Instance.Office365API.authorityHost), tenantId).ToString())
                    .WithInstanceDiscovery(false)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .Build();
                // Unlike Login, the cache is hooked up whether or not its file exists, so a first
                // sign-in can start an empty cache.
                cacheHelper.EnableSerialization(app.UserTokenCache);

                var scopes = new string[] { "offline_access", "email", "https://outlook.office.com/IMAP.AccessAsUser.All", "https://outlook.office.com/POP.AccessAsUser.All", "https://outlook.office.com/SMTP.Send" };

                await app.GetAccountsAsync();
                IAccount? account = (await app.GetAccountsAsync()).FirstOrDefault();

                bool erfolgreich = false;
                try
                {
                    if (account != null)
                    {
                        var authToken = await app.AcquireTokenSilent(scopes, account).ExecuteAsync();
                        anmeldung.Posteingang.Benutzer = authToken.Account.Username;
                        anmeldung.Posteingang.Passwort = authToken.AccessToken;
                        anmeldung.Postausgang.Benutzer = authToken.Account.Username;
                        anmeldung.Postausgang.Passwort = authToken.AccessToken;
                        erfolgreich = true;
                    }
                }
                catch (MsalUiRequiredException ex)
                {
                    // Only the inner exception is logged; control then falls through to the
                    // interactive fallback check.
                    SYRINEXLog.Write(ex.InnerException, this);
                }

                
                // Silent success skips this; silent failure with onlyRefresh true returns the
                // mailbox unchanged; no account or a failed silent attempt without onlyRefresh
                // leads to the interactive prompt.
                if ((erfolgreich == false) & (onlyRefresh == false))
                {
                    // MSAL stores this result in the user token cache whose serialization was
                    // enabled above, so a later silent call can find the account.
                    var authResult = await app.AcquireTokenInteractive(scopes).ExecuteAsync();
                    anmeldung.Posteingang.Benutzer = authResult.Account.Username;
                    anmeldung.Posteingang.Passwort = authResult.AccessToken;
                    anmeldung.Postausgang.Benutzer = authResult.Account.Username;
                    anmeldung.Postausgang.Passwort = authResult.AccessToken;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
                // Same failure signal as Login: the message replaces the incoming user name.
                anmeldung.Posteingang.Benutzer = ex.Message;
            }
            return anmeldung;
        }


    



    }

    /// <summary>
    /// One in-memory cache entry: the account name, its access token, the local time it was
    /// fetched and the token's expiry, which ends its reuse.
    /// </summary>
    public class MicrosoftTokenSafe
    {
        public string Anmeldename { get; set; }
        public string AccessToken { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Login compares this against DateTimeOffset.Now to decide whether the entry may still be
        /// reused.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; set; }
    }
}
