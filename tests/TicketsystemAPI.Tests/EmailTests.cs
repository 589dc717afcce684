using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TelviMex.Basic;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The mail endpoints (api/ticket/email). The mail library finds the ticket database in the desktop's
/// settings (settings.dat under TicketsystemDesktopPath/Einstellungen, saved as the desktop saves it);
/// mailboxes send to the SMTP server the Mail section names.
/// </summary>
public class EmailTests : IDisposable
{
    /// <summary>
    /// One desktop folder serves all tests of the class; each constructor saves the settings into
    /// it again.
    /// </summary>
    private static readonly string Desktop = Directory.CreateTempSubdirectory().FullName;
    private readonly ApiFactory factory;
    private readonly int employee, ticket, workstep;

    public EmailTests()
    {
        PublicSettings.Initialize(Directory.CreateDirectory(Path.Combine(Desktop, "Einstellungen")).FullName);
        PublicSettings.Instance.SQL.db_art = "my";
        PublicSettings.Instance.SQL.db_connstr = TestDatabase.ConnectionString + ";";
        PublicSettings.Instance.SaveSettings();
        TelviMex.Core.db.Reset();
        factory = new ApiFactory(("TicketsystemDesktopPath", Desktop));
        // A constructor cannot await, so the inserts block. Every test gets a fresh employee,
        // ticket and workstep.
        employee = TestDatabase.Insert("insert into mitarbeiter (Vorname, Name) values ('Erika', 'Muster')").Result;
        ticket = TestDatabase.Insert("insert into ticket (TicketNr, Bezeichnung) values ('T-4711', 'Drucker druckt nicht')").Result;
        workstep = TestDatabase.Insert("insert into tickets (TICKETID, Nr, Bearbeiter) values (@ticket, 1, @employee)", ("@ticket", ticket), ("@employee", employee)).Result;
        // This is the workstep's history, which a filled template must contain (Fehler 42).
        TestDatabase.Insert("insert into TicketTexteHTML (TicketID, TicketsID, Datum, HTMLText, Art, Geloescht) values (@ticket, @workstep, now(), '<p>Fehler 42 im Display</p>', 0, 0)", ("@ticket", ticket), ("@workstep", workstep)).Wait();
    }

    public void Dispose() => factory.Dispose();

    /// <summary>
    /// Outgoing server and port come from the app's Mail section, so sent mail reaches the SMTP
    /// server the test reads. A positive port replaces the configured one; the refusal test passes
    /// 1 to get an unreachable server.
    /// </summary>
    private Task<int> AddMailbox(int? owner, int port = 0)
    {
        var mail = factory.Services.GetRequiredService<IConfiguration>().GetSection("Mail");
        return TestDatabase.Insert("insert into Emailpostfach (Bezeichnung, Emailadresse, Mitarbeiter, Ausgang_Server, Ausgang_Port, MailArchiv) values ('Support', 'support@firma.example', @owner, @server, @port, @archive)",
            ("@owner", owner), ("@server", mail["Server"]), ("@port", port > 0 ? port : int.Parse(mail["Port"])), ("@archive", Path.Combine(Desktop, "Archiv")));
    }

    /// <summary>
    /// Builds the body of a send request: one recipient, a fixed cc, no bcc and the given
    /// attachment ids, all for the test's ticket and workstep.
    /// </summary>
    private object Mail(int mailbox, string to, params int[] fileIds) => new
    {
        mailboxId = mailbox, to = new[] { to }, cc = new[] { "chef@kunde.example" }, bcc = Array.Empty<string>(), subject = "Ihr Drucker",
        html = "<p>Bitte Treiber neu installieren.</p>", plainText = "Bitte Treiber neu installieren.", fileIds, user = new { id = 1, firstName = "Erika", lastName = "Muster" }, ticketId = ticket, workstepId = workstep,
    };

    [Fact]
    public async Task MailboxesAreTheEmployeesOwnAndTheGlobalOnes()
    {
        var own = await AddMailbox(employee);
        var global = await AddMailbox(null);
        // This mailbox belongs to an owner other than the test employee.
        var foreign = await AddMailbox(employee + 1000);

        var ids = (await Users.Data(await (await factory.EmployeeClient(employee)).GetAsync("/api/ticket/email/mailboxes"), HttpStatusCode.OK))
            .EnumerateArray().Select(m => m.GetProperty("id").GetInt32()).ToList();

        Assert.Contains(own, ids);
        Assert.Contains(global, ids);
        Assert.DoesNotContain(foreign, ids);
    }

