using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using TelviMex.Basic.Logic.Rechte;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Ticket and workstep saves (api/ticket/save), the edit-info lists (api/ticket/editinfo) and the timeline.
/// The notifications that saves push are tested in NotificationTests.
/// </summary>
public class TicketSaveTests
{
    /// <summary>
    /// Every call inserts a new ticket with one workstep and a new employee, so tests do not share
    /// these rows.
    /// </summary>
    private static async Task<(HttpClient Client, int Ticket, int Step)> Setup(ApiFactory factory)
    {
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung, Prioritaet) values ('Drucker', 'Niedrig')");
        var step = await TestDatabase.Insert("insert into tickets (TICKETID, Bezeichnung) values (@t, 'Schritt')", ("@t", ticket));
        return (await factory.EmployeeClient((await Users.AddEmployee("x")).Id), ticket, step);
    }

    private static async Task<JsonElement> Send(HttpClient client, string url, object body, HttpStatusCode status = HttpStatusCode.OK, string method = "PUT")
    {
        var response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), "/api/ticket/" + url) { Content = body == null ? null : JsonContent.Create(body) });
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(status == response.StatusCode, text);
        return JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// concat_ws joins the columns with spaces and skips NULLs, so one string compares several
    /// columns at once.
    /// </summary>
    private static Task<object> Row(string columns, string table, int id) => TestDatabase.Scalar($"select concat_ws(' ', {columns}) from {table} where ID = @id", ("@id", id));

    [Fact]
    public async Task SavedFieldsEditorsAndReleaseReachTheTicketAndItsWorkstep()
    {
        using var factory = new ApiFactory();
        var (client, ticket, step) = await Setup(factory);
        var mail = Guid.NewGuid() + "@example.com";
        var address = await TestDatabase.Insert("insert into adressen (Suchbegriff) values ('ACME')");
        var contact = await TestDatabase.Insert("insert into ansprechpartner (adresse, EMail) values (@a, @mail)", ("@a", address), ("@mail", mail));
        var closed = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Sort) values ('fertig', 1, 900)");
        var tag = await TestDatabase.Insert("insert into stichworte (Bezeichnung) values ('Eilt')");
        var other = (await Users.AddEmployee("x")).Id;
        // This contact person is gone from the workstep after the saves below: no value follows
        // AutoErinnerung in the row check.
        await TestDatabase.Scalar("update tickets set Ansprechpartner = @c where ID = @id", ("@c", contact), ("@id", step));

        await Send(client, "save/ticketart", new { workstepId = step, ticketId = ticket, artId = 7 });
        // State 1 stores Berechnen 1 and Berechnen_prozent 100; state 0 further down resets both
        // to 0.
        await Send(client, "save/calculate", new { workstepId = step, toCalculateState = 1 });
        await Send(client, "save/contactart", new { workstepId = step, contactArt = 8 });
        await Send(client, "save/process", new { workstepId = step, process = 50 });
        // Priority 3 is stored as "Hoch".
        await Send(client, "save/priority", new { ticketId = ticket, priority = 3 });
        await Send(client, "save/address", new { addressId = address, ticketId = ticket, workstepId = step });
        // Saving a closed state also sets Abgeschlossen on the ticket.
        await Send(client, "save/ticketState", new { ticketId = ticket, stateId = closed });
        await Send(client, "save/worksteps/description/" + step, new { name = "Vor Ort" });
        await Send(client, "save/name/" + ticket, new { name = "Defekt" });
        // The target time is sent as a bare JSON number, not as an object.
        await Send(client, $"save/worksteps/{step}/targettime", 90);
        await Send(client, $"save/worksteps/{step}/appointment", new { active = true, timeAsIsoString = "2031-03-04T09:30:00", location = "Lager" }, HttpStatusCode.Created);
        await Send(client, $"save/worksteps/{step}/tag?tagid={tag}", null, HttpStatusCode.Created, "POST");
        await Send(client, "save/employee", new { id = other, workstepId = step, ticketId = ticket, isEmployee = true, isAdd = true }, HttpStatusCode.Created);
        await Send(client, "save/employee", new { id = 3, workstepId = step, ticketId = ticket, isObserver = true, isAdd = true }, HttpStatusCode.Created);
        // The release mails the contact person, and the mail must contain the given server URL.
        await Send(client, "save/onlineRelease", new { ticketId = ticket, state = true, sendMailToContactPerson = true, contactPersonId = contact, serverURL = "http://portal.example/t" });

        Assert.Equal("7 8 1 100 50 Vor Ort 90 2031-03-04 09:30:00 Lager 1", await Row("Typ, Kontaktart, Berechnen, Berechnen_prozent, Status, Bezeichnung, SollZeit, Erinnerung, Termin_Ort, AutoErinnerung, Ansprechpartner", "tickets", step));
        Assert.Equal($"Hoch {address} {closed} 1 1 Defekt", await Row("Prioritaet, Adresse, Status_ID, Abgeschlossen, OnlineFreigabe, Bezeichnung", "ticket", ticket));
        // Editors are listed as Mitarbeiter:Gruppe:Beobachter in ID order. A NULL group drops out,
        // so "3:1" is employee 3 as an observer.
        Task<object> TagAndEditors() => TestDatabase.Scalar("select concat_ws(' ', (select Stichwort from nm_stichworte where TicketsID = @id), group_concat(concat_ws(':', Mitarbeiter, Gruppe, Beobachter) order by ID)) from ticket_bearbeiter where Tickets = @id", ("@id", step));
        Assert.Equal($"{tag} {other}:0,3:1", await TagAndEditors());
        Assert.Contains("http://portal.example/t", Users.MailTo(mail).HtmlBody);

        await Send(client, "save/calculate", new { workstepId = step, toCalculateState = 0 });
        await Send(client, $"save/worksteps/{step}/appointment", new { active = false, location = "" }, HttpStatusCode.Created);
        await Send(client, $"save/worksteps/{step}/tag?tagid={tag}", null, method: "DELETE");
        // Without isAdd, the same call removes the editor.
        await Send(client, "save/employee", new { id = other, workstepId = step, ticketId = ticket, isEmployee = true });
        // There are four columns but only three values, because the inactive appointment leaves
        // Erinnerung NULL.
        Assert.Equal("0 0 0", await Row("Berechnen, Berechnen_prozent, AutoErinnerung, Erinnerung", "tickets", step));
        Assert.Equal("3:1", await TagAndEditors());
    }

    [Fact]
    public async Task ContactPersonIsTakenOverFromTheManagerDatabaseOnce()
    {
        // The manager database is on the same server; only the database name differs.
        var manager = new MySqlConnector.MySqlConnectionStringBuilder(TestDatabase.ConnectionString) { Database = "manager" };
        using var factory = new ApiFactory(("ConnectionStrings:manager", manager.ConnectionString), ("ManagerDBTypes", "MYSQL"));
        var (client, _, step) = await Setup(factory);
        var managerId = await TestDatabase.Insert("insert into manager.Ansprechpartner (Vorname, Titel) values ('Hans', 'Dr.')");

        var id = (await Send(client, $"save/worksteps/{step}/contactperson", new { managerId, addressId = 5 })).GetProperty("data").GetInt32();
        // A second call with the same managerId returns the same id instead of copying the contact
        // again.
        Assert.Equal(id, (await Send(client, $"save/worksteps/{step}/contactperson", new { managerId, addressId = 5 })).GetProperty("data").GetInt32());

        Assert.Equal($"{id}", await Row("Ansprechpartner", "tickets", step));
        Assert.Equal($"{managerId} 5 Hans Dr.", await Row("Fremd_ID, adresse, Vorname, Titel", "ansprechpartner", id));
        // An unknown managerId answers 500.
        await Send(client, $"save/worksteps/{step}/contactperson", new { managerId = 999999, addressId = 5 }, HttpStatusCode.InternalServerError);
    }

    [Fact]
    public async Task UpdatedContentGetsItsNewTextArtAndSender()
    {
        using var factory = new ApiFactory();
        var (client, ticket, step) = await Setup(factory);
        var content = await TestDatabase.Insert("insert into TicketTexteHTML (TicketID, TicketsID, PlainText, Art) values (@t, @s, 'alt', 0)", ("@t", ticket), ("@s", step));

        await Send(client, $"worksteps/content/{content}", new { ticketId = ticket, htmlText = "<p>neu</p>", plainText = "neu", art = new { id = 4 }, from = new { type = 1, description = "Erika" } });
        // Only the start is compared, because Von holds more text after " / ".
        Assert.StartsWith("<p>neu</p> neu 4 1 Erika / ", (string)await Row("HTMLText, PlainText, Art, VonAdresse, Von", "TicketTexteHTML", content));
        // With isMail, the userText is stored as the sender in Von.
        await Send(client, $"worksteps/content/{content}", new { ticketId = ticket, plainText = "Mail", art = new { id = 4 }, from = new { type = 1 }, isMail = true, userText = "kunde@example.com" });
        Assert.Equal("Mail kunde@example.com", await Row("PlainText, Von", "TicketTexteHTML", content));
    }

    [Fact]
    public async Task EditInfoListsArtsEmployeesGroupsStatesAndTaskTemplates()
    {
        using var factory = new ApiFactory();
        var (client, _, _) = await Setup(factory);
        // Eight hex characters give each run its own search key. They are put straight into the
        // SQL because they contain no quotes.
        var key = Guid.NewGuid().ToString("N")[..8];
        var art = await TestDatabase.Insert($"insert into Ticket_Art (Art, Bezeichnung, Intervall, Berechnen) values (0, '{key}', 15, 1)");
        var group = await TestDatabase.Insert($"insert into gruppen (Bezeichnung) values ('{key}')");
        var employee = await TestDatabase.Insert($"insert into mitarbeiter (Vorname, Name) values ('Max', '{key}')");
        await TestDatabase.Scalar("insert into gruppen_mitarbeiter (Gruppe, Mitarbeiter) values (@g, @e)", ("@g", group), ("@e", employee));
        var state = await TestDatabase.Insert($"insert into ticket_status (Bezeichnung, Rueckmeldung, Sort) values ('{key}', 1, 900)");
        var template = await TestDatabase.Insert($"insert into Taetigkeiten_Vorlagen (Bezeichnung) values ('{key}')");
        await TestDatabase.Scalar("insert into Taetigkeiten_Vorlage (VorlageID, Bezeichnung) values (@t, 'Kabel'), (@t, 'Treiber')", ("@t", template));
        async Task<JsonElement> Get(string url) => (await Send(client, "editinfo/" + url, null, method: "GET")).GetProperty("data");

        var arts = Assert.Single((await Get("art?searchText=" + key)).EnumerateArray());
        Assert.Equal((art, 15, 1), (arts.GetProperty("id").GetInt32(), arts.GetProperty("interval").GetInt32(), arts.GetProperty("toCalculate").GetInt32()));
        var people = await Get("employees?searchText=" + key);
        // people[0] lists the groups, and people[1] lists the employees with their group ids.
        Assert.Equal(group, Assert.Single(people[0].EnumerateArray()).GetProperty("id").GetInt32());
        Assert.Equal(group, Assert.Single(Assert.Single(people[1].EnumerateArray()).GetProperty("groups").EnumerateArray()).GetInt32());
        // Rueckmeldung 1 is read back as "wait": true.
        Assert.True((await Get("ticketstates")).EnumerateArray().Single(s => s.GetProperty("id").GetInt32() == state).GetProperty("wait").GetBoolean());
        Assert.Contains((await Get("tasktemplates")).EnumerateArray(), t => t.GetProperty("id").GetInt32() == template);
        Assert.Equal(new[] { "Kabel", "Treiber" }, (await Get($"tasktemplates/{template}")).EnumerateArray().Select(i => i.GetProperty("description").GetString()).Order());
    }

    [Fact]
    public async Task TimelineShowsOwnTimesOfADayAndAnotherEmployeesOnlyWithTheRight()
    {
        using var factory = new ApiFactory();
        var (_, ticket, step) = await Setup(factory);
        var me = (await Users.AddEmployee("x")).Id;
        var other = (await Users.AddEmployee("x")).Id;
        // Starts from the default rights and turns off "Nur eigene Arbeitszeit sehen", so this
        // employee may see another employee's times.
        var rights = new cl_RechteCode().DefaultRechte(true);
        rights.Single(r => r.Name == "Nur eigene Arbeitszeit sehen").Erlaubt = false;
        await new cl_RechteCode().SaveRechteFromMitarbeiterAsync(me, rights);
        const string times = "insert into ticket_zeiten (Ticket_ID, Tickets_ID, Mitarbeiter, Datum_von, Datum_bis, Notiz) values (@t, @s, @m, @from, '2031-03-05 01:00', 'Anfahrt')";
        // This entry runs from 23:00 to 01:00 the next day, yet it is listed only under the day it
        // starts.
        var mine = await TestDatabase.Insert(times, ("@t", ticket), ("@s", step), ("@m", me), ("@from", "2031-03-04 23:00"));
        var others = await TestDatabase.Insert(times, ("@t", ticket), ("@s", step), ("@m", other), ("@from", "2031-03-04 10:00"));
        var client = await factory.EmployeeClient(me, "1.8.0");
        async Task<JsonElement> Items(string url) => (await Send(client, "timeline" + url, null, method: "GET")).GetProperty("data");

        var item = Assert.Single((await Items("?date=2031-03-04")).EnumerateArray());
        Assert.Equal((mine, "Anfahrt", "Drucker", "Schritt"), (item.GetProperty("id").GetInt32(), item.GetProperty("note").GetString(), item.GetProperty("ticketDescription").GetString(), item.GetProperty("workstepDescription").GetString()));
        Assert.Empty((await Items("?date=2031-03-05")).EnumerateArray());
        Assert.Equal(others, Assert.Single((await Items($"/{other}?date=2031-03-04")).EnumerateArray()).GetProperty("id").GetInt32());
        // A client created without the version argument gets 403 for the request that succeeded
        // just above.
        Assert.Equal(HttpStatusCode.Forbidden, (await (await factory.EmployeeClient(me)).GetAsync($"/api/ticket/timeline/{other}?date=2031-03-04")).StatusCode);
    }

    [Fact]
    public async Task SavesRefuseMissingIdsUnknownStatesAndContactsAndReportAFailedMail()
    {
        // Mail port 1 makes every mail send fail.
        using var factory = new ApiFactory(("Mail:Port", "1"));
        var (client, ticket, step) = await Setup(factory);
        var contact = await TestDatabase.Insert("insert into ansprechpartner (EMail) values ('karl@example.com')");

        await Send(client, "save/employee", new { id = 0, workstepId = step, ticketId = ticket, isAdd = true }, HttpStatusCode.BadRequest);
        await Send(client, $"save/worksteps/{step}/tag?tagid=0", null, HttpStatusCode.BadRequest, "POST");
        await Send(client, $"save/worksteps/{step}/tag?tagid=0", null, HttpStatusCode.BadRequest, "DELETE");
        await Send(client, "save/ticketState", new { ticketId = ticket, stateId = 999999 }, HttpStatusCode.NotFound);
        // An unknown workstep still answers 201 for the appointment.
        await Send(client, "save/worksteps/999999/appointment", new { active = true, timeAsIsoString = "2031-03-04T09:30:00" }, HttpStatusCode.Created);
        await Send(client, "save/onlineRelease", new { ticketId = ticket, state = true, sendMailToContactPerson = true, contactPersonId = 999999 }, HttpStatusCode.NotFound);
        var failed = await Send(client, "save/onlineRelease", new { ticketId = ticket, state = true, sendMailToContactPerson = true, contactPersonId = contact }, HttpStatusCode.BadRequest);

        // The mail failure answers 400 with responseType notEnoughData.
        Assert.Equal("notEnoughData", failed.GetProperty("responseType").GetString());
        Assert.Equal("1", await Row("Status_ID, OnlineFreigabe", "ticket", ticket));
    }
}
