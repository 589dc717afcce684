using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using TelviMex.Basic.Logic.Rechte;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Tickets, worksteps, texts, tasks, times, appointments and the quick search (api/ticket).
/// </summary>
public class TicketTests
{
    /// <summary>
    /// Adds an employee whose first name is also the login name, and returns the new ID.
    /// </summary>
    private static Task<int> AddEmployee(string firstName) =>
        TestDatabase.Insert("insert into mitarbeiter (Vorname, Name, Anmeldename) values (@name, 'Muster', @name)", ("@name", firstName));

    /// <summary>
    /// Adds one address with one contact person linked to it. The names are the ones the ticket
    /// assertions expect: "ACME GmbH" and "Karl Kunde".
    /// </summary>
    private static async Task<(int Address, int ContactPerson)> AddAddress()
    {
        var address = await TestDatabase.Insert("insert into adressen (Nummer, Suchbegriff, Firma1, EMail) values ('1', 'ACME', 'ACME GmbH', 'info@acme.example')");
        var contactPerson = await TestDatabase.Insert("insert into ansprechpartner (adresse, Vorname, Name, EMail) values (@address, 'Karl', 'Kunde', 'karl@acme.example')", ("@address", address));
        return (address, contactPerson);
    }

    /// <summary>
    /// Fails unless the API answers 201 Created, and returns the response's data element.
    /// </summary>
    private static async Task<JsonElement> CreateTicket(HttpClient client, object ticket) =>
        await Users.Data(await client.PostAsJsonAsync("/api/ticket", ticket), HttpStatusCode.Created);

