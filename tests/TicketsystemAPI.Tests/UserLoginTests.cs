using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TelviMex.Basic.Logic.Rechte;

namespace TicketsystemAPI.Tests;

public class UserLoginTests
{
    /// <summary>
    /// Creates and disposes its own factory only when none is passed in.
    /// </summary>
    private static async Task<(HttpStatusCode Status, JsonElement Body)> Login(string username, string password, string path = "/api/user/login", ApiFactory factory = null)
    {
        using var own = factory == null ? new ApiFactory() : null;
        var response = await (factory ?? own).CreateClient().PostAsJsonAsync(path, new { username, password, deviceDescription = "Tests" });
        return (response.StatusCode, await Users.Body(response));
    }

    /// <summary>
    /// Reads the role claims from the token at data.token.
    /// </summary>
    private static string[] Roles(JsonElement body) =>
        new JwtSecurityTokenHandler().ReadJwtToken(body.GetProperty("data").GetProperty("token").GetString()).Claims.Where(claim => claim.Type == "role").Select(claim => claim.Value).ToArray();

    /// <summary>Desktop_Api_Password as the server keeps it: "iv:cipher" in hex, AES-256 with its key.</summary>
    private static string Encrypted(string text)
    {
        using var aes = Aes.Create();
        // Must equal the key the server decrypts with, or the desktop password never matches.
        aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHARACTER_KEY___");
        // Each call uses a fresh random IV, written in front of the cipher text.
        return Convert.ToHexString(aes.IV) + ":" + Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
    }

    [Fact]
    public async Task RightPasswordReachesTheLicenceCheckWhichRefuses()
    {
        var (_, mail) = await Users.AddEmployee("geheim");

        var (status, body) = await Login(mail, "geheim");

        // A correct password gets as far as the licence check, which refuses with 403
        // "licenseLimit". No App_Anmeldungen row is written.
        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Equal("licenseLimit", body.GetProperty("responseType").GetString());
        Assert.Equal("license", body.GetProperty("data").GetProperty("listType").GetString());
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from App_Anmeldungen a join mitarbeiter m on m.ID = a.Mitarbeiter where m.E_Mail = @mail", ("@mail", mail)));
    }

    [Fact]
    public async Task WrongPasswordOrDeletedEmployeeIsALoginError()
    {
        var (_, mail) = await Users.AddEmployee("geheim");
        // The second argument, 255, gives the deleted employee named in the test.
        var (_, deleted) = await Users.AddEmployee("geheim", 255);

        // A wrong password and a deleted employee get the same 404 "loginError", so the response
        // does not reveal which case applied.
        foreach (var (user, password) in new[] { (mail, "falsch"), (deleted, "geheim") })
        {
            var (status, body) = await Login(user, password);
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal("loginError", body.GetProperty("responseType").GetString());
        }
    }

    [Fact]
    public async Task MailmanagementAndDesktopLoginGiveTheirTokensWithoutLicence()
    {
        var (_, mail) = await Users.AddEmployee("geheim");
        // The desktop password is supplied encrypted, the way the server stores it.
        using var factory = new ApiFactory(("Desktop_Api_Password", Encrypted("desktop-geheim")));

        var (mailmanagementStatus, mailmanagement) = await Login(mail, "geheim", "/api/user/login?isMailmanagement=true", factory);
        // The desktop login uses the fixed user name "TicketsystemDesktop" and no employee.
        var (desktopStatus, desktop) = await Login("TicketsystemDesktop", "desktop-geheim", factory: factory);
        var (wrongStatus, _) = await Login("TicketsystemDesktop", "falsch", factory: factory);

        Assert.Equal(HttpStatusCode.OK, mailmanagementStatus);
        // Neither login passes through the licence check, and each token holds just its own role.
        Assert.Equal(["mailmanagement"], Roles(mailmanagement));
        Assert.Equal(HttpStatusCode.OK, desktopStatus);
        Assert.Equal(["TicketsystemDesktop"], Roles(desktop));
        Assert.Equal(HttpStatusCode.NotFound, wrongStatus);
    }

    [Fact]
    public async Task FromAppVersion160TheTokenCarriesTheEmployeesStoredRights()
    {
        var (id, mail) = await Users.AddEmployee("geheim");
        using var factory = new ApiFactory();
        var client = factory.CreateClient();
        var rights = new cl_RechteCode();
        var stored = rights.DefaultRechte(true);
        stored.Single(right => right.Name == "Zugriff auf Einstellungen").Erlaubt = false;
        stored.Single(right => right.Name == "Nur eigene Arbeitszeit sehen").Erlaubt = false;
        Assert.True(await rights.SaveRechteFromMitarbeiterAsync(id, stored));
        // From app version 1.6.0 the stored rights are added to the token as roles.
        client.DefaultRequestHeaders.Add("App-Version", "1.6.0");

        var response = await client.PostAsJsonAsync("/api/user/login?isMailmanagement=true", new { username = mail, password = "geheim" });

        // With those two rights turned off, the roles after "mailmanagement" are
        // "see_other_worktimes" and "see_dashboard", in that order.
        Assert.Equal(["mailmanagement", "see_other_worktimes", "see_dashboard"], Roles(await Users.Body(response)));
    }

    [Fact]
    public async Task CustomerLoginIsRefusedWhileTheFeatureIsNotLicensed()
    {
        var (_, mail) = await Users.AddContactPerson();

        // While the customer feature is unlicensed, even an existing contact person gets 404
        // "loginError".
        var (status, body) = await Login(mail, "kunde1", "/api/user/login/customer");

        Assert.Equal(HttpStatusCode.NotFound, status);
        Assert.Equal("loginError", body.GetProperty("responseType").GetString());
    }
}
