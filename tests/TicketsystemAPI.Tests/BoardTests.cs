using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The board view (api/ticket/Board) and the board templates (api/boards/templates).
/// </summary>
public class BoardTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own factory, which
    /// Dispose releases.
    /// </summary>
    private readonly ApiFactory factory = new();

    public void Dispose() => factory.Dispose();

    /// <summary>
    /// Three tickets of a new employee: "Hoch" today (task, tag, target 60, 20 minutes booked at
    /// interval 15; a second workstep without target), "Mittel" 40 days ago as observer, "Niedrig" 200 days ago.
    /// </summary>
    private async Task<(HttpClient Client, int Me, int Open, int Done, int Tag, int[] Tickets)> Seed()
    {
        var me = await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name) values ('Erika', 'Board')");
        var open = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Sort) values ('Offen', 0, 1)");
        var done = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Sort) values ('Erledigt', 1, 2)");
        var tag = await TestDatabase.Insert("insert into stichworte (Art, Bezeichnung) values (0, 'Dringend')");
        var address = await TestDatabase.Insert("insert into adressen (Suchbegriff) values ('ACME')");
        var art = await TestDatabase.Insert("insert into Ticket_Art (Bezeichnung, Intervall) values ('Support', 15)");
        var (tickets, steps) = (new List<int>(), new List<int>());
        foreach (var (priority, days, observer) in new[] { ("Hoch", 0, 0), ("Mittel", 40, 1), ("Niedrig", 200, 0) })
        {
            // Datum is now() for all three tickets, and only LastUpdate differs (0, 40 and 200
            // days back), so the date ranges select on LastUpdate. Prioritaet reuses the name.
            var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung, Datum, LastUpdate, Adresse, Status_ID, Prioritaet, Sichtbar) values (@name, now(), now() - interval @days day, @address, @state, @name, 1)",
                ("@name", priority), ("@days", days), ("@address", address), ("@state", open));
            // Beobachter 1 makes the employee only an observer of "Mittel". The editor filters
            // depend on this.
            await TestDatabase.Insert("insert into ticket_bearbeiter (Ticket, Mitarbeiter, Beobachter) values (@ticket, @me, @observer)", ("@ticket", ticket), ("@me", me), ("@observer", observer));
            // tickets.Count is still 0 on the first pass because the ticket is added afterwards,
            // so only the "Hoch" workstep gets SollZeit 60.
            steps.Add(await TestDatabase.Insert("insert into tickets (TICKETID, Typ, SollZeit) values (@ticket, @art, @target)", ("@ticket", ticket), ("@art", art), ("@target", tickets.Count == 0 ? 60 : null)));
            tickets.Add(ticket);
        }
        // This second "Hoch" workstep has no SollZeit, and the target must still come out as 60.
        await TestDatabase.Insert("insert into tickets (TICKETID, Typ) values (@ticket, @art)", ("@ticket", tickets[0]), ("@art", art));
        var step = steps[0];
        // The tag, the task and the booking all belong to the first "Hoch" workstep.
        await TestDatabase.Insert("insert into nm_stichworte (Stichwort, TicketsID) values (@tag, @step)", ("@tag", tag), ("@step", step));
        await TestDatabase.Insert("insert into taetigkeiten (TicketsID, Bezeichnung, Abgeschlossen) values (@step, 'Toner', 1)", ("@step", step));
        // 20 booked minutes at interval 15 round up to 30, the currentTime expected later.
        await TestDatabase.Insert("insert into ticket_zeiten (Ticket_ID, Tickets_ID, Datum_von, Datum_bis) values (@ticket, @step, now() - interval 20 minute, now())", ("@ticket", tickets[0]), ("@step", step));
        return (await factory.EmployeeClient(me), me, open, done, tag, tickets.ToArray());
    }

    private static async Task<int[]> Column(HttpClient client, int state, string query) =>
        (await Users.Data(await client.GetAsync("/api/ticket/Board?" + query))).EnumerateArray().Single(b => b.GetProperty("id").GetInt32() == state)
            .GetProperty("tickets").EnumerateArray().Select(t => t.GetProperty("id").GetInt32()).ToArray();

    [Fact]
    public async Task BoardShowsTheRangeHighPriorityFirstAndFiltersByTagUserSearchAndEditor()
    {
        var (client, me, open, _, tag, t) = await Seed();
        // ticketCount is 3 although the three-month list holds only the 0- and 40-day tickets, so
        // the count is not limited to the range.
        var columns = await Users.Data(await client.GetAsync($"/api/ticket/Board?selectedDate=3Month&userIds={me}"));
        var column = columns.EnumerateArray().Single(b => b.GetProperty("id").GetInt32() == open);
        Assert.Equal(3, column.GetProperty("ticketCount").GetInt32());
        Assert.Equal([t[0], t[1]], column.GetProperty("tickets").EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));
        var first = column.GetProperty("tickets")[0];
        Assert.True(first.GetProperty("hasTargetTime").GetBoolean());
        Assert.Equal("Board", first.GetProperty("employees")[0].GetProperty("lastName").GetString());
        Assert.True(first.GetProperty("tasks")[0].GetProperty("checked").GetBoolean());
        Assert.Equal(tag, first.GetProperty("tags")[0].GetInt32());

        // "today" keeps only the ticket updated now, and "12Month" reaches back past 200 days.
        Assert.Equal([t[0]], await Column(client, open, $"selectedDate=today&userIds={me}"));
        Assert.Equal(t, await Column(client, open, $"selectedDate=12Month&userIds={me}"));
        Assert.Equal([t[0]], await Column(client, open, $"selectedDate=all&userIds={me}&tags={tag}"));
        // "Mitte" matches the name "Mittel".
        Assert.Equal([t[1]], await Column(client, open, $"selectedDate=all&userIds={me}&searchText=Mitte"));
        // onlyViewer keeps only the ticket the employee observes.
        Assert.Equal([t[1]], await Column(client, open, $"selectedDate=all&userIds={me}&editfilter=onlyViewer"));
        // A custom range is two yyyy-MM-dd dates joined by an underscore, here 201 to 199 days
        // back.
        Assert.Equal([t[2]], await Column(client, open, $"selectedDate={DateTime.Now.AddDays(-201):yyyy-MM-dd}_{DateTime.Now.AddDays(-199):yyyy-MM-dd}&userIds={me}"));
    }

    [Fact]
    public async Task OffsetGivesTheNextTicketsOfAColumn()
    {
        var (client, me, open, _, _, t) = await Seed();
        // Offset 1 skips the first card of the full list t0, t1, t2.
        var page = await Users.Data(await client.GetAsync($"/api/ticket/Board/offset?boardId={open}&selectedDate=all&offset=1&userIds={me}"));
        Assert.Equal([t[1], t[2]], page.EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));
        // onlyEditor drops the observed t1, leaving t0 and t2, so offset 1 yields t2.
        var editorPage = await Users.Data(await client.GetAsync($"/api/ticket/Board/offset?boardId={open}&selectedDate=all&offset=1&userIds={me}&editfilter=onlyEditor"));
        Assert.Equal([t[2]], editorPage.EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));
    }

    [Fact]
    public async Task MovedTicketGetsPositionClosedStateAndLastUpdate()
    {
        var (client, me, _, done, _, t) = await Seed();
        // t2 is 200 days old, yet after the move it shows under "today", so the move sets
        // LastUpdate to now.
        await Users.Data(await client.PutAsync($"/api/ticket/Board/item/position?ticketId={t[2]}&newPosition=3&status={done}&closed=true", null));
        var card = (await Users.Data(await client.GetAsync($"/api/ticket/Board?selectedDate=today&userIds={me}")))
            .EnumerateArray().Single(b => b.GetProperty("id").GetInt32() == done).GetProperty("tickets")[0];
        Assert.Equal(t[2], card.GetProperty("id").GetInt32());
        Assert.True(card.GetProperty("closed").GetBoolean());
        Assert.Equal(3, card.GetProperty("sortNumber").GetInt32());
    }

    [Fact]
    public async Task ReorderSetsTheStatesSort()
    {
        var (client, _, open, done, _, _) = await Seed();
        await Users.Data(await client.PutAsJsonAsync("/api/ticket/Board/reorder", new Dictionary<string, int> { [open.ToString()] = 7, [done.ToString()] = 6 }));
        // The open state was inserted first and has the lower ID, so ordered by ID the sorts read
        // 7,6.
        Assert.Equal("7,6", await TestDatabase.Scalar("select group_concat(Sort order by ID) from ticket_status where ID in (@a, @b)", ("@a", open), ("@b", done)));
        // An empty map is answered with 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PutAsJsonAsync("/api/ticket/Board/reorder", new Dictionary<string, int>())).StatusCode);
    }

    [Fact]
    public async Task TagsListHasTheDefaultColorAndIsOpenToCustomers()
    {
        var (_, _, _, _, tag, _) = await Seed();
        var tags = await Users.Data(await factory.CustomerClient(1).GetAsync("/api/ticket/Board/tags"));
        // The seeded tag has no color, so the default is returned. A customer client may read this
        // list.
        Assert.Equal("#6576AD", tags.EnumerateArray().Single(x => x.GetProperty("id").GetInt32() == tag).GetProperty("color").GetString());
    }

    [Fact]
    public async Task TargetTimeComparesBookedMinutesRoundedToTheInterval()
    {
        var (client, _, open, _, _, t) = await Seed();
        // t0 has target 60 and 20 booked minutes rounded to 30. t2 has neither, and both values
        // read as 0.
        foreach (var (ticket, target, current) in new[] { (t[0], 60, 30), (t[2], 0, 0) })
        {
            var time = await Users.Data(await client.GetAsync($"/api/ticket/Board/targetTime/{open}/{ticket}"));
            Assert.Equal((target, current), (time.GetProperty("targetTime").GetInt32(), time.GetProperty("currentTime").GetInt32()));
        }
    }

    [Fact]
    public async Task BoardRequestsWithoutDateStateTicketOrEmployeeAreRefused()
    {
        var (client, _, _, _, _, _) = await Seed();
        // Missing selectedDate, boardId or ticketId each give 400. Customers get 403 on the board
        // itself.
        await Users.Data(await client.GetAsync("/api/ticket/Board"), HttpStatusCode.BadRequest);
        await Users.Data(await client.GetAsync("/api/ticket/Board/offset?selectedDate=all"), HttpStatusCode.BadRequest);
        await Users.Data(await client.PutAsync("/api/ticket/Board/item/position?newPosition=1&status=1&closed=false", null), HttpStatusCode.BadRequest);
        Assert.Equal(HttpStatusCode.Forbidden, (await factory.CustomerClient(1).GetAsync("/api/ticket/Board?selectedDate=all")).StatusCode);
    }

    [Fact]
    public async Task TemplateIsCreatedListedReadUpdatedAndDeleted()
    {
        var (client, me, open, _, tag, _) = await Seed();
        var created = await Users.Data(await client.PostAsJsonAsync("/api/boards/templates", new
        {
            name = "Mein Board", icon = "star", @public = false, colored = true, editorFilter = "onlyEditor", tags = new[] { new { id = tag } },
            employees = new[] { new { id = me } }, boardCardView = new[] { new { name = "Kunde", active = false } }, boardStatusViewSelect = new[] { new { id = open, active = true } },
        }));
        var id = created.GetProperty("id").GetInt32();
        Assert.Contains((await Users.Data(await client.GetAsync("/api/boards/templates"))).EnumerateArray(), b => b.GetProperty("id").GetInt32() == id && !b.GetProperty("public").GetBoolean());
        // Another employee id must not see a private template.
        Assert.DoesNotContain((await Users.Data(await (await factory.EmployeeClient(me + 1000)).GetAsync("/api/boards/templates"))).EnumerateArray(), b => b.GetProperty("id").GetInt32() == id);

        var template = await Users.Data(await client.GetAsync($"/api/boards/templates/{id}"));
        Assert.True(template.GetProperty("colored").GetBoolean());
        Assert.Equal("Dringend", template.GetProperty("tags")[0].GetProperty("description").GetString());
        Assert.Equal("Erika", template.GetProperty("employees")[0].GetProperty("firstName").GetString());
        // The card view always has eight entries with "Kunde" fourth. Entries that are not sent
        // come back active.
        Assert.Equal([true, true, true, false, true, true, true, true], template.GetProperty("boardCardView").EnumerateArray().Select(v => v.GetProperty("active").GetBoolean()));
        Assert.Equal("Offen", template.GetProperty("boardStatusViewSelect")[0].GetProperty("name").GetString());

        // The update carries only name, icon, public and colored.
        await Users.Data(await client.PutAsJsonAsync($"/api/boards/templates/{id}", new { name = "Alle", icon = "moon", @public = true, colored = false }));
        template = await Users.Data(await client.GetAsync($"/api/boards/templates/{id}"));
        Assert.Equal(("Alle", true, false), (template.GetProperty("name").GetString(), template.GetProperty("public").GetBoolean(), template.GetProperty("colored").GetBoolean()));

        await Users.Data(await client.DeleteAsync($"/api/boards/templates/{id}"));
        await Users.Data(await client.GetAsync($"/api/boards/templates/{id}"), HttpStatusCode.NotFound);
        // Deleting the template also removes its view rows.
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from App_Boards_Views where BoardId = @id", ("@id", id)));
    }

    [Fact]
    public async Task EachFilterRouteReplacesItsOwnList()
    {
        var (client, me, open, done, tag, _) = await Seed();
        var other = await TestDatabase.Insert("insert into stichworte (Art, Bezeichnung) values (0, 'Intern')");
        // Created with one tag, no employees, no card views and the open state. Each PUT below
        // must replace only its own list.
        var id = (await Users.Data(await client.PostAsJsonAsync("/api/boards/templates", new
        {
            name = "Filter", tags = new[] { new { id = tag } }, employees = Array.Empty<object>(), boardCardView = Array.Empty<object>(), boardStatusViewSelect = new[] { new { id = open, active = true } },
        }))).GetProperty("id").GetInt32();

        await Users.Data(await client.PutAsJsonAsync($"/api/boards/templates/{id}/tags", new[] { new { id = other } }));
        await Users.Data(await client.PutAsJsonAsync($"/api/boards/templates/{id}/employees", new[] { new { id = me } }));
        await Users.Data(await client.PutAsJsonAsync($"/api/boards/templates/{id}/status-view-select", new[] { new { id = done, active = false } }));
        await Users.Data(await client.PutAsJsonAsync($"/api/boards/templates/{id}/card-view", new[] { new { name = "Tags", active = false } }));

        var template = await Users.Data(await client.GetAsync($"/api/boards/templates/{id}"));
        Assert.Equal(other, Assert.Single(template.GetProperty("tags").EnumerateArray()).GetProperty("id").GetInt32());
        Assert.Equal(me, Assert.Single(template.GetProperty("employees").EnumerateArray()).GetProperty("id").GetInt32());
        var state = Assert.Single(template.GetProperty("boardStatusViewSelect").EnumerateArray());
        Assert.Equal((done, false), (state.GetProperty("id").GetInt32(), state.GetProperty("active").GetBoolean()));
        // Only "Tags", the first of the eight card-view entries, was sent as inactive.
        Assert.Equal([false, true, true, true, true, true, true, true], template.GetProperty("boardCardView").EnumerateArray().Select(v => v.GetProperty("active").GetBoolean()));
    }
}
