/*
 * Every 60 seconds, starting at once, this service finds worksteps with automatic reminders whose
 * reminder time falls within the next ten minutes and pushes a notification to the distinct
 * employees linked to each. Each tick resolves ISQL and Notification from its own DI scope, and
 * getUserIds opens a further scope for its query. messageSentDic persists across ticks, so a
 * workstep that was just notified is not notified again on the following ticks while it stays in
 * the window. StopAsync only pauses the timer, and DisposeAsync releases it.
 */
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using System.Data;
using System.Data.SqlClient;
using OneSignal;
namespace Services.HostedServices
{
    public class AutomatedReminderService : IHostedService, IAsyncDisposable
    {
        private Timer _timer;
        private readonly IServiceScopeFactory scopeFactory;
        /// <summary>
        /// Maps a workstep ID to the number of later ticks on which it was skipped since its
        /// notification was sent.
        /// </summary>
        private Dictionary<int, int> messageSentDic = new Dictionary<int, int>();

        public ILogger<AutomatedReminderService> Logger { get; }

        public AutomatedReminderService(IServiceScopeFactory scopeFactory, ILogger<AutomatedReminderService> logger)
        {
            this.scopeFactory = scopeFactory;
            this.Logger = logger;
        }

        public async ValueTask DisposeAsync()
        {
            if (_timer is null) return;
            await _timer.DisposeAsync();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // A due time of zero runs the first tick immediately, and later ticks follow every 60
            // seconds.
            _timer = new Timer(Callback, null, TimeSpan.Zero, TimeSpan.FromSeconds(60));
            return Task.CompletedTask;
        }


        public Task StopAsync(CancellationToken cancellationToken)
        {
            if (_timer is null) return Task.CompletedTask;

            // Setting both times to Infinite stops further ticks but keeps the timer, which
            // DisposeAsync still disposes.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            return Task.CompletedTask;
        }

        private async void Callback(object? state)
        {
            // An exception of a tick is caught here: thrown out of this async void method it
            // would end the process.
            try
            {
                // The window runs from the current local time to ten minutes ahead.
                List<SqlParameter> @params = new()
                {
                    new SqlParameter("@startTime", DateTime.Now),
                    new SqlParameter("@endTime", DateTime.Now.AddMinutes(10)),
                };
                await using var scope = scopeFactory.CreateAsyncScope();
                QueryResponse<DataTable> response = await scope.ServiceProvider.GetRequiredService<ISQL>().Select("select ts.ID as WorkstepId, ts.Erinnerung, t.Bezeichnung, t.ID as TicketId from tickets ts JOIN ticket t on t.ID = ts.TICKETID where AutoErinnerung = 1 and Erinnerung BETWEEN @startTime and @endTime", @params);

                if(response.Success)
                {
                    foreach (DataRow r in response.Data.Rows)
                    {
                        int workstepId = r.DBValue<int>("WorkstepId", 0);
                        // Once notified, a workstep is skipped and its count is raised from 0 up
                        // to 9; the tick that finds 9 removes the entry without sending. After
                        // that, a later tick still inside the window would send again.
                        if (messageSentDic.ContainsKey(workstepId))
                        {
                            if (messageSentDic[workstepId] >= 9)
                              {
                                messageSentDic.Remove(workstepId);
                                continue;
                              }
                            messageSentDic[workstepId]++;
                            continue;
                        }
                        string message = $"Um {r.DBValue<DateTime>("Erinnerung").ToString("HH:mm")} Uhr fängt Ihr Termin für das Ticket \"{r.DBValue<string>("Bezeichnung")}\" an.";
                        Notification notification = scope.ServiceProvider.GetRequiredService<Notification>();
                    
                        // Recipients come from getUserIds, and the payload carries the workstep ID
                        // and the reminder time.
                        bool success = await notification.SendNotifications(message, headline:"Termin", to_users: await getUserIds(workstepId), new OneSignalAdditionalDataAppointmentChange() { workstepId = workstepId, time = r.DBValue<DateTime>("Erinnerung") });
                        // The entry is added only after sending. If sending throws, the rest of
                        // the tick's rows are abandoned in the catch, and those rows are retried
                        // on the next tick.
                        messageSentDic.Add(workstepId, 0);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, e.Message);
            }
        }

        /// <summary>
        /// Returns the distinct non-null employee IDs linked to the workstep, passing 0 as the
        /// DBValue fallback, or an empty array if the query fails.
        /// </summary>
        private async Task<int[]> getUserIds(int workstepId)
        {
            await using var scope = scopeFactory.CreateAsyncScope();

            var response = await scope.ServiceProvider.GetRequiredService<ISQL>().Select("select DISTINCT mitarbeiter from ticket_bearbeiter where tickets = @workstepid and mitarbeiter is not null ", new()
            {
                new SqlParameter("@workstepid", workstepId)
            });

            if (!response.Success)
            {
                return new int[0];
            }
            List<int> ret = new List<int>();

            foreach (DataRow r in response.Data.Rows)
            {
                ret.Add(r.DBValue<int>("mitarbeiter", 0));
            }

            return ret.ToArray();
        }

    }
}
