using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Azure.Identity;
using TelviMex.Basic.Helper;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Basic.Tests;

/// <summary>
/// Against the Microsoft part of stubs/RemoteServices (see README; MICROSOFT_GRAPH: its https address).
/// </summary>
public class Office365Tests
{
    /// <summary>
    /// Without MICROSOFT_GRAPH the tests use a local https endpoint on port 5091. Authority and
    /// Graph calls both go to this one address.
    /// </summary>
    private static readonly string Graph = Environment.GetEnvironmentVariable("MICROSOFT_GRAPH") ?? "https://localhost:5091";
    /// <summary>
    /// Seeds and changes calendar events over the /test/graph routes, apart from the helper under
    /// test.
    /// </summary>
    private static readonly HttpClient standIn = new() { BaseAddress = new Uri(Graph) };

    /// <summary>
    /// The settings object is shared, so each call rewrites tenant, client, secret and hosts. The
    /// Graph base is the same address plus "/v1.0".
    /// </summary>
    private static SchedulingOffice365Helper Helper(string secret = "secret-local")
    {
        var api = PublicSettings.Instance.Office365API;
        (api.tenantId, api.clientId, api.clientSecret, api.authorityHost, api.graphBaseUrl) = ("tenant-local", "client-local", secret, Graph, Graph + "/v1.0");
        return new SchedulingOffice365Helper();
    }

    private static async Task<string> AddEvent(string mail, string subject, int day, object recurrence = null)
    {
        // Example: day 1, hour 9 gives tomorrow (UTC date) at 09:00 in "s" format, marked as UTC.
        // Each event lasts one hour.
        object Time(int hour) => new { dateTime = DateTime.UtcNow.Date.AddDays(day).AddHours(hour).ToString("s"), timeZone = "UTC" };
        var added = await standIn.PostAsJsonAsync($"/test/graph/users/{mail}/events", new { subject, start = Time(9), end = Time(10), recurrence });
        // The id assigned here is what the later change and delete routes address.
        return (string)(await added.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonObject>())["id"];
    }

    /// <summary>
    /// A null mail gives an employee that GetUserIdsAsync must leave out (second test).
    /// </summary>
    private static int Benutzer(string mail) => Insert("Insert Into mitarbeiter (Name,Art,E_Mail) VALUES ('Muster',0,@M)", ("@M", mail));

    /// <summary>
    /// Yields one comma-joined, sorted string. With no rows it is DBNull, which the second test
    /// expects.
    /// </summary>
    private static object Subjects(string mail) => Scalar("Select GROUP_CONCAT(Subject ORDER BY Subject) from appointments where Organizer=@M", ("@M", mail));

    [Fact]
    public async Task A_calendar_of_several_pages_is_synced_with_new_changed_and_removed_events()
    {
        string mail = Unique("erika") + "@example.com";
        int mb = Benutzer(mail);
        string serie = await AddEvent(mail, "Serie", 1, new { pattern = new { type = "weekly", interval = 2 }, range = new { type = "noEnd" } });
        string weg = await AddEvent(mail, "Weg", 2);
        // Ten more events, so the calendar comes back in several pages.
        for (int i = 10; i < 20; i++)
            await AddEvent(mail, "T" + i, i);
        var helper = Helper();

        // Each call is bounded to 30 seconds, so a hanging token request or paging loop fails the
        // test instead of blocking it.
        Assert.Contains(mb, await helper.GetUserIdsAsync());
        await helper.CheckAccessOffice365UserScheduler(mb).WaitAsync(TimeSpan.FromSeconds(30));
        await helper.GetCalendarEventsAsync(mail).WaitAsync(TimeSpan.FromSeconds(30));
        await helper.SyncOutlookCalendarEventsAsync(mb);

        Assert.Equal("Serie,T10,T11,T12,T13,T14,T15,T16,T17,T18,T19,Weg", Subjects(mail));
        // The first sync stores a delta link with a $deltatoken, so the next sync reads only
        // changes.
        var link = Scalar("Select Office365OdataDeltaLink from mitarbeiter where ID=@ID", ("@ID", mb));
        Assert.Contains("$deltatoken=", (string)link);
        // Keeps the row id to prove the series is updated in place, not inserted again.
        var id = Scalar("Select ID from appointments where Outlook365EventId=@E", ("@E", serie));

        (await standIn.PostAsJsonAsync($"/test/graph/users/{mail}/events/{serie}", new { subject = "Serie neu", recurrence = new { pattern = new { type = "weekly", interval = 3 }, range = new { type = "noEnd" } } })).EnsureSuccessStatusCode();
        (await standIn.DeleteAsync($"/test/graph/users/{mail}/events/{weg}")).EnsureSuccessStatusCode();
        await AddEvent(mail, "Neu", 3);
        // This sync must apply a changed subject and interval, a removal and an addition.
        await helper.SyncOutlookCalendarEventsAsync(mb);

        Assert.Equal("Neu,Serie neu,T10,T11,T12,T13,T14,T15,T16,T17,T18,T19", Subjects(mail));
        Assert.Equal(id, Scalar("Select ID from appointments where Outlook365EventId=@E", ("@E", serie)));
        Assert.Equal(3, Scalar("Select Recurrence_interval from recurrencepatterns r join appointments a on a.RecurrencePatternId=r.ID where a.ID=@ID", ("@ID", id)));
        // Every sync replaces the stored delta link.
        Assert.NotEqual(link, Scalar("Select Office365OdataDeltaLink from mitarbeiter where ID=@ID", ("@ID", mb)));
    }

    [Fact]
    public async Task A_wrong_secret_or_a_user_without_mail_syncs_nothing()
    {
        string mail = Unique("eva") + "@example.com";
        int mb = Benutzer(mail), ohneMail = Benutzer(null);
        await AddEvent(mail, "Termin", 1);

        // The access check surfaces the failed login. The sync below returns without throwing and
        // writes nothing.
        await Assert.ThrowsAsync<AuthenticationFailedException>(() => Helper("falsch").CheckAccessOffice365UserScheduler(mb));
        await Helper("falsch").SyncOutlookCalendarEventsAsync(mb);
        await Helper().SyncOutlookCalendarEventsAsync(ohneMail);

        Assert.Equal(DBNull.Value, Subjects(mail));
        Assert.DoesNotContain(ohneMail, await Helper().GetUserIdsAsync());
    }
}