    [Fact]
    public async Task TemplatesComeInTheOrderOfNrAndOneIsFilledForAWorkstep()
    {
        // This template is inserted before the one with Nr -2, which must still come first. The
        // list is ordered by Nr, not by id.
        var second = await TestDatabase.Insert("insert into Mail_Vorlagen (Nr, Bezeichnung, InhaltHTML) values (-1, 'Antwort', '<p>Ticket [Ticketnummer]: [TICKETBETREFF]</p><p>[KompletterVerlauf]</p><p>[Mitarbeiter_Name]</p>')");
        var first = await TestDatabase.Insert("insert into Mail_Vorlagen (Nr, Bezeichnung) values (-2, 'Eingang')");
        var client = await factory.EmployeeClient(employee);

        var ids = (await Users.Data(await client.GetAsync("/api/ticket/email/templates"), HttpStatusCode.OK)).EnumerateArray().Select(t => t.GetProperty("id").GetInt32()).ToList();
        // The placeholders are filled from the ticket, the workstep's history and the employee's
        // name.
        var html = (await Users.Data(await client.GetAsync($"/api/ticket/email/templates/{second}?workstepId={workstep}"), HttpStatusCode.OK)).GetString();

        Assert.True(ids.IndexOf(first) < ids.IndexOf(second));
        Assert.Contains("<p>Ticket T-4711: Drucker druckt nicht</p>", html);
        Assert.Contains("Fehler 42 im Display", html);
        Assert.Contains("<p>Erika Muster</p>", html);
    }

    [Fact]
    public async Task AddressSearchFindsEmployeesThenContactPersonsThenAddressesByNameOrMail()
    {
        // Random name and mail ensure only the three rows of this test match.
        var (name, mail) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
        await TestDatabase.Insert("insert into adressen (Vorname, Name, EMail) values ('Dieter', @name, @mail)", ("@name", name), ("@mail", mail + "@adresse.example"));
        await TestDatabase.Insert("insert into ansprechpartner (Vorname, Name, EMail) values ('Dieter', @name, @mail)", ("@name", name), ("@mail", mail + "@kunde.example"));
        await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name, E_Mail) values ('Dieter', @name, @mail)", ("@name", name), ("@mail", mail + "@firma.example"));

        foreach (var search in new[] { "Dieter " + name, mail })
        {
            var found = await Users.Data(await (await factory.EmployeeClient(employee)).GetAsync($"/api/ticket/email/addresses?searchtext={Uri.EscapeDataString(search)}"), HttpStatusCode.OK);
            // By name and by mail alike, the order is employee first, then contact person, then
            // address.
            Assert.Equal(new[] { "firma", "kunde", "adresse" }.Select(part => $"{mail}@{part}.example"), found.EnumerateArray().Select(a => a.GetProperty("email").GetString()));
        }
    }

    [Fact]
    public async Task SentMailReachesTheSmtpServerWithItsAttachmentAndBecomesWorkstepContent()
    {
        var mailbox = await AddMailbox(employee);
        var file = Path.Combine(Desktop, "protokoll.txt");
        await File.WriteAllTextAsync(file, "Fehlerprotokoll");
        // The attachment names the file by its path in Identifikation.
        var fileId = await TestDatabase.Insert("insert into Ticket_Anhaenge (Tickets_ID, Bezeichnung, Identifikation) values (@workstep, 'Datei', @file)", ("@workstep", workstep), ("@file", file));
        var to = Guid.NewGuid() + "@kunde.example";

        var content = await Users.Data(await (await factory.EmployeeClient(employee)).PostAsJsonAsync("/api/ticket/email/send", Mail(mailbox, to, fileId)), HttpStatusCode.Created);

        // The recipient is unique, so it picks out this test's mail.
        var sent = Users.MailTo(to);
        Assert.Equal("support@firma.example", sent.From.Mailboxes.Single().Address);
        Assert.Equal("chef@kunde.example", sent.Cc.Mailboxes.Single().Address);
        Assert.Contains("Bitte Treiber neu installieren.", sent.HtmlBody);
        Assert.Equal("protokoll.txt", sent.Attachments.Single().ContentDisposition.FileName);
        // The returned id is the workstep's new text entry, flagged as mail.
        Assert.Equal(1L, await TestDatabase.Scalar("select count(*) from TicketTexteHTML where TicketsID = @workstep and Mail = 1 and ID = @id", ("@workstep", workstep), ("@id", content.GetProperty("id").GetInt32())));
    }

    [Fact]
    public async Task UnknownMailboxOrTemplateUnreachableServerAndMissingSetupAreRefused()
    {
        var client = await factory.EmployeeClient(employee);
        var unreachable = await AddMailbox(employee, port: 1);
        var to = Guid.NewGuid() + "@kunde.example";

        var unknownMailbox = await client.PostAsJsonAsync("/api/ticket/email/send", Mail(987654, to));
        var refused = await client.PostAsJsonAsync("/api/ticket/email/send", Mail(unreachable, to));
        var unknownTemplate = await client.GetAsync($"/api/ticket/email/templates/987654?workstepId={workstep}");
        using var withoutDesktop = new ApiFactory();
        // A factory without TicketsystemDesktopPath finds no mail setup and answers with a
        // warning.
        var withoutSetup = await (await withoutDesktop.EmployeeClient(employee)).GetAsync("/api/ticket/email/mailboxes");

        // An unknown mailbox answers with responseType NoContent in the body.
        Assert.Equal("NoContent", (await Users.Body(unknownMailbox)).GetProperty("responseType").GetString());
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        // The failed send leaves no mail entry on the workstep.
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from TicketTexteHTML where TicketsID = @workstep and Mail = 1", ("@workstep", workstep)));
        Assert.Equal(HttpStatusCode.NotFound, unknownTemplate.StatusCode);
        Assert.Equal("Warning", (await Users.Body(withoutSetup)).GetProperty("responseType").GetString());
    }
}
