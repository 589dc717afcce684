using System.Net;
using System.Text.Json;
using MimeKit;
using Services;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Employees and contact persons for the user tests, tokens made by the server's own Helper (with the
/// factory's JwtConfig:Secret) for the paths behind the licence check, and the mails that the SMTP
/// server of database/start-smtp.sh received (its Maildir; MAILDIR overrides it).
/// </summary>
public static class Users
{
    public static async Task<(int Id, string Mail)> AddEmployee(string password, int? art = null)
    {
        var mail = Guid.NewGuid() + "@example.com";
        var id = await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name, Anmeldename, E_Mail, Passwort, Art) values ('Erika', 'Muster', 'erika', @mail, @password, @art)",
            ("@mail", mail), ("@password", Helper.createMD5Hash(password)), ("@art", art));
        return (id, mail);
    }

    /// <summary>A contact person with an online account (password "kunde1").</summary>
    public static async Task<(int Id, string Mail)> AddContactPerson(bool active = true)
    {
        var mail = Guid.NewGuid() + "@example.com";
        var id = await TestDatabase.Insert("insert into ansprechpartner (Vorname, Name, EMail) values ('Karl', 'Kunde', @mail)", ("@mail", mail));
        await TestDatabase.Scalar("insert into OnlineAccounts (AnsprechpartnerID, Anmeldename, Passwort, Aktiv) values (@id, @mail, @password, @active)",
            ("@id", id), ("@mail", mail), ("@password", Helper.createMD5Hash("kunde1")), ("@active", active ? 1 : 0));
        return (id, mail);
    }

    public static Task<string> EmployeeToken(ApiFactory factory, int id, string uid = "device", bool isMailmanagement = false) =>
        factory.EmployeeToken(id, uid: uid, isMailmanagement: isMailmanagement);

    public static string CustomerToken(ApiFactory factory, int contactPersonId, bool isPasswordToken = false) =>
        factory.CustomerToken(contactPersonId, isPasswordToken);

    public static HttpClient Client(ApiFactory factory, string token) => factory.Client(token);

    public static async Task<JsonElement> Body(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// The data of an answer that has the expected status (else the body is the failure's message).
    /// </summary>
    public static async Task<JsonElement> Data(HttpResponseMessage response, HttpStatusCode status = HttpStatusCode.OK)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(status == response.StatusCode, body);
        return JsonDocument.Parse(body).RootElement.GetProperty("data");
    }

    public static MimeMessage MailTo(string address)
    {
        var maildir = Environment.GetEnvironmentVariable("MAILDIR") ?? "/tmp/ticketsystem-mail/Maildir";
        // Dovecot (database/start-dovecot.sh) moves the mails it has served from new to cur.
        return new[] { "new", "cur" }.SelectMany(folder => Directory.GetFiles(Path.Combine(maildir, folder))).Select(file => MimeMessage.Load(file))
            .Single(message => message.To.Mailboxes.Any(mailbox => mailbox.Address == address));
    }
}
