using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Services;

namespace TicketsystemAPI.Tests;

public class UserLoginTests
{
    private static async Task<string> AddEmployee(string password, int? art = null)
    {
        var mail = Guid.NewGuid() + "@example.com";
        await TestDatabase.Scalar("insert into mitarbeiter (Vorname, Name, Anmeldename, E_Mail, Passwort, Art) values ('Erika', 'Muster', 'erika', @mail, @password, @art)",
            ("@mail", mail), ("@password", Helper.createMD5Hash(password)), ("@art", art));
        return mail;
    }

    private static async Task<(HttpStatusCode Status, JsonElement Body)> Login(string username, string password)
    {
        using var factory = new ApiFactory();
        var response = await factory.CreateClient().PostAsJsonAsync("/api/user/login", new { username, password, deviceDescription = "Tests" });
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    [Fact]
    public async Task RightPasswordReachesTheLicenceCheckWhichRefuses()
    {
        var mail = await AddEmployee("geheim");

        var (status, body) = await Login(mail, "geheim");

        Assert.Equal(HttpStatusCode.Forbidden, status);
        Assert.Equal("licenseLimit", body.GetProperty("responseType").GetString());
        Assert.Equal("license", body.GetProperty("data").GetProperty("listType").GetString());
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from App_Anmeldungen a join mitarbeiter m on m.ID = a.Mitarbeiter where m.E_Mail = @mail", ("@mail", mail)));
    }

    [Fact]
    public async Task WrongPasswordOrDeletedEmployeeIsALoginError()
    {
        var mail = await AddEmployee("geheim");
        var deleted = await AddEmployee("geheim", 255);

        foreach (var (user, password) in new[] { (mail, "falsch"), (deleted, "geheim") })
        {
            var (status, body) = await Login(user, password);
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal("loginError", body.GetProperty("responseType").GetString());
        }
    }
}
