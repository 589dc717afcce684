using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Services;

namespace TicketsystemAPI.Tests;

public class PasswordTests
{
    private const string Url = "https://tickets.example/reset";

    /// <summary>Asks for the recovery mail and returns the token of the link it brings.</summary>
    private static async Task<string> RecoveryToken(ApiFactory factory, string mail)
    {
        var response = await factory.CreateClient().PostAsync($"/api/user/passwordrecovery/sendmail?mail={mail}&url={Url}", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return Regex.Match(Users.MailTo(mail).HtmlBody, "href=\"" + Regex.Escape(Url) + "\\?token=([^\"]+)\"").Groups[1].Value;
    }

    private static Task<HttpResponseMessage> Update(ApiFactory factory, string token, string password) =>
        Users.Client(factory, token).PutAsJsonAsync("/api/user/passwordrecovery/update", new { password });

    [Fact]
    public async Task EmployeeSetsANewPasswordThroughTheMailedLinkOnce()
    {
        using var factory = new ApiFactory();
        var (_, mail) = await Users.AddEmployee("alt");

        var token = await RecoveryToken(factory, mail);
        var updated = await Update(factory, token, "neu");
        var again = await Update(factory, token, "noch-neuer");

        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, again.StatusCode);
        var client = factory.CreateClient();
        var oldLogin = await client.PostAsJsonAsync("/api/user/login", new { username = mail, password = "alt" });
        var newLogin = await client.PostAsJsonAsync("/api/user/login", new { username = mail, password = "neu" });
        Assert.Equal("loginError", (await Users.Body(oldLogin)).GetProperty("responseType").GetString());
        Assert.Equal("licenseLimit", (await Users.Body(newLogin)).GetProperty("responseType").GetString());
    }

    [Fact]
    public async Task ContactPersonSetsANewPasswordThroughTheMailedLink()
    {
        using var factory = new ApiFactory();
        var (id, mail) = await Users.AddContactPerson();

        var updated = await Update(factory, await RecoveryToken(factory, mail), "kunde2");

        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal(Helper.createMD5Hash("kunde2"), await TestDatabase.Scalar("select Passwort from OnlineAccounts where AnsprechpartnerID = @id", ("@id", id)));
    }

    [Fact]
    public async Task NoRecoveryMailForUnknownOrInactiveAddresses()
    {
        using var factory = new ApiFactory();
        var (_, inactive) = await Users.AddContactPerson(active: false);

        foreach (var mail in new[] { Guid.NewGuid() + "@example.com", inactive })
        {
            var response = await factory.CreateClient().PostAsync($"/api/user/passwordrecovery/sendmail?mail={mail}&url={Url}", null);
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }

    [Fact]
    public async Task CustomerCredentialsAreSetOnceWithThePasswordToken()
    {
        using var factory = new ApiFactory();
        var (id, _) = await Users.AddContactPerson(active: false);
        var client = Users.Client(factory, Users.CustomerToken(factory, id, isPasswordToken: true));

        var set = await client.PutAsJsonAsync("/api/user/customer/credantials", new { username = "karl.kunde", password = "kunde3" });
        var again = await client.PutAsJsonAsync("/api/user/customer/credantials", new { username = "karl.kunde", password = "kunde4" });

        Assert.Equal(HttpStatusCode.OK, set.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, again.StatusCode);
        Assert.Equal(1L, await TestDatabase.Scalar("select count(*) from OnlineAccounts where AnsprechpartnerID = @id and Anmeldename = 'karl.kunde' and Passwort = @password and Aktiv = 1",
            ("@id", id), ("@password", Helper.createMD5Hash("kunde3"))));
    }
}