    [Fact]
    public async Task CreatedTicketGetsItsNumberTheFirstStateAWorkstepEditorsAndText()
    {
        using var factory = new ApiFactory();
        var me = await AddEmployee("Erika");
        var other = await AddEmployee("Max");
        var (address, contactPerson) = await AddAddress();
        var art = await TestDatabase.Insert("insert into Ticket_Art (Art, Bezeichnung, Intervall) values (0, 'Support', 15)");
        var client = await factory.EmployeeClient(me);

        // Priority goes in as the number 2 and comes back as the label "Mittel".
        var created = await CreateTicket(client, new { description = "Drucker defekt", addressId = address, contactPersonId = contactPerson, artId = art, priority = 2, employees = new[] { other }, plainText = "Er druckt nicht" });
        var id = created.GetProperty("id").GetInt32();
        var ticket = await Users.Data(await client.GetAsync($"/api/ticket/{id}"), HttpStatusCode.OK);

        // The server assigns the ticket number, so the test compares it with the stored value
        // rather than a literal.
        Assert.Equal(await TestDatabase.Scalar("select TicketNr from ticket where ID = @id", ("@id", id)), ticket.GetProperty("ticketNr").GetString());
        // A new ticket takes the first non-deleted state in Sort, then ID, order.
        Assert.Equal(await TestDatabase.Scalar("select ID from ticket_status where COALESCE(Geloescht, 0) = 0 order by Sort, ID limit 1"), ticket.GetProperty("stateId").GetInt32());
        Assert.Equal("Mittel", ticket.GetProperty("priority").GetString());
        Assert.Equal("ACME GmbH", ticket.GetProperty("customer").GetString());
        var workstep = ticket.GetProperty("worksteps")[0];
        Assert.Equal("Support", workstep.GetProperty("artDescription").GetString());
        Assert.Equal("Karl Kunde", workstep.GetProperty("contactPersonName").GetString());
        var workstepId = workstep.GetProperty("id").GetInt32();
        var editors = await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}/employees"), HttpStatusCode.OK);
        // When employees are given, only they become editors; the creating employee is not added.
        Assert.Equal(other, Assert.Single(editors.EnumerateArray()).GetProperty("id").GetInt32());
        var texts = await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}/content"), HttpStatusCode.OK);
        Assert.Equal("Er druckt nicht", Assert.Single(texts.EnumerateArray()).GetProperty("plainText").GetString());

        // Without employees, the creating employee becomes the single editor of the first
        // workstep.
        var withoutEditors = await CreateTicket(client, new { description = "Ohne Bearbeiter" });
        var ownStep = (await Users.Data(await client.GetAsync($"/api/ticket/{withoutEditors.GetProperty("id").GetInt32()}/worksteps"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32();
        Assert.Equal(me, (await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{ownStep}/employees"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32());
        // An empty description is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/ticket", new { description = "" })).StatusCode);
    }

    [Fact]
    public async Task ListFiltersByStateEditorObserverSearchAndAddressAndPagesAndGroups()
    {
        using var factory = new ApiFactory();
        var me = await AddEmployee("Erika");
        var (address, _) = await AddAddress();
        var open = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Rueckmeldung, Sort) values ('offen', 0, 0, 100)");
        var wait = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Rueckmeldung, Sort) values ('wartet', 0, 1, 101)");
        var done = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Rueckmeldung, Sort) values ('fertig', 1, 0, 102)");
        var client = await factory.EmployeeClient(me);
        // Every list below searches for this random tag, which keeps tickets from other tests out
        // of the expected arrays.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var ids = new Dictionary<string, int>();
        // The "finish" filter matches the state with Abgeschlossen = 1. The "wait" filter matches
        // the state with Rueckmeldung = 1.
        foreach (var (name, state) in new[] { ("open", open), ("wait", wait), ("finish", done) })
        {
            ids[name] = (await CreateTicket(client, new { description = $"{tag} {name}", addressId = address })).GetProperty("id").GetInt32();
            await TestDatabase.Scalar("update ticket set Status_ID = @state where ID = @id", ("@state", state), ("@id", ids[name]));
        }
        // Max is the editor here. The caller is attached on the next line as an observer only.
        var observed = (await CreateTicket(client, new { description = $"{tag} observed", employees = new[] { await AddEmployee("Max") } })).GetProperty("id").GetInt32();
        // Adds an observer row for every workstep row of the ticket.
        await TestDatabase.Scalar("insert into ticket_bearbeiter (Ticket, Tickets, Mitarbeiter, Beobachter) select TICKETID, ID, @me, 1 from tickets where TICKETID = @id", ("@me", me), ("@id", observed));
        // Moving LastUpdate three days back puts this ticket in "week" rather than "today", and
        // first under sortfilter=oldest.
        await TestDatabase.Scalar("update ticket set LastUpdate = now() - interval 3 day, Status_ID = @state where ID = @id", ("@state", open), ("@id", observed));
        // This ticket is created by another employee, so filter=my must not return it.
        var foreign = (await CreateTicket(await factory.EmployeeClient(await AddEmployee("Max")), new { description = $"{tag} foreign" })).GetProperty("id").GetInt32();

        // sorted=false yields a flat array. With sorted=true the result is an object grouped into
        // "today" and "week".
        async Task<int[]> List(string query) =>
            (await Users.Data(await client.GetAsync($"/api/ticket?sorted=false&searchText={tag}&{query}"), HttpStatusCode.OK)).EnumerateArray().Select(t => t.GetProperty("id").GetInt32()).ToArray();

        // filter=my also returns tickets the caller only observes.
        Assert.Equal(new[] { ids["open"], observed }, await List("state=open&filter=my"));
        Assert.Equal(new[] { ids["wait"] }, await List("state=wait&filter=my"));
        Assert.Equal(new[] { ids["finish"] }, await List("state=finish&filter=my"));
        Assert.Equal(new[] { observed }, await List("state=all&filter=my&observerFilter=observer"));
        Assert.DoesNotContain(observed, await List("state=all&filter=my&observerFilter=editor"));
        Assert.Contains(foreign, await List("state=all&filter=all"));
        Assert.DoesNotContain(foreign, await List("state=all&filter=my"));
        // The default order is newest first: "finish" was created last, so it comes first.
        Assert.Equal(new[] { ids["finish"], ids["wait"], ids["open"] }, await List($"state=all&filter=all&addressId={address}"));
        // Paging applies to that same order, so offset 1 with limit 1 returns the second ticket,
        // "wait".
        Assert.Equal(new[] { ids["wait"] }, await List($"state=all&filter=all&addressId={address}&limit=1&offset=1"));
        Assert.Equal(new[] { observed, ids["open"] }, await List("state=open&filter=my&sortfilter=oldest"));

        var grouped = await Users.Data(await client.GetAsync($"/api/ticket?searchText={tag}&state=open&filter=my&sorted=true"), HttpStatusCode.OK);
        Assert.Equal(ids["open"], Assert.Single(grouped.GetProperty("today").EnumerateArray()).GetProperty("id").GetInt32());
        Assert.Equal(observed, Assert.Single(grouped.GetProperty("week").EnumerateArray()).GetProperty("id").GetInt32());
        // An unknown addressId yields 404 rather than an empty list.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/ticket?addressId=999999")).StatusCode);
    }

    [Fact]
    public async Task DeletedTicketIsHiddenAndAnUnknownOneIsABadRequest()
    {
        using var factory = new ApiFactory();
        var employee = await AddEmployee("Erika");
        var client = await factory.EmployeeClient(employee);
        var id = (await CreateTicket(client, new { description = "Weg damit" })).GetProperty("id").GetInt32();
        // Even with the TicketsystemDBTypes setting overridden, the ticket can still be read.
        using var unknownType = new ApiFactory(("TicketsystemDBTypes", ""));
        Assert.Equal(HttpStatusCode.OK, (await (await unknownType.EmployeeClient(employee)).GetAsync($"/api/ticket/{id}")).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/ticket/{id}")).StatusCode);

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/ticket/{id}")).StatusCode);
        // Deleting an already deleted ticket gives 400, not 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/ticket/{id}")).StatusCode);
    }

    [Fact]
    public async Task NewWorkstepHasTheNextNumberAndItsEditorsAndShowsItsRunningTimes()
    {
        using var factory = new ApiFactory();
        var me = await AddEmployee("Erika");
        var group = await TestDatabase.Insert("insert into gruppen (Bezeichnung) values ('Support')");
        var client = await factory.EmployeeClient(me);
        var ticketId = (await CreateTicket(client, new { description = "Zwei Schritte" })).GetProperty("id").GetInt32();

        // With isEmployee = false the ID refers to a group row. The observer flag is kept for that
        // group.
        var workstep = await Users.Data(await client.PostAsJsonAsync("/api/ticket/workstep", new { ticketId, description = "Vor Ort", employees = new[] { new { id = group, isEmployee = false, isObserver = true } } }), HttpStatusCode.Created);
        var workstepId = workstep.GetProperty("id").GetInt32();
        // id = 0 starts a new running time, so two posts give two running times on the same
        // workstep.
        var first = await Users.Data(await client.PostAsJsonAsync("/api/ticket/time", new { id = 0, ticketId, workstepId }), HttpStatusCode.OK);
        var second = await Users.Data(await client.PostAsJsonAsync("/api/ticket/time", new { id = 0, ticketId, workstepId }), HttpStatusCode.OK);

        // The workstep created together with the ticket is number 1, so this one must be 2.
        Assert.Equal(2, await TestDatabase.Scalar("select Nr from tickets where ID = @id", ("@id", workstepId)));
        Assert.Equal(2, (await Users.Data(await client.GetAsync($"/api/ticket/{ticketId}/worksteps"), HttpStatusCode.OK)).GetArrayLength());
        // excludedTimeIds leaves the first running time out of activeTimes.
        var single = await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}?excludedTimeIds={first.GetProperty("id").GetInt32()}"), HttpStatusCode.OK);
        var editor = Assert.Single(single.GetProperty("employees").EnumerateArray());
        Assert.Equal("Support", editor.GetProperty("description").GetString());
        Assert.True(editor.GetProperty("isObserver").GetBoolean());
        Assert.Equal(second.GetProperty("id").GetInt32(), Assert.Single(single.GetProperty("activeTimes").EnumerateArray()).GetProperty("id").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/ticket/worksteps/999999")).StatusCode);
        // Adding a workstep to an unknown ticket gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/ticket/workstep", new { ticketId = 999999 })).StatusCode);
    }

    [Fact]
    public async Task ContentIsCreatedSearchedPagedByTaskAndDeleted()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(await AddEmployee("Erika"));
        var ticketId = (await CreateTicket(client, new { description = "Texte" })).GetProperty("id").GetInt32();
        var workstepId = (await Users.Data(await client.GetAsync($"/api/ticket/{ticketId}/worksteps"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32();
        var task = (await Users.Data(await client.PostAsJsonAsync($"/api/ticket/worksteps/{workstepId}/tasks", new { description = "Prüfen" }), HttpStatusCode.Created)).GetProperty("id").GetInt32();

        // Posts a text; taskId 0 leaves the text without a task.
        async Task<int> Post(string text, int taskId = 0) => (await Users.Data(await client.PostAsJsonAsync("/api/ticket/worksteps/content", new { ticketId, workstepId, taskId, htmlText = $"<p>{text}</p>", plainText = text, art = new { id = 0 }, from = new { type = 0, description = "Erika" } }), HttpStatusCode.Created)).GetProperty("id").GetInt32();
        var toner = await Post("Toner getauscht", task);
        // Together with the toner text this makes 22 entries: a full default page of 20, and 2
        // more at offset 20.
        for (var i = 0; i < 21; i++)
        {
            await Post($"Eintrag {i}");
        }
        async Task<int[]> Content(string url) => (await Users.Data(await client.GetAsync(url), HttpStatusCode.OK)).EnumerateArray().Select(c => c.GetProperty("id").GetInt32()).ToArray();

        Assert.Equal(new[] { toner }, await Content($"/api/ticket/worksteps/{workstepId}/content?searchtext=Toner"));
        Assert.Equal(new[] { toner }, await Content($"/api/ticket/worksteps/tasks/{task}/content"));
        Assert.Equal(new[] { toner }, await Content($"/api/ticket/worksteps/{workstepId}/content?contentId={toner}"));
        Assert.Equal(20, (await Content($"/api/ticket/worksteps/{workstepId}/content")).Length);
        // Texts come newest first, so the earliest one, toner, is last on the second page.
        Assert.Equal(toner, (await Content($"/api/ticket/worksteps/{workstepId}/content?offset=20")).Last());
        // The search phrase, including its space, is passed as a route segment.
        Assert.Contains(toner, (await Users.Data(await client.GetAsync("/api/ticket/quicksearch/content/Toner getauscht"), HttpStatusCode.OK)).EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/ticket/worksteps/content/{toner}")).StatusCode);
        Assert.Empty(await Content($"/api/ticket/worksteps/{workstepId}/content?searchtext=Toner"));
        // Deleting an already deleted text gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/ticket/worksteps/content/{toner}")).StatusCode);
        // A text with workstepId 0 is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/ticket/worksteps/content", new { ticketId, workstepId = 0, art = new { id = 0 }, from = new { type = 0 } })).StatusCode);
    }

    [Fact]
    public async Task TasksAreAddedOnTopUpdatedReorderedAndDeleted()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(await AddEmployee("Erika"));
        var ticketId = (await CreateTicket(client, new { description = "Tätigkeiten" })).GetProperty("id").GetInt32();
        var workstepId = (await Users.Data(await client.GetAsync($"/api/ticket/{ticketId}/worksteps"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32();
        var order = await Users.Data(await client.PostAsJsonAsync($"/api/ticket/worksteps/{workstepId}/tasks", new { description = "Bestellen" }), HttpStatusCode.Created);
        var insert = await Users.Data(await client.PostAsJsonAsync($"/api/ticket/worksteps/{workstepId}/tasks", new { description = "Einsetzen" }), HttpStatusCode.Created);
        int orderId = order.GetProperty("id").GetInt32(), insertId = insert.GetProperty("id").GetInt32();
        async Task<JsonElement> Tasks() => await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}/tasks"), HttpStatusCode.OK);

        // New tasks go on top: "Einsetzen", added later, is listed before "Bestellen".
        Assert.Equal(new[] { insertId, orderId }, (await Tasks()).EnumerateArray().Select(t => t.GetProperty("id").GetInt32()));
        // An update can change the description and the checked flag in one call.
        await Users.Data(await client.PutAsJsonAsync("/api/ticket/worksteps/tasks", new { id = orderId, description = "Toner bestellen", @checked = true, ticketID = ticketId, workstepId }), HttpStatusCode.OK);
        // Each key is a task ID and each value its sort value. After this call the task with 9 is
        // listed before the one with 1.
        await Users.Data(await client.PutAsJsonAsync("/api/ticket/worksteps/tasks/reorder", new[] { new { key = orderId, value = 9 }, new { key = insertId, value = 1 } }), HttpStatusCode.OK);
        var tasks = await Tasks();
        Assert.Equal(orderId, tasks[0].GetProperty("id").GetInt32());
        Assert.Equal("Toner bestellen", tasks[0].GetProperty("description").GetString());
        Assert.True(tasks[0].GetProperty("checked").GetBoolean());

        await Users.Data(await client.DeleteAsync($"/api/ticket/worksteps/tasks/{orderId}"), HttpStatusCode.OK);
        Assert.Equal(insertId, Assert.Single((await Tasks()).EnumerateArray()).GetProperty("id").GetInt32());
        // Adding a task to an unknown workstep gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/ticket/worksteps/999999/tasks", new { description = "x" })).StatusCode);
    }

    [Fact]
    public async Task TimeIsStartedListedAsActiveStoppedWithinADayAndDeleted()
    {
        using var factory = new ApiFactory();
        var me = await AddEmployee("Erika");
        var client = await factory.EmployeeClient(me);
        var art = await TestDatabase.Insert("insert into Ticket_Art (Art, Bezeichnung, Intervall) values (0, 'Support', 15)");
        var ticketId = (await CreateTicket(client, new { description = "Zeiten", artId = art })).GetProperty("id").GetInt32();
        var workstepId = (await Users.Data(await client.GetAsync($"/api/ticket/{ticketId}/worksteps"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32();

        var started = await Users.Data(await client.PostAsJsonAsync("/api/ticket/time", new { id = 0, ticketId, workstepId, note = "Anfahrt" }), HttpStatusCode.OK);
        var id = started.GetProperty("id").GetInt32();
        Assert.Equal(id, Assert.Single((await Users.Data(await client.GetAsync("/api/ticket/worksteps/activetimes"), HttpStatusCode.OK)).EnumerateArray()).GetProperty("id").GetInt32());
        // Posting an existing id stops that time and stores the new note.
        var stopped = await Users.Data(await client.PostAsJsonAsync("/api/ticket/time", new { id, note = "erledigt" }), HttpStatusCode.OK);
        Assert.NotEqual(JsonValueKind.Null, stopped.GetProperty("dateTo").ValueKind);
        Assert.Empty((await Users.Data(await client.GetAsync("/api/ticket/worksteps/activetimes"), HttpStatusCode.OK)).EnumerateArray());
        var time = Assert.Single((await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}/times"), HttpStatusCode.OK)).EnumerateArray());
        Assert.Equal("erledigt", time.GetProperty("note").GetString());
        // The interval comes from the ticket's art, which was created with 15.
        Assert.Equal(15, time.GetProperty("interval").GetInt32());

        // The API only starts times at the present moment, so the 25-hour-old start is written
        // straight into the table.
        var old = await TestDatabase.Insert("insert into ticket_zeiten (Ticket_ID, Tickets_ID, Mitarbeiter, Datum_von) values (@ticket, @step, @me, now() - interval 25 hour)", ("@ticket", ticketId), ("@step", workstepId), ("@me", me));
        // A time running for more than a day cannot be stopped and gives 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("/api/ticket/time", new { id = old })).StatusCode);
        // Such a time can still be deleted; a second delete gives 400.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/ticket/time/{old}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"/api/ticket/time/{old}")).StatusCode);
    }

    [Fact]
    public async Task AppointmentsOfAWorkstepAndOfADayOwnAndWithTheRightForAnotherEmployee()
    {
        using var factory = new ApiFactory();
        var me = await AddEmployee("Erika");
        // All default rights are granted except "Nur eigene Arbeitszeit sehen", so this employee
        // may see other employees' appointments.
        var rights = new cl_RechteCode().DefaultRechte(true);
        rights.Single(r => r.Name == "Nur eigene Arbeitszeit sehen").Erlaubt = false;
        await new cl_RechteCode().SaveRechteFromMitarbeiterAsync(me, rights);
        var other = await AddEmployee("Max");
        var client = await factory.EmployeeClient(me, "1.8.0");
        var ticketId = (await CreateTicket(client, new { description = "Termin", employees = new[] { other } })).GetProperty("id").GetInt32();
        var workstepId = (await Users.Data(await client.GetAsync($"/api/ticket/{ticketId}/worksteps"), HttpStatusCode.OK))[0].GetProperty("id").GetInt32();
        // The appointment is written straight onto the workstep.
        await TestDatabase.Scalar("update tickets set Erinnerung = '2031-03-04 09:30:00', Termin_Ort = 'Lager' where ID = @id", ("@id", workstepId));

        var appointment = await Users.Data(await client.GetAsync($"/api/ticket/worksteps/{workstepId}/appointment"), HttpStatusCode.OK);
        Assert.True(appointment.GetProperty("active").GetBoolean());
        Assert.Equal("Lager", appointment.GetProperty("location").GetString());
        Assert.Equal(new DateTime(2031, 3, 4, 9, 30, 0), DateTime.Parse(appointment.GetProperty("timeAsIsoString").GetString()));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/ticket/worksteps/999999/appointment")).StatusCode);

        // The route date is day-month-year, so 4-3-2031 is 4 March. The caller's own list is empty
        // because only Max edits the workstep.
        Assert.Empty((await Users.Data(await client.GetAsync("/api/ticket/appointment/4-3-2031"), HttpStatusCode.OK)).EnumerateArray());
        var ofOther = Assert.Single((await Users.Data(await client.GetAsync($"/api/ticket/appointment/4-3-2031/{other}"), HttpStatusCode.OK)).EnumerateArray());
        Assert.Equal(workstepId, ofOther.GetProperty("workstepId").GetInt32());
        // The next day has no appointment.
        Assert.Empty((await Users.Data(await client.GetAsync($"/api/ticket/appointment/5-3-2031/{other}"), HttpStatusCode.OK)).EnumerateArray());
        Assert.Equal(HttpStatusCode.Forbidden, (await (await factory.EmployeeClient(me)).GetAsync($"/api/ticket/appointment/4-3-2031/{other}")).StatusCode);
    }
}
