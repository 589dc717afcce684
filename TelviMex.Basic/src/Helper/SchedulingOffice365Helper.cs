/*
 * Mirrors users' Microsoft 365 calendar events into the local scheduling store through Microsoft
 * Graph. The constructor builds one app-only Graph client from the settings, and the Graph-calling
 * methods share it along with the two helper instances. A caller gets user ids from the database
 * and can then test access or run a sync for each id. The sync loads the user's mail address and
 * stored delta link, pages through the calendar-view delta, passes removed events to the delete
 * call and inserts or updates the rest. It then writes the newest delta link back on the user, and
 * a third method only prints events to the console.
 */
using TelviMex.Basic;
using TelviMex.Basic.DTO.Scheduling;
using TelviMex.Basic.Daten;
using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph.Models;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace TelviMex.Basic.Helper
{
    public class SchedulingOffice365Helper
    {
       
        /// <summary>
        /// Set once in the constructor and never replaced; its base URL comes from the settings, so
        /// every request goes to that configured endpoint.
        /// </summary>
        private readonly GraphServiceClient graphClient;
        /// <summary>
        /// Receives the lookup, insert, update and delete calls the sync makes for each event.
        /// </summary>
        SchedulingHelperV2 schedulingHelper = new SchedulingHelperV2();
        /// <summary>
        /// Supplies the user ids and the per-user mail address and delta link, and stores the
        /// updated link.
        /// </summary>
        DatabaseScheduler dbScheduler = new DatabaseScheduler();
        /// <summary>
        /// Reads the tenant, client id, secret, Graph base URL and authority host from the settings
        /// singleton; a missing or malformed URL setting makes a Uri constructor throw here, before
        /// any request is sent.
        /// </summary>
        public SchedulingOffice365Helper()
        {
            // Konfiguration laden
            var tenantId = PublicSettings.Instance.Office365API.tenantId;
            var clientId = PublicSettings.Instance.Office365API.clientId;
            var clientSecret = PublicSettings.Instance.Office365API.clientSecret;
            var graphBaseUrl = PublicSettings.Instance.Office365API.graphBaseUrl;

            // Scopes definieren
            var scopes = new[] { "https://graph.microsoft.com/.default" };

            // Erstellen der ClientSecretCredential; the authority is a setting, so no instance discovery
            var clientSecretCredential = new ClientSecretCredential(tenantId, clientId, clientSecret, new ClientSecretCredentialOptions
            {
                AuthorityHost = new Uri(PublicSettings.Instance.Office365API.authorityHost),
                DisableInstanceDiscovery = true
            });

            // Erstellen des GraphServiceClient; the token goes only to the Graph host of the settings
            this.graphClient = new GraphServiceClient(new Microsoft.Graph.Authentication.AzureIdentityAuthenticationProvider(
                clientSecretCredential, new[] { new Uri(graphBaseUrl).Host }, null, true, scopes), graphBaseUrl);

        }
        public event EventHandler<string> StatusUpdated;

        /// <summary>
        /// Passes the database result straight through without touching Graph.
        /// </summary>
        public async Task<IEnumerable<int>> GetUserIdsAsync()
        {
            return await dbScheduler.GetUserIDsWithMailAsync();

        }

        /// <summary>
        /// Sends the same calendar-view delta query as a first sync, over a short window, and
        /// follows every next-page link without reading the events, so it only shows whether Graph
        /// lets the app read this mailbox. Nothing is stored and no delta link is kept, and a
        /// refused request throws to the caller because there is no catch here.
        /// </summary>
        public async Task CheckAccessOffice365UserScheduler(int userID)
        {
            var user = await dbScheduler.LoadUser4Office365Async(userID);
            // A missing user and an empty address end the call the same way: with one console line
            // and no exception.
            if(user == null || String.IsNullOrEmpty(user.E_Mail))
            {
                Console.WriteLine("E-Mail des Users leer!");
                return;
            }
            var delta = await graphClient.Users[user.E_Mail].CalendarView.Delta
             .GetAsDeltaGetResponseAsync((requestConfiguration) =>
             {
                 // Start and end are sent as ISO 8601 round-trip strings in UTC, for a window from
                 // one month ago to two days ahead.
                 requestConfiguration.QueryParameters.StartDateTime = DateTime.UtcNow.AddMonths(-1).ToString("o");
                 requestConfiguration.QueryParameters.EndDateTime = DateTime.UtcNow.AddDays(2).ToString("o");
             });
            // A page is fetched only if the previous one carried a next link; the last page has
            // none, which sets delta to null and ends the loop.
            while (delta != null)
            {
                delta = delta.OdataNextLink != null
                    ? await graphClient.Users[user.E_Mail].CalendarView.Delta.WithUrl(delta.OdataNextLink).GetAsDeltaGetResponseAsync()
                    : null;
            }

        }

        /// <summary>
        /// Brings one user's Outlook calendar into the local store. Without a stored delta link it
        /// starts a new delta query covering one month back to two years ahead; with one, it asks
        /// Graph only for changes since that link. Pages are handled in order, and the newest link
        /// is saved at the end.
        /// </summary>
        public async Task SyncOutlookCalendarEventsAsync(int userID)
        {
            var user = await dbScheduler.LoadUser4Office365Async(userID);
            if (user == null || String.IsNullOrEmpty(user.E_Mail))
            {
                Console.WriteLine("E-Mail des Users leer!");
                return;
            }
            // An empty value selects the full initial query below; a stored value is a complete
            // URL that is used as is.
            String lastDelta = user.Office365OdataDeltaLink;
            try
            {
                // Nutzen des Delta-Links zur Abfrage der Änderungen
                var delta = !string.IsNullOrEmpty(lastDelta)
                    ? await graphClient.Users[user.E_Mail].CalendarView.Delta.WithUrl(lastDelta).GetAsDeltaGetResponseAsync()
                    :  await graphClient.Users[user.E_Mail].CalendarView.Delta
                        .GetAsDeltaGetResponseAsync((requestConfiguration) =>
                        {
                            requestConfiguration.QueryParameters.StartDateTime = DateTime.UtcNow.AddMonths(-1).ToString("o");
                            requestConfiguration.QueryParameters.EndDateTime = DateTime.UtcNow.AddYears(2).ToString("o");
                        });

                while (delta != null)
                {
                    // The delta link comes with the last page.
                    lastDelta = delta.OdataDeltaLink ?? lastDelta;
                    foreach (var eventItem in delta.Value)
                    {
                        // Graph flags deleted items with an @removed entry in the additional data
                        // instead of a full event, so only the id is used.
                        if (eventItem.AdditionalData.ContainsKey("@removed"))
                        {
                            // Verwaister Termin; löschen
                            await schedulingHelper.Office365AppointmentDeleteAsync(eventItem.Id);
                        }
                        else
                        {
                            // Items without a start or an end cannot fill the appointment dates,
                            // so they are skipped without being stored or deleted.
                            if(eventItem.Start == null || eventItem.End == null)
                            {
                                continue;
                            }
                            // Start and end strings are parsed with the current culture and keep
                            // the clock time Graph sent, with no zone attached; the created and
                            // modified stamps are converted to local time. Absent flags become
                            // false, a missing reminder becomes 0 and missing stamps become
                            // DateTime.MinValue.
                            var calendarAppointment = new CalendarAppointment
                            {
                                Subject = eventItem.Subject,
                                StartDate = DateTime.Parse(eventItem.Start.DateTime),
                                EndDate = DateTime.Parse(eventItem.End.DateTime),
                                Location = eventItem.Location?.DisplayName,
                                Outlook365EventId = eventItem.Id,
                                Outlook365SeriesMasterId = eventItem.SeriesMasterId,
                                ICalUId = eventItem.ICalUId,
                                IsAllDay = eventItem.IsAllDay ?? false,
                                Body = eventItem.Body?.Content,
                                Importance = eventItem.Importance?.ToString(),
                                ShowAs = eventItem.ShowAs?.ToString(),
                                Organizer = eventItem.Organizer?.EmailAddress?.Address,
                                IsOnlineMeeting = eventItem.IsOnlineMeeting ?? false,
                                OnlineMeetingUrl = eventItem.OnlineMeetingUrl,
                                ReminderMinutesBeforeStart = eventItem.ReminderMinutesBeforeStart ?? 0,
                                CreatedDateTime = eventItem.CreatedDateTime?.LocalDateTime ?? DateTime.MinValue,
                                LastModifiedDateTime = eventItem.LastModifiedDateTime?.LocalDateTime ?? DateTime.MinValue,
                                HasAttachments = eventItem.HasAttachments ?? false,
                                IsCancelled = eventItem.IsCancelled ?? false,
                              };
                            // On a recurring item the dates are overwritten with the range start
                            // and, if set, the range end, each at midnight, so the stored span
                            // covers the series rather than one occurrence and loses the time of
                            // day.
                            if (eventItem.Recurrence != null)
                            {
                                // A missing interval is stored as 0; weekdays are joined into one
                                // comma-separated string, so Monday and Wednesday become
                                // Monday,Wednesday.
                                calendarAppointment.RecurrencePattern = new TelviMex.Basic.DTO.Scheduling.RecurrencePattern
                                {
                                    PatternType = eventItem.Recurrence.Pattern.Type.ToString(),
                                    Recurrence_interval = eventItem.Recurrence.Pattern.Interval ?? 0,
                                    DaysOfWeek = eventItem.Recurrence.Pattern.DaysOfWeek != null 
                                     ? string.Join(",", eventItem.Recurrence.Pattern.DaysOfWeek)
                                     : null,
                                    DayOfMonth = eventItem.Recurrence.Pattern.DayOfMonth,
                                    Month = eventItem.Recurrence.Pattern.Month,
                                    NumberOfOccurrences = eventItem.Recurrence.Range.NumberOfOccurrences
                                  };
                                if (eventItem.Recurrence?.Range?.StartDate.HasValue == true)
                                {
                                    calendarAppointment.StartDate = new DateTime(
                                        eventItem.Recurrence.Range.StartDate.Value.Year,
                                        eventItem.Recurrence.Range.StartDate.Value.Month,
                                        eventItem.Recurrence.Range.StartDate.Value.Day);
                                }
                                if (eventItem.Recurrence?.Range?.EndDate.HasValue == true)
                                {
                                    calendarAppointment.EndDate = new DateTime(
                                        eventItem.Recurrence.Range.EndDate.Value.Year,
                                        eventItem.Recurrence.Range.EndDate.Value.Month,
                                        eventItem.Recurrence.Range.EndDate.Value.Day);
                                }
                            }
                            // When the list is null or empty, Attendees is not set here.
                            if(eventItem.Attendees != null && eventItem.Attendees.Any())
                            {
                                calendarAppointment.Attendees = eventItem.Attendees.Select(attendee => new TelviMex.Basic.DTO.Scheduling.Attendee
                                {
                                    Email = attendee.EmailAddress.Address,
                                    Name = attendee.EmailAddress.Name,
                                    ResponseStatus = attendee.Status?.Response.ToString()
                                }).ToList();
                            }

                            
                            // Matching uses the Graph event id. A positive result is taken as the
                            // local id of an existing row and leads to an update; anything else
                            // leads to an insert.
                            int existsID = await schedulingHelper.Office365AppointmentExistsAsync(calendarAppointment.Outlook365EventId);
                            if (existsID > 0)
                            {
                                await schedulingHelper.UpdateAppointmentAsync(existsID, calendarAppointment);
                            }
                            else
                            {
                                // The save call takes a list, so the single appointment is wrapped
                                // in one.
                                await schedulingHelper.SaveAppointmentsAsync(new List<CalendarAppointment> { calendarAppointment });
                            }
                        }
                        
                    }

                    // Zum nächsten Batch von Änderungen gehen
                    delta = delta.OdataNextLink != null
                        ? await graphClient.Users[user.E_Mail].CalendarView.Delta.WithUrl(delta.OdataNextLink).GetAsDeltaGetResponseAsync()
                        : null;
                }

                // Wenn kein weiterer Änderungsteil vorhanden ist, bekommen wir den aktuellen Delta-Link
                delta = delta?.OdataNextLink != null
                    ? await graphClient.Users[user.E_Mail].CalendarView.Delta.WithUrl(delta.OdataNextLink).GetAsDeltaGetResponseAsync()
                    : null;
                // The link is written only after every page has been handled. If an exception
                // stops the loop earlier, the stored link stays as it was and the next run asks
                // for the same changes again.
                if (!String.IsNullOrEmpty(lastDelta))
                {
                    user.Office365OdataDeltaLink = lastDelta;
                   await  dbScheduler.SaveUserOffie365Async(user);
                }
                lastDelta = null;

            }
            catch (Exception ex)
            {
                // Any failure, whether from Graph or the database, ends the sync with one console
                // line, and the caller sees a normal completion.
                Console.WriteLine($"Fehler bei der Synchronisation der Kalenderereignisse: {ex.Message}");
            }
        }
        /// <summary>
        /// Console diagnostic that takes a Graph user id or address. It prints every event of the
        /// user's default calendar page by page, then runs a calendar-view delta over seven days
        /// either side of now and walks its pages without printing. Finally it calls the resulting
        /// delta link once more and prints what changed in between.
        /// </summary>
        public async Task GetCalendarEventsAsync(string userId)
        {
            try
            {
                // Abrufen von Kalenderereignissen für den Benutzer
                var events = await graphClient.Users[userId].Calendar.Events
                    .GetAsync();


                // Counts the printed events across all pages; the total is neither returned nor
                // printed.
                int count = 0;
                // Die Ereignisse entsprechend verarbeiten
                while (events != null)
                {
                    foreach (var eventItem in events.Value)
                    {
                        Console.WriteLine($"Event: {eventItem.Subject}");
                        Console.WriteLine($"Organizer: {eventItem.Organizer.EmailAddress.Name}");
                        Console.WriteLine($"Start: {eventItem.Start.DateTime}");
                        Console.WriteLine($"End: {eventItem.End.DateTime}");
                        count++;
                    }
                    if (events.OdataNextLink != null)
                    {
                        events = await graphClient.Users[userId].Calendar.Events.WithUrl(events.OdataNextLink).GetAsync();
                    }//if no NextLink we have all events
                    else
                    {
                        events = null;
                    }
                }


                var delta = await graphClient.Users[userId].CalendarView.Delta
                .GetAsDeltaGetResponseAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.StartDateTime = DateTime.UtcNow.AddDays(-7).ToString("o");
                    requestConfiguration.QueryParameters.EndDateTime = DateTime.UtcNow.AddDays(7).ToString("o");
                });

                // Die Ereignisse entsprechend verarbeiten
                while (delta != null)
                {


                    foreach (var eventItem in delta.Value)
                    {
                    }
                    if (delta.AdditionalData.ContainsKey("@odata.deltaLink"))
                    {
                        var deltaLink = delta.AdditionalData["@odata.deltaLink"].ToString();
                    }
                    // Leaving by break instead of fetching again keeps delta on the last page,
                    // whose delta link the follow-up request after the loop needs.
                    if (delta.OdataNextLink == null)
                    {
                        break;
                    }
                    delta = await graphClient.Users[userId].CalendarView.Delta.WithUrl(delta.OdataNextLink).GetAsDeltaGetResponseAsync();
                }
                // Die Ereignisse entsprechend verarbeiten
                delta = await graphClient.Users[userId].CalendarView.Delta.WithUrl(delta.OdataDeltaLink).GetAsDeltaGetResponseAsync();

                // This round returns only the changes since the first delta pass finished, so it
                // is empty when nothing was edited in the meantime.
                foreach (var eventItem in delta.Value)
                {
                    Console.WriteLine($"Event: {eventItem.Subject}");
                    Console.WriteLine($"Organizer: {eventItem.Organizer.EmailAddress.Name}");
                    Console.WriteLine($"Start: {eventItem.Start.DateTime}");
                    Console.WriteLine($"End: {eventItem.End.DateTime}");
                }
                if (delta.AdditionalData.ContainsKey("@odata.deltaLink"))
                {
                    var deltaLink = delta.AdditionalData["@odata.deltaLink"].ToString();
                }

            }
            catch (Exception ex)
            {
                // Only the message is printed; the exception is not rethrown.
                Console.WriteLine(ex.Message);
            }
        }

    }
}
