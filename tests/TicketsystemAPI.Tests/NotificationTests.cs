using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Services.HostedServices;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Push notifications, read back from the OneSignal part of stubs/RemoteServices (running before the tests, see
/// README; the server's OneSignal:BasePath names it), and the hub /api/ws. The hosted services make their first
/// run as the server starts, so each test writes its rows before it starts the server.
/// </summary>
public class NotificationTests
{
    /// <summary>
    /// The notifications the stand-in received for the employee, once there are at least the given number.
    /// </summary>
    private static async Task<JsonElement[]> Pushed(ApiFactory factory, int employee, int atLeast = 1)
    {
        using var client = new HttpClient();
        var url = $"{factory.Services.GetRequiredService<IConfiguration>()["OneSignal:BasePath"]}/test/onesignal/notifications?user={employee}";
        for (var i = 0; ; i++)
        {
            var pushed = (await client.GetFromJsonAsync<JsonElement[]>(url));
            if (pushed.Length >= atLeast || i == 100)
            {
                return pushed;
            }
            await Task.Delay(100);
        }
    }

    private static string[] Summary(IEnumerable<JsonElement> pushed) => pushed.Select(n => string.Join(" | ", n.GetProperty("headings").GetProperty("de"),
        n.GetProperty("contents").GetProperty("de"), string.Join(",", n.GetProperty("include_external_user_ids").EnumerateArray()), n.GetProperty("data"))).ToArray();

    private static async Task<int> Employee() => (await Users.AddEmployee("x")).Id;

    [Fact]
    public async Task StateEditorAndAppointmentSavesPushToTheOtherEmployees()
    {
        using var factory = new ApiFactory();
        var (me, a, b) = (await Employee(), await Employee(), await Employee());
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung) values ('Drucker')");
        var step = await TestDatabase.Insert("insert into tickets (TICKETID) values (@t)", ("@t", ticket));
        await TestDatabase.Scalar("insert into ticket_bearbeiter (Ticket, Tickets, Mitarbeiter, Gruppe) values (@t, @s, @me, null), (@t, @s, @a, null), (@t, @s, null, 1)",
            ("@t", ticket), ("@s", step), ("@me", me), ("@a", a));
        var state = await TestDatabase.Insert("insert into ticket_status (Bezeichnung, Sort) values ('warten', 900)");
        var client = await factory.EmployeeClient(me);
        async Task Save(string url, object body) => Assert.True((await client.PutAsJsonAsync("/api/ticket/save/" + url, body)).IsSuccessStatusCode);

        await Save("ticketState", new { ticketId = ticket, stateId = state });
        await Save("employee", new { id = b, workstepId = step, ticketId = ticket, isEmployee = true, isAdd = true });
        await Save("employee", new { id = me, workstepId = step, ticketId = ticket, isEmployee = true, isAdd = true });
        await Save("employee", new { id = 2, workstepId = step, ticketId = ticket, isEmployee = false, isAdd = true });
        await Save($"worksteps/{step}/appointment", new { active = false, location = "" });
        await Save($"worksteps/{step}/appointment", new { active = true, timeAsIsoString = "2031-03-04T09:30:00", location = "Lager" });

        Assert.Equal(new[]
        {
            $"Ticketstatus geändert | Erika Muster hat den Status im Ticket \"Drucker\" geändert. | {a} | {{\"ticketId\":{ticket},\"reason\":2}}",
            $"Neuer Termin | Erika Muster hat dem Ticket \"Drucker\" einen neuen Termin zugeordnet. | {a},{b} | {{\"workstepId\":{step},\"time\":\"2031-03-04T09:30:00\",\"reason\":3}}",
        }, Summary(await Pushed(factory, a, 2)));
        Assert.Equal($"Drucker | Du wurdest von Erika Muster einem Arbeitsschritt im Ticket \"Drucker\" zugeordnet. | {b} | {{\"ticketId\":{ticket},\"reason\":0}}",
            Summary(await Pushed(factory, b, 2))[0]);
        Assert.Empty(await Pushed(factory, me, 0));
    }

    [Fact]
    public async Task LogEntriesOfTheLastTwoMinutesArePushedToTheirEmployeesWithTheirText()
    {
        var (a, b) = (await Employee(), await Employee());
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung) values ('Server')");
        foreach (var (text, minutesAgo, seenByB) in new[] { ("Ticket Abgeschlossen", 0, 0), ("Text bearbeitet", 0, 1), ("Einstellungen geändert", 0, 1),
            ("Datei angehängt", 0, 0), ("Ticket Abgeschlossen", 3, 0) })
        {
            var log = await TestDatabase.Insert("insert into log (TicketID, TicketsID, Beschreibung, Angemeldet, Datum) values (@t, 5, @text, 'Max', @date)",
                ("@t", ticket), ("@text", text), ("@date", DateTime.Now.AddMinutes(-minutesAgo).AddSeconds(-1)));
            await TestDatabase.Scalar("insert into Log_Mitarbeiter (Log_ID, Mitarbeiter, Gesehen) values (@l, @a, 0), (@l, @b, @seen)", ("@l", log), ("@a", a), ("@b", b), ("@seen", seenByB));
        }
        using var factory = new ApiFactory { WithHostedServices = true };

        var pushed = Summary(await Pushed(factory, a, 3)).Order();

        Assert.Equal(new[]
        {
            $"SYRINEX-Ticketsystem Desktop | Ticketsystem Desktop: Max hat das Ticket \"Server\" abgeschlossen. | {a},{b} | {{\"ticketId\":{ticket},\"workstepId\":5,\"reason\":4}}",
            $"SYRINEX-Ticketsystem Desktop | Ticketsystem Desktop: Max hat etwas im Ticket \"Server\" geändert. | {a} | {{\"ticketId\":{ticket},\"workstepId\":5,\"reason\":4}}",
            $"SYRINEX-Ticketsystem Desktop | Ticketsystem Desktop: Max hat im Ticket \"Server\" einen Eintrag geändert. | {a} | {{\"ticketId\":{ticket},\"workstepId\":5,\"reason\":4}}",
        }, pushed);
        Assert.Single(await Pushed(factory, b));
    }

    [Fact]
    public async Task AnAppointmentInTheNextTenMinutesIsPushedToItsEditorsOnce()
    {
        var (a, b) = (await Employee(), await Employee());
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung) values ('Wartung')");
        var now = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute);
        async Task<int> Step(int minutes, int auto = 1)
        {
            var step = await TestDatabase.Insert("insert into tickets (TICKETID, Erinnerung, AutoErinnerung) values (@t, @at, @auto)",
                ("@t", ticket), ("@at", now.AddMinutes(minutes)), ("@auto", auto));
            await TestDatabase.Scalar("insert into ticket_bearbeiter (Ticket, Tickets, Mitarbeiter) values (@t, @s, @a)", ("@t", ticket), ("@s", step), ("@a", a));
            return step;
        }
        var soon = await Step(5);
        await TestDatabase.Scalar("insert into ticket_bearbeiter (Ticket, Tickets, Mitarbeiter, Gruppe) values (@t, @s, @b, null), (@t, @s, null, 1)", ("@t", ticket), ("@s", soon), ("@b", b));
        await Step(5, auto: 0);
        await Step(30);
        using var factory = new ApiFactory { WithHostedServices = true };
        var first = Assert.Single(await Pushed(factory, a));
        await Task.Delay(500);

        // Starting the service again runs it at once: the new appointment is pushed, the first not again
        // (the first run has noted its push by then; two runs at once would both push and note it).
        var reminder = factory.Services.GetServices<IHostedService>().OfType<AutomatedReminderService>().Single();
        await reminder.StopAsync(default);
        var later = await Step(8);
        await reminder.StartAsync(default);
        var pushed = await Pushed(factory, a, 2);
        await Task.Delay(500);

        var time = now.AddMinutes(5);
        Assert.Equal($"Termin | Um {time:HH:mm} Uhr fängt Ihr Termin für das Ticket \"Wartung\" an. | {a},{b} | {{\"workstepId\":{soon},\"time\":\"{time:yyyy-MM-ddTHH:mm:ss}\",\"reason\":3}}",
            Summary([first])[0]);
        Assert.Equal(new[] { soon, later }, (await Pushed(factory, a)).Select(n => n.GetProperty("data").GetProperty("workstepId").GetInt32()));
        await TestDatabase.Scalar("update tickets set AutoErinnerung = 0 where TICKETID = @t", ("@t", ticket));
    }

    [Fact]
    public async Task AReminderRunWhosePushFailsToStartLeavesTheServerRunning()
    {
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung) values ('Wartung')");
        await TestDatabase.Insert("insert into tickets (TICKETID, Erinnerung, AutoErinnerung) values (@t, now() + interval 5 minute, 1)", ("@t", ticket));
        using var factory = new ApiFactory { WithHostedServices = true };
        using var failing = factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            services.AddScoped<Services.Notification>(_ => throw new InvalidOperationException("push unavailable"))));
        var client = failing.CreateClient();
        await Task.Delay(3000);

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/config")).StatusCode);
        await TestDatabase.Scalar("update tickets set AutoErinnerung = 0 where TICKETID = @t", ("@t", ticket));
    }

    [Fact]
    public async Task TheHubTakesAClientWithAValidTokenAndRefusesOneWithout()
    {
        using var factory = new ApiFactory();
        HubConnection Hub(string token) => new HubConnectionBuilder()
            .WithUrl($"http://localhost/api/ws?access_token={token}", HttpTransportType.LongPolling, options => options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler())
            .Build();
        await using var valid = Hub((await factory.EmployeeClient(1)).DefaultRequestHeaders.Authorization.Parameter);
        await using var none = Hub("");
        await using var forged = Hub("eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiIxIn0.c2lnbmF0dXJl");

        await valid.StartAsync();

        Assert.Equal(HubConnectionState.Connected, valid.State);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<HttpRequestException>(() => none.StartAsync())).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<HttpRequestException>(() => forged.StartAsync())).StatusCode);
    }
}
