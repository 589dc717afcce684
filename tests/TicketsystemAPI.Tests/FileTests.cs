using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using TelviMex.Basic;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Attachments of a workstep, articles from the manager database and the ticket report PDF.
/// </summary>
public class FileTests
{
    /// <summary>
    /// One attachment folder serves all tests of the class; each ticket gets its own subfolder.
    /// </summary>
    private static readonly string Attachments = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// A random Mandant from 1000 up keeps this run's articles apart from other rows in the manager
    /// database.
    /// </summary>
    private static readonly int Mandant = Random.Shared.Next(1000, int.MaxValue);

    /// <summary>
    /// The attachment folder comes from settings.dat under TicketsystemDesktopPath/Einstellungen;
    /// the articles from the manager database, those of the test's own Mandant.
    /// </summary>
    private static ApiFactory Factory(params (string, string)[] more)
    {
        // Each factory gets a fresh desktop folder but the same attachment folder. The manager
        // connection is the test connection pointed at the manager database. `more` follows the
        // defaults; the manager-less factory sends ManagerDBTypes again, empty.
        var desktop = Directory.CreateTempSubdirectory().FullName;
        PublicSettings.Initialize(Directory.CreateDirectory(Path.Combine(desktop, "Einstellungen")).FullName, true);
        PublicSettings.Instance.AnhaengePfad.Pfad = Attachments;
        PublicSettings.Instance.SaveSettings();
        return new ApiFactory([("TicketsystemDesktopPath", desktop), ("ManagerDBTypes", "MYSQL"), ("ManagerMandant", Mandant.ToString()),
            ("ConnectionStrings:manager", TestDatabase.ConnectionString.Replace("Database=ticketsystem", "Database=manager")), .. more]);
    }

