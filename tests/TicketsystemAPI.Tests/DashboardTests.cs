using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Services;

namespace TicketsystemAPI.Tests;

/// <summary>
/// xUnit builds a new instance per test, so each test gets its own factory, disposed afterwards.
/// </summary>
public class DashboardTests : IDisposable
{
    private readonly ApiFactory factory = new();

    public void Dispose() => factory.Dispose();

    /// <summary>
    /// An employee (Rechte NULL: every right) and a client carrying the token the program's own
    /// Helper.generateToken makes for it when the app asks as version 1.6.0.
    /// </summary>
    private async Task<(int Id, HttpClient Client)> Employee()
    {
        var id = await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name, Anmeldename) values ('Erika', 'Muster', 'erika')");
        var client = await factory.EmployeeClient(id, "1.6.0");
        return (id, client);
    }

    /// <summary>
    /// Awaits the request and returns its status with the data property; a body without data
    /// throws.
    /// </summary>
    private static async Task<(HttpStatusCode Status, JsonElement Data)> Answer(Task<HttpResponseMessage> request)
    {
        var response = await request;
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data"));
    }

    /// <summary>
    /// Adds one time entry per call, on its own visible ticket. It runs from 8:00 on the day
    /// daysAgo days before today and lasts minutes.
    /// </summary>
    private static async Task AddTime(int employeeId, int daysAgo, int minutes)
    {
        var ticketId = await TestDatabase.Insert("insert into ticket (Bezeichnung, Sichtbar) values ('Zeit', 1)");
        await TestDatabase.Scalar("insert into ticket_zeiten (Ticket_ID, Mitarbeiter, Datum_von, Datum_bis, CustomInterval) values (@ticket, @employee, CURDATE() - INTERVAL @days DAY + INTERVAL 8 HOUR, CURDATE() - INTERVAL @days DAY + INTERVAL 8 HOUR + INTERVAL @minutes MINUTE, 1)",
            ("@ticket", ticketId), ("@employee", employeeId), ("@days", daysAgo), ("@minutes", minutes));
    }

    [Fact]
    public async Task RowsAndItemsMakeTheSchema()
    {
        var (_, client) = await Employee();
        var (status, row) = await Answer(client.PostAsJsonAsync("/api/Dashboard/row", new { Title = "Oben", Type = 3, Position = 0 }));
        Assert.Equal(HttpStatusCode.Created, status);
        // Items are addressed by position in the path: 2 turns up as itemRight and 0 as
        // itemLeftTop.
        var rowId = row.GetProperty("id").GetInt32();

        (status, _) = await Answer(client.PostAsJsonAsync($"/api/Dashboard/row/{rowId}/2/item", new { ItemType = 2, functionType = 7, GraphType = 1, AssignedEmployee = 5 }));
        Assert.Equal(HttpStatusCode.Created, status);
        (status, _) = await Answer(client.PostAsJsonAsync($"/api/Dashboard/row/{rowId}/0/item", new { ItemType = 1, functionType = 1 }));
        Assert.Equal(HttpStatusCode.Created, status);
        (status, _) = await Answer(client.PutAsJsonAsync("/api/Dashboard/row", new { Id = rowId, Title = "Umbenannt", Type = 3, Position = 0 }));
        Assert.Equal(HttpStatusCode.OK, status);

        var (_, schema) = await Answer(client.GetAsync("/api/Dashboard"));
        var saved = schema.EnumerateArray().Single(r => r.GetProperty("id").GetInt32() == rowId);
        Assert.Equal("Umbenannt", saved.GetProperty("title").GetString());
        Assert.Equal([0, 2], saved.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("position").GetInt32()));
        Assert.Equal(1, saved.GetProperty("itemLeftTop").GetProperty("functionType").GetInt32());
        Assert.Equal(5, saved.GetProperty("itemRight").GetProperty("assignedEmployee").GetInt32());
        // Nothing was put at position 1, so itemLeftBottom stays null.
        Assert.Equal(JsonValueKind.Null, saved.GetProperty("itemLeftBottom").ValueKind);

        (status, _) = await Answer(client.DeleteAsync($"/api/Dashboard/row/{rowId}/0/item"));
        Assert.Equal(HttpStatusCode.OK, status);
        (status, _) = await Answer(client.DeleteAsync($"/api/Dashboard/row/{rowId}"));
        Assert.Equal(HttpStatusCode.OK, status);
        // Deleting the row removes its items too; count(*) comes back as a long.
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from App_Dashboard_Items where RowId = @row", ("@row", rowId)));
        (_, schema) = await Answer(client.GetAsync("/api/Dashboard"));
        Assert.DoesNotContain(schema.EnumerateArray(), r => r.GetProperty("id").GetInt32() == rowId);
    }

    [Fact]
    public async Task MissingRowsTakenPositionsAndUnknownTypesAreRefused()
    {
        var (_, client) = await Employee();
        var (_, row) = await Answer(client.PostAsJsonAsync("/api/Dashboard/row", new { Title = "Eine", Type = 2, Position = 1 }));
        var rowId = row.GetProperty("id").GetInt32();
        await client.PostAsJsonAsync($"/api/Dashboard/row/{rowId}/0/item", new { ItemType = 1, functionType = 2 });

        // Position 0 already holds an item, so a second one conflicts.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync($"/api/Dashboard/row/{rowId}/0/item", new { ItemType = 1, functionType = 3 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/Dashboard/row/999999/0/item", new { ItemType = 1, functionType = 3 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/Dashboard/row/{rowId}/1/item")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync("/api/Dashboard/row/999999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync("/api/Dashboard/row", new { Id = 999999, Type = 1 })).StatusCode);
        // A row without Type is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Dashboard/row", new { Title = "Ohne Typ" })).StatusCode);
        // Function type 7 is refused for a number item, and 1 for a graph item.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/Dashboard/item/number/7")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/Dashboard/item/graph/1")).StatusCode);
    }

    [Fact]
    public async Task TimeFiguresAreTheEmployeesOwnOrTheNamedOnes()
    {
        var (id, client) = await Employee();
        // Only the id of the second employee is used.
        var (other, _) = await Employee();
        await AddTime(id, 0, 30);
        await AddTime(id, 1, 20);
        await AddTime(other, 0, 90);
        await AddTime(other, 6, 15);

        var (_, own) = await Answer(client.GetAsync("/api/Dashboard/item/number/6"));
        Assert.Equal(30, own.GetProperty("number").GetInt32());
        // Today's 30 minutes against yesterday's 20 give (30 − 20) / 20 = 50 percent.
        Assert.Equal(50.0, own.GetProperty("percent").GetDouble());

        var (_, named) = await Answer(client.GetAsync($"/api/Dashboard/item/number/6/{other}"));
        Assert.Equal(90, named.GetProperty("number").GetInt32());
        // For a named employee no percent is given.
        Assert.Equal(JsonValueKind.Null, named.GetProperty("percent").ValueKind);
        Assert.Equal(other, named.GetProperty("assignedEmployee").GetInt32());

        var (_, graph) = await Answer(client.GetAsync("/api/Dashboard/item/graph/7"));
        // Seven days, oldest first and today last: yesterday's 20 sits at index 5 and today's 30
        // at index 6.
        Assert.Equal([0m, 0, 0, 0, 0, 20, 30], graph.GetProperty("graphNumbers").EnumerateArray().Select(n => n.GetDecimal()));
        (_, graph) = await Answer(client.GetAsync($"/api/Dashboard/item/graph/7/{other}"));
        // The other employee's entry from six days ago lands at index 0.
        Assert.Equal([15m, 0, 0, 0, 0, 0, 90], graph.GetProperty("graphNumbers").EnumerateArray().Select(n => n.GetDecimal()));
    }

    [Fact]
    public async Task TicketFiguresCountByStateAndDay()
    {
        var (_, client) = await Employee();
        // Counts are read synchronously and come back as long.
        long Count(string sql) => (long)TestDatabase.Scalar(sql).GetAwaiter().GetResult();
        // The database is shared, so the figures are compared against counts taken before the
        // inserts.
        var openBefore = Count("select count(*) from ticket t join ticket_status ts on ts.ID = t.Status_ID where t.Sichtbar = 1 and COALESCE(t.Abgeschlossen, 0) = 0 and ts.Abgeschlossen = 0 and ts.Rueckmeldung = 0");
        var logToday = Count("select count(*) from log where DATE(Datum) = CURDATE()");

        var open = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Abgeschlossen, Rueckmeldung) values ('Offen', 0, 0)");
        // Only Neu and Alt count. Versteckt has Sichtbar 0, and Alt, three days old, is still
        // open.
        await TestDatabase.Scalar("insert into ticket (Bezeichnung, Datum, LastUpdate, Status_ID, Sichtbar) values ('Neu', NOW(), NOW(), @s, 1), ('Alt', NOW() - INTERVAL 3 DAY, NOW() - INTERVAL 3 DAY, @s, 1), ('Versteckt', NOW(), NOW(), @s, 0)", ("@s", open));
        await TestDatabase.Scalar("insert into log (Beschreibung, Datum) values ('heute', NOW()), ('heute', NOW())");

        var (_, number) = await Answer(client.GetAsync("/api/Dashboard/item/number/1"));
        Assert.Equal(openBefore + 2, number.GetProperty("number").GetInt32());
        var (_, graph) = await Answer(client.GetAsync("/api/Dashboard/item/graph/5"));
        // Index 6 of the graph is today.
        Assert.Equal(logToday + 2, graph.GetProperty("graphNumbers")[6].GetDecimal());
    }
}
