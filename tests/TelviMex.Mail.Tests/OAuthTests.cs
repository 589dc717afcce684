using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using TelviMex.Basic;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Mail.Tests;

/// <summary>Microsoft 365 sign-in of a mailbox at the Microsoft part of stubs/RemoteServices (MICROSOFT_GRAPH: its https address).</summary>
public class OAuthTests
{
    private static readonly string Anmeldung = (Environment.GetEnvironmentVariable("MICROSOFT_GRAPH") ?? "https://localhost:5091") + "/";

    /// <summary>The user's browser: the sign-in address answers with the way back to the app.</summary>
    private class Browser : ICustomWebUi
    {
        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            return (await http.GetAsync(authorizationUri, cancellationToken)).Headers.Location;
        }
    }

    [Fact]
    public async Task SignedInMailboxGetsItsTokenSilently()
    {
        PublicSettings.Instance.Office365API.authorityHost = Anmeldung;
        string name = Unique("Microsoft365");
        cl_Mail_Postfach Postfach() => new() { Bezeichnung = name, OAUTH2_ClientID = "client-local", OAUTH2_TenantID = "tenant-local" };
        Assert.Null(new clOAUTH_Microsoft().Login(Postfach(), true).Posteingang.Passwort);
        // Interactive sign-in without the Windows browser: MSAL's own takes no nativeclient redirect address.
        Assert.Contains("loopback", (await new OAUTH.clOAUTH_Microsoft().LoginAsync(Postfach(), false)).Posteingang.Benutzer);

        // The sign-in as the mailbox dialog's browser makes it, into the mailbox's token cache.
        var app = PublicClientApplicationBuilder.Create("client-local").WithAuthority(Anmeldung + "tenant-local").WithInstanceDiscovery(false).WithRedirectUri("http://localhost").Build();
        new TokenCacheHelper(name).EnableSerialization(app.UserTokenCache);
        await app.AcquireTokenInteractive(new[] { "https://outlook.office.com/IMAP.AccessAsUser.All" }).WithCustomWebUi(new Browser()).ExecuteAsync();

        // The mailbox's token for the IMAP, POP3 and SMTP scopes, through its refresh token.
        var postfach = new clOAUTH_Microsoft().Login(Postfach(), true);
        Assert.Equal("postfach@tenant-local.example", postfach.Postausgang.Benutzer);
        Assert.Equal(postfach.Posteingang.Passwort, (await new OAUTH.clOAUTH_Microsoft().LoginAsync(Postfach(), true)).Postausgang.Passwort);
    }
}