    private static async Task<(int Ticket, int Workstep)> AddWorkstep()
    {
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung) values ('Dateien')");
        return (ticket, await TestDatabase.Insert("insert into tickets (TICKETID) values (@t)", ("@t", ticket)));
    }

    /// <summary>
    /// The multipart file name is the Base64 of the UTF-8 name, and the file is stored under the
    /// decoded name. For example, Übersicht.txt ends up in the ticket's subfolder.
    /// </summary>
    private static Task<HttpResponseMessage> Upload(HttpClient client, (int Ticket, int Workstep) at, string name) =>
        client.PostAsync($"/api/ticket/file?ticketid={at.Ticket}&workstepId={at.Workstep}",
            new MultipartFormDataContent { { new StringContent("Inhalt"), "file", Convert.ToBase64String(Encoding.UTF8.GetBytes(name)) } });

    [Fact]
    public async Task UploadedFileIsStoredInTheTicketFolderDownloadedWithTheTokenAndDeleted()
    {
        using var factory = Factory();
        var client = await factory.EmployeeClient(1);
        var at = await AddWorkstep();

        var id = (await Users.Data(await Upload(client, at, "Übersicht.txt"), HttpStatusCode.Created)).GetInt32();
        var path = Path.Combine(Attachments, at.Ticket.ToString(), "Übersicht.txt");
        Assert.Equal("Inhalt", File.ReadAllText(path));
        // The download comes from a client without an Authorization header; the employee's bearer
        // token travels in the query string.
        var download = await factory.CreateClient().GetAsync($"/api/ticket/attachment/{id}?token={client.DefaultRequestHeaders.Authorization.Parameter}");
        Assert.Equal("Inhalt", await download.Content.ReadAsStringAsync());
        // The non-ASCII name comes back in filename*.
        Assert.Equal("Übersicht.txt", download.Content.Headers.ContentDisposition.FileNameStar);

        await Users.Data(await client.DeleteAsync($"/api/ticket/attachment/{id}/{at.Ticket}"), HttpStatusCode.OK);
        Assert.False(File.Exists(path));
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from Ticket_Anhaenge where ID = @id", ("@id", id)));
    }

    [Fact]
    public async Task ArticlesAreListedFromTheManagerAddedToAWorkstepAndPartlySetToCalculate()
    {
        using var factory = Factory();
        var client = await factory.EmployeeClient(1);
        var at = await AddWorkstep();
        await TestDatabase.Scalar("""
            insert into manager.Artikel (Mandant, Art, Artikelnummer, EANNummer, Bezeichnung, VK1, VK2) values
            (@m, 0, 'A-1', '4001', 'Kabel', 2.5, 2), (@m, 10, 'A-2', '4002', 'Adapter zum Kabel', 1.5, 1), (@m, 5, 'A-3', '4003', 'Kabeltrommel', 9, 8), (@m, 0, 'A-4', '4004', 'Stecker', 1, 1)
            """, ("@m", Mandant));

        var found = await Users.Data(await client.GetAsync("/api/Article?searchText=Kabel"), HttpStatusCode.OK);
        // Kabeltrommel contains Kabel but is left out; it alone has Art 5.
        Assert.Equal(["Adapter zum Kabel", "Kabel"], found.EnumerateArray().Select(a => a.GetProperty("description").GetString()));
        Assert.Equal(2.5, found[1].GetProperty("vk1").GetDouble());
        var page = await Users.Data(await client.GetAsync("/api/Article?limit=1&offset=2"), HttpStatusCode.OK);
        // Without Kabeltrommel three articles remain, so limit 1 at offset 2 returns the third,
        // A-4.
        Assert.Equal("A-4", Assert.Single(page.EnumerateArray()).GetProperty("number").GetString());

        var article = new { id = found[1].GetProperty("id").GetInt32(), description = "Kabel", quantity = 3, toCalculate = false };
        var added = (await Users.Data(await client.PostAsJsonAsync($"/api/ticket/{at.Ticket}/worksteps/{at.Workstep}/attachment/article", article), HttpStatusCode.Created)).GetInt32();
        // Moving 2 of the 3 to calculate creates a new row and leaves 3 − 2 = 1 on the old one.
        var calculated = (await Users.Data(await client.PutAsJsonAsync($"/api/Article/{at.Ticket}/{at.Workstep}", new { article.id, article.description, quantity = 2, toCalculate = true, idInWorkstep = added }), HttpStatusCode.Created)).GetInt32();

        Assert.Equal(1d, await TestDatabase.Scalar("select Anzahl from Ticket_Anhaenge where ID = @id", ("@id", added)));
        // The new row has Bezeichnung Artikel, the article id as Identifikation, Anzahl 2 and
        // Berechnen 1.
        Assert.Equal($"Artikel {article.id} 2 1", await TestDatabase.Scalar("select concat_ws(' ', Bezeichnung, Identifikation, Anzahl, Berechnen) from Ticket_Anhaenge where ID = @id", ("@id", calculated)));
    }

    [Fact]
    public async Task TicketReportTemplateIsReplacedAndTheReportRenderedToAPdfAttachment()
    {
        using var factory = Factory();
        var client = await factory.EmployeeClient((await Users.AddEmployee("geheim")).Id, "1.8.0");
        var at = await AddWorkstep();
        // The PUT below changes this template file in the build output, so it is restored in
        // finally.
        var template = Path.Combine(AppContext.BaseDirectory, "Assets", "ticket_report_template.html");
        var original = File.ReadAllText(template);
        try
        {
            await Users.Data(await client.PutAsJsonAsync("/api/Settings/ticketreport", new { data = "<img src=\"{{LOGOPATH}}\"><h1>Bericht</h1>" }), HttpStatusCode.OK);
            var html = (await Users.Data(await client.GetAsync("/api/ticketreport"), HttpStatusCode.OK)).GetProperty("html").GetString();
            // {{LOGOPATH}} is replaced by an inline PNG data URI.
            Assert.StartsWith("<img src=\"data:image/png;base64,iVBOR", html);
            Assert.EndsWith("<h1>Bericht</h1>", html);
        }
        finally
        {
            File.WriteAllText(template, original);
        }

        var id = (await Users.Data(await client.PostAsJsonAsync("/api/ticket/file/ticketreport", new { ticketId = at.Ticket, workstepId = at.Workstep, fileName = "Bericht.pdf", html = "<h1>Bericht</h1>" }), HttpStatusCode.Created)).GetInt32();
        // The PDF lands in the same ticket folder as uploads.
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Attachments, at.Ticket.ToString(), "Bericht.pdf")));
        Assert.Equal("Datei Bericht.pdf", await TestDatabase.Scalar("select concat_ws(' ', Bezeichnung, Beschreibung) from Ticket_Anhaenge where ID = @id", ("@id", id)));
    }

    [Fact]
    public async Task ExistingNamesUnknownIdsBadTokensTooLargeQuantitiesAndAMissingManagerAreRefused()
    {
        using var factory = Factory();
        var client = await factory.EmployeeClient(1);
        var at = await AddWorkstep();
        await Upload(client, at, "a.txt");
        var article = (await Users.Data(await client.PostAsJsonAsync($"/api/ticket/{at.Ticket}/worksteps/{at.Workstep}/attachment/article", new { id = 7, quantity = 1 }), HttpStatusCode.Created)).GetInt32();
        var report = new { ticketId = at.Ticket, workstepId = at.Workstep, fileName = "a.txt", html = "" };

        // a.txt already exists in the ticket folder, so both an upload and a report with that name
        // conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Upload(client, at, "a.txt")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/ticket/file/ticketreport", report)).StatusCode);
        // A file name with a parent-directory part is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/ticket/file/ticketreport", report with { fileName = "../b.pdf" })).StatusCode);
        // The client's bearer header does not count here; the download needs the token in the
        // query.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/ticket/attachment/1")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/ticket/attachment/1?token=x.y.z")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/ticket/attachment/{int.MaxValue}/1")).StatusCode);
        // Quantity 2 exceeds the single piece of article 7 added above.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"/api/Article/{at.Ticket}/{at.Workstep}", new { quantity = 2, idInWorkstep = article })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"/api/Article/{at.Ticket}/{at.Workstep}", new { quantity = 1, idInWorkstep = int.MaxValue })).StatusCode);
        // An empty ManagerDBTypes leaves no manager database, and the article list answers 409.
        using var withoutManager = Factory(("ManagerDBTypes", ""));
        Assert.Equal(HttpStatusCode.Conflict, (await (await withoutManager.EmployeeClient(1)).GetAsync("/api/Article")).StatusCode);
    }
}
