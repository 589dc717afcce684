/*
 * A hosted timer service that runs every two minutes. Each run selects unseen log entries from the
 * last two minutes for four kinds of ticket change and sends one push notification per log entry
 * to every staff member linked to it. StartAsync starts the timer, and each tick opens its own DI
 * scope to resolve ISQL and the Notification sender. The message text depends on the log
 * description. StopAsync halts the timer and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Models.Interfaces;
using System.Data.SqlClient;
using Models;
using Models.Response;
using System.Data;
using OneSignal;
using Models.Extentions;

namespace Services.Scheduler
{
    public class DesktopNotifications: IHostedService, IDisposable
    {
        private Timer? _timer = null;
        /// <summary>
        /// The service lives as long as the host, so ISQL and Notification are resolved from a
        /// fresh scope on each tick instead of being injected.
        /// </summary>
        private readonly IServiceScopeFactory scopeFactory;

        public ILogger<DesktopNotifications> Logger { get; }
        public IConfiguration Configuration { get; }

        private DateTime _lastRequestDate = DateTime.Now;
        private bool isMSSQL = true;

        // Injecting the dependency in the constructor
        public DesktopNotifications(ILogger<DesktopNotifications> logger, IConfiguration configuration, IServiceScopeFactory scopeFactory)
        {
            this.Logger = logger;
            this.Configuration = configuration;
            this.scopeFactory = scopeFactory;

            // Only the exact value "MSSQL" switches the query to the Convert-based comparisons.
            isMSSQL = Configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
        }

        /// <summary>
        /// A due time of zero makes the first run happen immediately, and the two-minute period
        /// matches the query's two-minute lookback.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken) {
            // Triggers LoadDesktopNotifications every two minutes after the application starts
            _timer = new Timer(LoadDesktopNotifications, null, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) {

            Logger.LogInformation("Desktop Benachrichtigungstimer hat gestoppt");

            // Stops further callbacks without releasing the timer; Dispose does that later.
            _timer.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        // IDisposable.Dispose implementation
        public void Dispose() {
            _timer.Dispose();
        }

        // Called by the timer to send desktop notifications for recent ticket changes.
        private async void LoadDesktopNotifications(Object state) {
            // The scope and everything resolved from it are disposed when the method returns,
            // after all sends have completed.
            await using var scope = scopeFactory.CreateAsyncScope();

            // Because the method is async void, an exception escaping it could not be observed by
            // the timer, so all failures are caught and logged here.
            try {

                var sql = scope.ServiceProvider.GetRequiredService<ISQL>();

                // Log_Mitarbeiter holds one row per staff member for each log entry, so a single
                // log entry yields several rows. On SQL Server the description is converted to
                // VARCHAR before the equality test, while MySQL compares the column directly.
                QueryResponse<DataTable> respTickets = await sql.Select(
                    "SELECT l.ID,lm.Mitarbeiter,l.TicketID,l.TicketsID,l.Beschreibung,t.Bezeichnung,l.Angemeldet,l.Datum"
                    + " FROM Log_Mitarbeiter lm"
                    + " JOIN Log l ON l.ID=lm.Log_ID"
                    + " JOIN ticket t ON t.id=l.TicketID"
                    + " WHERE l.Datum BETWEEN @fromDate and @toDate"
                    + " AND lm.Gesehen=0 AND l.TicketID IS NOT NULL AND "
                    + (isMSSQL ? "( Convert( VARCHAR , l.Beschreibung ) = 'Text bearbeitet'" +
                        " OR Convert(VARCHAR,l.Beschreibung)='Ticket Abgeschlossen'" +
                        " OR Convert(VARCHAR,l.Beschreibung)='Einstellungen geändert'" +
                        " OR Convert(VARCHAR,l.Beschreibung)='Bezeichnung geändert')" : 
                        "(l.Beschreibung='Text bearbeitet' OR l.Beschreibung='Ticket Abgeschlossen' OR l.Beschreibung='Einstellungen geändert' OR l.Beschreibung='Bezeichnung geändert')")
                    , new List<SqlParameter>() { new SqlParameter("@fromDate", DateTime.Now.AddMinutes(-2)), new SqlParameter("@toDate", DateTime.Now) }
                );
                // A failed query sends nothing and logs nothing.
                if(respTickets.Success)
                {
                    List<DesktopNotification> notifications = new List<DesktopNotification>();
                    // Numeric columns fall back to 0 when DBValue gets no value.
                    foreach(DataRow row in respTickets.Data.Rows)
                    {
                        notifications.Add(new DesktopNotification()
                        {
                            Id = row.DBValue("ID", 0),
                            UserId = row.DBValue("Mitarbeiter", 0),
                            TicketId = row.DBValue("TicketID", 0),
                            WorkstepId = row.DBValue("TicketsID", 0),
                            LogDescription = row.DBValue<string>("Beschreibung"),
                            TicketDescription = row.DBValue<string>("Bezeichnung"),
                            LogCreater = row.DBValue<string>("Angemeldet"),
                        });
                    }

                    // Rows are grouped by log ID, so log 42 with rows for staff 3 and 7 becomes
                    // one notification sent to users [3, 7].
                    var groupedNotifications = notifications
                        .GroupBy(n => n.Id);

                    foreach (var group in groupedNotifications)
                    {
                        var userIds = new List<int>();

                        foreach (var notification in group)
                        {
                            userIds.Add(notification.UserId);
                        }

                        // All rows in a group come from the same log and ticket rows, so the first
                        // row supplies the text and IDs for the whole group.
                        var firstNotification = group.First();
                        var onesignal = scope.ServiceProvider.GetRequiredService<Notification>();
                        // The extra data carries the ticket and workstep IDs so the receiver can
                        // identify the changed item.
                        await onesignal.SendNotifications(getDesktopNotificationText(firstNotification), "SYRINEX-Ticketsystem Desktop", userIds.ToArray(), new OneSignalAdditionalDataDesktopChange()
                        {
                            ticketId = firstNotification.TicketId,
                            workstepId = firstNotification.WorkstepId,
                        });
                    }
                }
                else
                {
                    // Keine Ticket-Änderungsnotiz vorhanden
                    return;
                }
            } catch(Exception e) {
                // Fehlerausgaben

                Logger.LogError(null, e.ToString());
                Logger.LogError(null, e.StackTrace);
            }
        }

        /// <summary>
        /// Builds the German message from the log description, e.g. "Ticket Abgeschlossen" yields
        /// the closed-ticket text. "Einstellungen geändert" has no case of its own and gets the
        /// generic default text.
        /// </summary>
        private string getDesktopNotificationText(DesktopNotification notification)
        {
            switch (notification.LogDescription)
            {
                case "Text bearbeitet":
                    return $"Ticketsystem Desktop: {notification.LogCreater} hat im Ticket \"{notification.TicketDescription}\" einen Eintrag geändert.";
                case "Ticket Abgeschlossen":
                    return $"Ticketsystem Desktop: {notification.LogCreater} hat das Ticket \"{notification.TicketDescription}\" abgeschlossen.";
                case "Bezeichnung geändert":
                    return $"Ticketsystem Desktop: {notification.LogCreater} hat die Bezeichnung eines Arbeitsschittes im Ticket \"{notification.TicketDescription}\" geändert.";
                default:
                    return $"Ticketsystem Desktop: {notification.LogCreater} hat etwas im Ticket \"{notification.TicketDescription}\" geändert.";

            }

        }
    }
}
