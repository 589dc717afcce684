// The basic library (TelviMex.Basic) and the licence library (ObdaLia): settings, rights, ticket number,
// scheduling v1 and v2 on MariaDB, the Office 365 calendar sync against stubs/RemoteServices, the licence calls.
using System.Net.Http.Json;
using MySqlConnector;
using ObdaLia;
using TelviMex.Basic;
using TelviMex.Basic.Daten;
using TelviMex.Basic.DTO.Scheduling;
using TelviMex.Basic.Helper;
using TelviMex.Basic.Logic.Rechte;
using TelviMex.Basic.Logic.Ticket;

var ticketDb = Environment.GetEnvironmentVariable("TICKETSYSTEM_DB")
    ?? "Server=127.0.0.1;Port=3307;Database=ticketsystem;User ID=ticketsystem;Password=ticketsystem";
var graph = Environment.GetEnvironmentVariable("MICROSOFT_GRAPH") ?? "https://localhost:5091";
db.Ticket.ConnectionString = ticketDb;
int Insert(string sql, string value)
{
    using var connection = new MySqlConnection(ticketDb);
    connection.Open();
    using var command = new MySqlCommand(sql + "; SELECT LAST_INSERT_ID()", connection);
    command.Parameters.AddWithValue("@V", value);
    return Convert.ToInt32(command.ExecuteScalar());
}

// Settings: saved encrypted in settings.dat and loaded from there.
var folder = Directory.CreateTempSubdirectory("BasicExample").FullName;
PublicSettings.Initialize(folder, false);
PublicSettings.Instance.Allgemein.TicketNr = "T{Jahr}-{Nummer}x5";
PublicSettings.Instance.Office365API.tenantId = "tenant-local";
PublicSettings.Instance.Office365API.clientId = "client-local";
PublicSettings.Instance.Office365API.clientSecret = "secret-local";
PublicSettings.Instance.Office365API.authorityHost = graph;
PublicSettings.Instance.Office365API.graphBaseUrl = graph + "/v1.0";
PublicSettings.Instance.SaveSettings();
PublicSettings.Initialize(folder, false);
Console.WriteLine($"Settings from settings.dat: ticket number template {PublicSettings.Instance.Allgemein.TicketNr}");

// Input: a staff member with a mailbox, a ticket.
string mail = $"erika{DateTime.Now.Ticks}@example.com";
int mitarbeiter = Insert("Insert Into mitarbeiter (Vorname,Name,Art,E_Mail) VALUES ('Erika','Muster',0,@V)", mail);
int ticket = Insert("Insert Into ticket (Bezeichnung) VALUES (@V)", "Drucker druckt nicht");

// Rights and ticket number.
var rechteCode = new cl_RechteCode();
var rechte = rechteCode.DefaultRechte(true);
rechte[1].Erlaubt = false;
rechteCode.SaveRechteFromMitarbeiter(mitarbeiter, rechte);
Console.WriteLine($"Right '{rechte[1].Name}': {cl_RechteCode.RechtFür(rechte[1].Name, rechteCode.GetRechteFromMitarbeiter(mitarbeiter))}");
Console.WriteLine($"Ticket number: {await new TicketNumberManager().CreateTicketNumberAsync(ticket)}");

// Scheduling v1: an appointment of the staff member, loaded, changed, deleted.
var v1 = new SchedulingHelper();
var start = DateTime.Today.AddDays(1).AddHours(9);
var termin = new CustomAppointment { Subject = "Wartung", StartDate = start, EndDate = start.AddHours(1), AllDay = false, ResourceID = mitarbeiter };
await v1.SaveAppointmentAsync(termin);
await v1.UpdateAppointmentAsync(termin.ID, new CustomAppointment { Location = "Berlin" });
var geladen = (await v1.LoadAppointmentsAsync(start, start, [mitarbeiter])).Single();
Console.WriteLine($"v1: {geladen.Subject} in {geladen.Location}; deleted: {await v1.DeleteAppointmentAsync(termin.ID)}, again: {await v1.DeleteAppointmentAsync(termin.ID)}");
Console.WriteLine($"v1: {(await v1.LoadResources(true)).Count} resources, {(await v1.LoadStatuses()).Count} statuses");

// Scheduling v2: a weekly appointment with an attendee, organized by the staff member.
await new SchedulingHelperV2().SaveAppointmentAsync(new CalendarAppointment
{
    Subject = "Jour fixe", Organizer = mail, StartDate = start, EndDate = start.AddHours(1),
    RecurrencePattern = new RecurrencePattern { PatternType = "Weekly", Recurrence_interval = 1, DaysOfWeek = "Monday" },
    Attendees = [new Attendee { Email = "max@example.com", Name = "Max" }],
});
foreach (var a in await new DatabaseScheduler().GetEmployeeAppointmentsAsync(mitarbeiter, start.AddDays(-1), start.AddDays(1)))
    Console.WriteLine($"v2: {a.Subject}, every {a.RecurrencePattern.Recurrence_interval} week(s), with {a.Attendees[0].Name}");

// Office 365: events in the staff member's mailbox of the stand-in, synced into the appointments.
using var standIn = new HttpClient { BaseAddress = new Uri(graph) };
var zeit = DateTime.UtcNow.Date.AddDays(2).AddHours(9);
var ereignis = await (await standIn.PostAsJsonAsync($"/test/graph/users/{mail}/events", new
{
    subject = "Kundentermin", start = new { dateTime = zeit.ToString("s"), timeZone = "UTC" }, end = new { dateTime = zeit.AddHours(1).ToString("s"), timeZone = "UTC" },
})).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<System.Text.Json.Nodes.JsonObject>();
var office365 = new SchedulingOffice365Helper();
await office365.CheckAccessOffice365UserScheduler(mitarbeiter);
await office365.SyncOutlookCalendarEventsAsync(mitarbeiter);
await standIn.PostAsJsonAsync($"/test/graph/users/{mail}/events/{ereignis["id"]}", new { subject = "Kundentermin verschoben" });
await office365.SyncOutlookCalendarEventsAsync(mitarbeiter);
foreach (var a in (await new DatabaseScheduler().GetEmployeeAppointmentsAsync(mitarbeiter, zeit.AddDays(-1), zeit.AddDays(1))).Where(a => a.Outlook365EventId != null))
    Console.WriteLine($"Office 365: {a.Subject} at {a.StartDate:g}");

// Licence calls: the maker's native licence library is not part of this repository.
try
{
    using var licence = LicenseManager.Create();
}
catch (DllNotFoundException e)
{
    Console.WriteLine($"Licence library: {e.Message.Split('.')[0]}");
}
