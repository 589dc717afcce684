using System.Data;
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Address;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using Models.Super;
using Models.User;
using OneSignal;
using TelviMex.Basic.Logic.Ticket;

namespace Services
{
    /// <summary>
    /// Reads and writes tickets (table ticket), their worksteps (table tickets) with texts,
    /// tasks, times and editors for the ticket endpoints, and the customer's view of them.
    /// </summary>
    public class TicketManager
    {
        public ISQL Sql { get; }
        public Helper Helper { get; }
        public TicketSaveManager TicketSaveManager { get; }
        public TicketNumberManager TicketNumberManager { get; }
        public CustomerLoginService CustomerLoginService { get; }
        public Notification Notification { get; }
        public Mail Mail { get; }

        private readonly bool isMSSQL;

        public TicketManager(ISQL sql, Helper helper, TicketSaveManager ticketSaveManager, TicketNumberManager ticketNumberManager, CustomerLoginService customerLoginService, Notification notification, Mail mail, IConfiguration configuration)
        {
            Sql = sql;
            Helper = helper;
            TicketSaveManager = ticketSaveManager;
            TicketNumberManager = ticketNumberManager;
            CustomerLoginService = customerLoginService;
            Notification = notification;
            Mail = mail;
            // Any other value, or a missing setting, counts as not MSSQL, so flag reads flags as
            // short.
            isMSSQL = configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
        }

        /// <summary>
        /// Flags are bit columns on MSSQL and small integers on MySQL.
        /// </summary>
        private bool flag(DataRow row, string column)
        {
            // Off MSSQL only exactly 1 is true.
            return isMSSQL ? row.DBValue<bool>(column) : row.DBValue<short>(column) == 1;
        }

        /// <summary>
        /// NULLIF turns an empty Firma1 into null, so Kunde falls back to Suchbegriff, as it does
        /// for a null Firma1. Here ts is ticket_status, joined for the state filters. The trailing
        /// space lets callers append where, join and order clauses directly.
        /// </summary>
        private const string ticketSelect = "select t.ID, t.TicketNr, t.Bezeichnung, t.Datum, t.LastUpdate, t.Prioritaet, t.Status_ID, t.Abgeschlossen, t.OnlineFreigabe, t.Adresse, coalesce(NULLIF(a.Firma1, ''), a.Suchbegriff) as Kunde from ticket t left join adressen a on a.ID = t.Adresse left join ticket_status ts on ts.ID = t.Status_ID ";

        private TicketBase readTicket(DataRow row, TicketBase ticket)
        {
            ticket.Id = row.DBValue<int>("ID");
            ticket.TicketNr = row.DBValue<string>("TicketNr");
            ticket.Description = row.DBValue<string>("Bezeichnung");
            ticket.Date = row.DBValue<DateTime>("Datum");
            ticket.LastUpdate = row.DBValue<DateTime>("LastUpdate");
            ticket.Priority = row.DBValue<string>("Prioritaet");
            ticket.StateId = row.DBValue<int>("Status_ID");
            ticket.Closed = flag(row, "Abgeschlossen");
            ticket.OnlineRelease = flag(row, "OnlineFreigabe");
            ticket.AddressId = row.DBValue<int>("Adresse");
            ticket.Customer = row.DBValue<string>("Kunde");
            return ticket;
        }

        /// <summary>
        /// The tickets the user may see. state: open (neither the ticket nor its state closed, not
        /// waiting for a reply), wait (state waits for a reply), finish (closed), else all. filter
        /// my keeps the tickets where the user or one of the user's groups edits a workstep, as
        /// editor or observer (observerFilter). sorted groups the page by the last update: today,
        /// yesterday, within a week and older.
        /// </summary>
        public async Task<QueryResponse<object>> getTicketsByUserID(string state, string searchText, string filter, int limit, int offset, bool sorted, int addressId, string sortfilter, string observerFilter)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@userId", Helper.getIdFromJWT()),
                new SqlParameter("@addressId", addressId),
                new SqlParameter("@search", searchText ?? ""),
                new SqlParameter("@searchLike", $"%{searchText}%"),
                new SqlParameter("@offset", offset),
                new SqlParameter("@limit", limit),
            };

            // Tickets hidden by deleteSingleTicket drop out here.
            string where = "where t.Sichtbar = 1 ";
            if (addressId > 0)
            {
                // Checked first so that an unknown address gives notFound rather than an empty
                // list.
                QueryResponse<DataTable> address = await Sql.Select("select ID from adressen where ID = @addressId", paramList);
                if (!address.Success)
                {
                    return new QueryResponse<object>(false, ResponseType.error, address.Message);
                }
                if (address.Data.Rows.Count == 0)
                {
                    return new QueryResponse<object>(false, ResponseType.notFound, "Die angegebene Adresse existiert nicht.");
                }
                where += "and t.Adresse = @addressId ";
            }

            // Cases 1 to 3 are open, wait and finish, and any other id adds no condition. COALESCE
            // counts a null flag as 0. A ticket without a state has all ts columns null through
            // the left join, so it is open, never waiting, and finished only when its own flag is
            // 1.
            switch (Helper.getStatusIdByText(state))
            {
                case 1:
                    where += "and COALESCE(t.Abgeschlossen, 0) <> 1 and COALESCE(ts.Abgeschlossen, 0) <> 1 and COALESCE(ts.Rueckmeldung, 0) <> 1 ";
                    break;
                case 2:
                    where += "and COALESCE(t.Abgeschlossen, 0) <> 1 and COALESCE(ts.Abgeschlossen, 0) <> 1 and ts.Rueckmeldung = 1 ";
                    break;
                case 3:
                    where += "and (t.Abgeschlossen = 1 or ts.Abgeschlossen = 1) ";
                    break;
            }

            // This matches the user's own rows and the rows of any group the user belongs to.
            // observerFilter only picks one of three fixed fragments. Anything but "editor" or
            // "observer" keeps both kinds, and "editor" counts a null Beobachter as editor.
            if (filter == "my")
            {
                string observerSQL = observerFilter switch
                {
                    "editor" => "and COALESCE(tb.Beobachter, 0) <> 1 ",
                    "observer" => "and tb.Beobachter = 1 ",
                    _ => ""
                };
                where += $"and t.ID in (select tb.Ticket from ticket_bearbeiter tb where (tb.Mitarbeiter = @userId or tb.Gruppe in (select Gruppe from gruppen_mitarbeiter where Mitarbeiter = @userId)) {observerSQL}) ";
            }

            // Matches the exact ticket number or a description containing the text. With no text,
            // @search and @searchLike stay unused.
            if (!string.IsNullOrEmpty(searchText))
            {
                where += "and (t.TicketNr = @search or t.Bezeichnung like @searchLike) ";
            }

            // Any value other than "oldest" sorts newest first. ID breaks ties so that pages do
            // not overlap when LastUpdate is equal.
            string order = sortfilter == "oldest" ? "order by t.LastUpdate asc, t.ID asc " : "order by t.LastUpdate desc, t.ID desc ";
            // A limit of 0 or below returns every row and ignores offset.
            string page = limit > 0 ? "OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY" : "";

            QueryResponse<DataTable> result = await Sql.Select(ticketSelect + where + order + page, paramList);
            if (!result.Success)
            {
                return new QueryResponse<object>(false, ResponseType.error, result.Message);
            }

            List<TicketBase> tickets = result.Data.Rows.Cast<DataRow>().Select(row => readTicket(row, new TicketBase())).ToList();
            if (!sorted)
            {
                return new QueryResponse<object>(ResponseType.success, tickets.ToArray());
            }

            // The buckets are half-open ranges counted from local midnight. With Today at 00:00 of
            // day 10, an update on day 9 at 23:59 is yesterday, one on day 3 at 00:00 is week and
            // one on day 2 at 23:59 is older. A LastUpdate later than now still counts as today.
            // Only the fetched page is grouped, and each bucket keeps the SQL order.
            DateTime today = DateTime.Today;
            return new QueryResponse<object>(ResponseType.success, new Dictionary<string, TicketBase[]>
            {
                ["today"] = tickets.Where(t => t.LastUpdate >= today).ToArray(),
                ["yesterday"] = tickets.Where(t => t.LastUpdate >= today.AddDays(-1) && t.LastUpdate < today).ToArray(),
                ["week"] = tickets.Where(t => t.LastUpdate >= today.AddDays(-7) && t.LastUpdate < today.AddDays(-1)).ToArray(),
                ["older"] = tickets.Where(t => t.LastUpdate < today.AddDays(-7)).ToArray(),
            });
        }

        public async Task<QueryResponse<Models.Ticket>> getTicketById(int ticketId)
        {
            QueryResponse<DataTable> result = await Sql.Select(ticketSelect + "where t.ID = @ticketId and t.Sichtbar = 1", new List<SqlParameter> { new SqlParameter("@ticketId", ticketId) });
            if (!result.Success)
            {
                return new QueryResponse<Models.Ticket>(false, ResponseType.error, result.Message);
            }
            if (result.Data.Rows.Count == 0)
            {
                return new QueryResponse<Models.Ticket>(false, ResponseType.notFound, "Das angegebene Ticket existiert nicht.");
            }

            // The cast holds because readTicket returns the Models.Ticket passed in.
            Models.Ticket ticket = (Models.Ticket)readTicket(result.Data.Rows[0], new Models.Ticket());
            QueryResponse<DataTable> address = await Sql.Select("select ID, Nummer, Suchbegriff, Fremd_ID, EMail from adressen where ID = @addressId", new List<SqlParameter> { new SqlParameter("@addressId", ticket.AddressId) });
            // A failed or missing address leaves Address unset without failing the call.
            if (address.Success && address.Data.Rows.Count == 1)
            {
                ticket.Address = readAddress(address.Data.Rows[0]);
            }

            // Unlike the address, a failed workstep load fails the whole call.
            QueryResponse<WorkStepBase[]> worksteps = await getAllWorkSteps(ticketId);
            if (!worksteps.Success)
            {
                return new QueryResponse<Models.Ticket>(false, ResponseType.error, worksteps.Message);
            }
            ticket.Worksteps = worksteps.Data;
            return new QueryResponse<Models.Ticket>(ResponseType.success, ticket);
        }

        private static AddressBase readAddress(DataRow row)
        {
            return new AddressBase(row.DBValue<int>("ID"), row.DBValue<string>("Nummer"), row.DBValue<string>("Suchbegriff"), row.DBValue<int>("Fremd_ID"), row.DBValue<string>("EMail"));
        }

        /// <summary>
        /// Creates the ticket with its first workstep in the first state (by Sort), its editors
        /// (the creator when none are given) and the first text, then gives it its number.
        /// </summary>
        public async Task<QueryResponse<TicketBase>> createNewTicket(NewTicket newTicket)
        {
            int employeeId = Helper.getIdFromJWT();
            // With no employees and no groups, the creator alone edits the first workstep.
            // Otherwise the given employees are used, and none when only groups are sent:
            // Employees null and Groups [4] give employees [] and groups [4].
            int[] employees = (newTicket.Employees?.Length ?? 0) + (newTicket.Groups?.Length ?? 0) == 0 ? new[] { employeeId } : newTicket.Employees ?? new int[0];
            return await insertTicket(newTicket, employeeId, newTicket.ContactPersonId, false, employees, newTicket.Groups ?? new int[0]);
        }

        /// <summary>
        /// employeeId is an object so that the customer path can pass DBNull.Value. It fills
        /// Mitarbeiter and Ersteller of the ticket and Mitarbeiter of the first text.
        /// </summary>
        private async Task<QueryResponse<TicketBase>> insertTicket(NewTicket newTicket, object employeeId, int contactPersonId, bool onlineRelease, int[] employees, int[] groups)
        {
            if (string.IsNullOrEmpty(newTicket.Description))
            {
                return new QueryResponse<TicketBase>(false, ResponseType.BadRequest, "Bitte geben Sie eine Bezeichnung an.");
            }

            // Deleted states are skipped, and the lowest Sort (then ID) becomes the start state.
            // With no state at all, Status_ID stays null.
            QueryResponse<DataTable> states = await Sql.Select("select ID from ticket_status where COALESCE(Geloescht, 0) = 0 order by Sort, ID", new List<SqlParameter>());
            if (!states.Success)
            {
                return new QueryResponse<TicketBase>(false, ResponseType.error, states.Message);
            }

            // One timestamp serves Datum, LDatum, LastUpdate and the first text.
            DateTime now = DateTime.Now;
            // An address id of 0 or below is stored as null.
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@date", now),
                new SqlParameter("@addressId", newTicket.AddressId > 0 ? newTicket.AddressId : DBNull.Value),
                new SqlParameter("@employeeId", employeeId),
                new SqlParameter("@description", newTicket.Description),
                new SqlParameter("@stateId", states.Data.Rows.Count > 0 ? states.Data.Rows[0].DBValue<int>("ID") : DBNull.Value),
                new SqlParameter("@priority", Helper.getPriorityText(newTicket.Priority)),
                new SqlParameter("@onlineRelease", onlineRelease ? 1 : 0),
            };
            // TicketNr is not written here. CreateTicketNumberAsync sets it after the workstep and
            // the text exist.
            int ticketId = await Sql.Insert("insert into ticket (Datum, LDatum, LastUpdate, Adresse, Mitarbeiter, Ersteller, Bezeichnung, Art, Sichtbar, Abgeschlossen, Status_ID, Prioritaet, OnlineFreigabe) values (@date, @date, @date, @addressId, @employeeId, @employeeId, @description, 7, 1, 0, @stateId, @priority, @onlineRelease)", paramList);
            if (ticketId == -1)
            {
                return new QueryResponse<TicketBase>(false, ResponseType.error, "Beim Anlegen des Tickets ist leider ein Fehler aufgetreten.");
            }

            QueryResponse<WorkStepBase> workstep = await createNewWorkstep(new Workstep
            {
                TicketId = ticketId,
                Description = newTicket.Description,
                ArtId = newTicket.ArtId,
                ContactArtId = newTicket.ContactArtId,
                ContactPersonId = contactPersonId,
                Employees = employees.Select(id => new EmployeeGroupTicket { Id = id, IsEmployee = true })
                    .Concat(groups.Select(id => new EmployeeGroupTicket { Id = id })).ToList(),
            });
            if (!workstep.Success)
            {
                return new QueryResponse<TicketBase>(false, ResponseType.error, workstep.Message);
            }

            if (!string.IsNullOrEmpty(newTicket.HtmlText) || !string.IsNullOrEmpty(newTicket.PlainText))
            {
                // These are added to the same list, so the text insert reuses @date and
                // @employeeId from the ticket insert.
                paramList.Add(new SqlParameter("@ticketId", ticketId));
                paramList.Add(new SqlParameter("@workstepId", workstep.Data.Id));
                paramList.Add(new SqlParameter("@plainText", newTicket.PlainText ?? ""));
                // ?? falls back only on null, so an empty HtmlText is stored as empty even when
                // PlainText is set.
                paramList.Add(new SqlParameter("@content", newTicket.HtmlText ?? newTicket.PlainText));
                if (await Sql.Insert("insert into TicketTexteHTML (TicketID, TicketsID, Mitarbeiter, Datum, PlainText, HTMLText, Mail) values (@ticketId, @workstepId, @employeeId, @date, @plainText, @content, 0)", paramList) == -1)
                {
                    return new QueryResponse<TicketBase>(false, ResponseType.error, "Beim Speichern des Textes ist leider ein Fehler aufgetreten.");
                }
            }

            // The reload below reads back the number set here.
            await TicketNumberManager.CreateTicketNumberAsync(ticketId);

            // Reloaded so that the response has the number, Kunde, address and worksteps as the
            // readers build them.
            QueryResponse<Models.Ticket> ticket = await getTicketById(ticketId);
            if (!ticket.Success)
            {
                return new QueryResponse<TicketBase>(false, ResponseType.error, ticket.Message);
            }
            return new QueryResponse<TicketBase>(ResponseType.Created, ticket.Data);
        }

        /// <summary>
        /// A ticket is never removed: it is hidden (Sichtbar = 0), as every reader filters on it.
        /// </summary>
        public async Task<QueryResponse<object>> deleteSingleTicket(int ticketId)
        {
            List<SqlParameter> paramList = new List<SqlParameter> { new SqlParameter("@ticketId", ticketId) };
            // A hidden ticket, and a failed lookup, both answer as not existing.
            QueryResponse<DataTable> ticket = await Sql.Select("select ID from ticket where ID = @ticketId and Sichtbar = 1", paramList);
            if (!ticket.Success || ticket.Data.Rows.Count == 0)
            {
                return new QueryResponse<object>(false, ResponseType.BadRequest, "Das angegebene Ticket existiert nicht.");
            }
            if (!await Sql.UpdateOrDelete("update ticket set Sichtbar = 0 where ID = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Löschen des Tickets ist leider ein Fehler aufgetreten.");
            }
            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Here ts is the workstep table tickets, not ticket_status as in ticketSelect. Typ and
        /// Kontaktart both point into Ticket_Art, hence the two aliases. Erinnerung and Termin_Ort
        /// are selected for readAppointment.
        /// </summary>
        private const string workstepSelect = "select ts.ID, ts.TICKETID, ts.Bezeichnung, ts.Typ, ta.Bezeichnung as ArtBezeichnung, ts.Kontaktart, ka.Bezeichnung as KontaktartBezeichnung, ts.Ansprechpartner, ap.Vorname, ap.Name, ts.Status, ts.Berechnen, ts.SollZeit, ts.LastUpdate, ts.Erinnerung, ts.Termin_Ort from tickets ts left join ansprechpartner ap on ap.ID = ts.Ansprechpartner left join Ticket_Art ta on ta.ID = ts.Typ left join Ticket_Art ka on ka.ID = ts.Kontaktart ";

        private WorkStepBase readWorkstep(DataRow row, WorkStepBase workstep)
        {
            workstep.Id = row.DBValue<int>("ID");
            workstep.TicketId = row.DBValue<int>("TICKETID");
            workstep.Description = row.DBValue<string>("Bezeichnung");
            workstep.ArtId = row.DBValue<int>("Typ");
            workstep.ArtDescription = row.DBValue<string>("ArtBezeichnung");
            workstep.ContactArtId = row.DBValue<int>("Kontaktart");
            workstep.ContactArtDescription = row.DBValue<string>("KontaktartBezeichnung");
            workstep.ContactPersonId = row.DBValue<int>("Ansprechpartner");
            // A missing first name leaves just the last name, and no contact person gives "".
            workstep.ContactPersonName = $"{row.DBValue<string>("Vorname")} {row.DBValue<string>("Name")}".Trim();
            workstep.Process = row.DBValue<int>("Status");
            workstep.ToCalculate = row.DBValue<int, short>("Berechnen", !isMSSQL);
            workstep.TargetTime = row.DBValue<int>("SollZeit");
            workstep.LastUpdate = row.DBValue<DateTime>("LastUpdate");
            return workstep;
        }

        public async Task<QueryResponse<WorkStepBase[]>> getAllWorkSteps(int ticketId)
        {
            // Ordered by ID, so worksteps come in creation order.
            QueryResponse<DataTable> result = await Sql.Select(workstepSelect + "where ts.TICKETID = @ticketId order by ts.ID", new List<SqlParameter> { new SqlParameter("@ticketId", ticketId) });
            if (!result.Success)
            {
                return new QueryResponse<WorkStepBase[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<WorkStepBase[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => readWorkstep(row, new WorkStepBase())).ToArray());
        }

        /// <summary>
        /// The workstep with its editors, its appointment and its running times, less the times
        /// whose ids excludedTimeIds names ("1-5-9").
        /// </summary>
        public async Task<QueryResponse<Workstep>> getSingleWorkstep(int workstepId, string excludedTimeIds)
        {
            List<SqlParameter> paramList = new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) };
            QueryResponse<DataTable> result = await Sql.Select(workstepSelect + "where ts.ID = @workstepId", paramList);
            if (!result.Success)
            {
                return new QueryResponse<Workstep>(false, ResponseType.error, result.Message);
            }
            if (result.Data.Rows.Count == 0)
            {
                return new QueryResponse<Workstep>(false, ResponseType.notFound, "Der angegebene Arbeitsschritt konnte nicht gefunden werden.");
            }

            Workstep workstep = (Workstep)readWorkstep(result.Data.Rows[0], new Workstep());
            workstep.Appointment = readAppointment(result.Data.Rows[0]);

            QueryResponse<List<EmployeeGroupTicket>> employees = await getActiveEmployees(workstepId);
            // Only running times (no Datum_bis) are listed.
            QueryResponse<List<TicketTime>> times = await loadTimes("tz.Tickets_ID = @workstepId and tz.Datum_bis is null", paramList);
            if (!employees.Success || !times.Success)
            {
                // Both loads run before the check, and the employee error is reported when both
                // fail.
                return new QueryResponse<Workstep>(false, ResponseType.error, employees.Success ? times.Message : employees.Message);
            }
            // "3-a-7" gives [3, 0, 7]. Empty parts are dropped and unparsable ones become 0, so
            // only numeric ids exclude a time. Null or "" excludes nothing.
            int[] excluded = (excludedTimeIds ?? "").Split('-', StringSplitOptions.RemoveEmptyEntries).Select(id => int.TryParse(id, out int value) ? value : 0).ToArray();
            workstep.Employees = employees.Data;
            workstep.ActiveTimes = times.Data.Where(time => !excluded.Contains(time.Id)).ToList();
            return new QueryResponse<Workstep>(ResponseType.success, workstep);
        }

        /// <summary>
        /// The texts of a workstep (or of a task, or the one with contentId), newest first, 20 a
        /// page from offset; deleted texts are left out.
        /// </summary>
        public async Task<QueryResponse<List<WorkstepContent>>> getWorkstepContent(string searchText, int workstepId, int taskId, int offset, int contentId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@workstepId", workstepId),
                new SqlParameter("@taskId", taskId),
                new SqlParameter("@contentId", contentId),
                new SqlParameter("@searchLike", $"%{searchText}%"),
                new SqlParameter("@offset", offset),
                new SqlParameter("@limit", 20),
            };
            // Deleted texts are never listed. Each id filter applies only above 0, so with all
            // three at 0 the page spans all worksteps.
            string where = "where COALESCE(tt.Geloescht, 0) = 0 ";
            if (workstepId > 0)
            {
                where += "and tt.TicketsID = @workstepId ";
            }
            if (taskId > 0)
            {
                where += "and tt.Taetigkeit = @taskId ";
            }
            if (contentId > 0)
            {
                where += "and tt.ID = @contentId ";
            }
            if (!string.IsNullOrEmpty(searchText))
            {
                where += "and tt.PlainText like @searchLike ";
            }

            // ID breaks ties between texts with the same date so that paging stays stable.
            QueryResponse<DataTable> result = await Sql.Select("select tt.ID, tt.TicketID, tt.TicketsID, tt.Datum, tt.HTMLText, tt.PlainText, tt.Von, tt.VonAdresse, tt.Art, tt.Mail, tt.Taetigkeit, ta.Bezeichnung as ArtBezeichnung from TicketTexteHTML tt left join Ticket_Art ta on ta.ID = tt.Art " + where + "order by tt.Datum desc, tt.ID desc OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", paramList);
            if (!result.Success)
            {
                return new QueryResponse<List<WorkstepContent>>(false, ResponseType.error, result.Message);
            }

            // Von and VonAdresse are read back into from the way createNewWorkstepContent writes
            // them: the description text in Von and Type in VonAdresse.
            return new QueryResponse<List<WorkstepContent>>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new WorkstepContent
            {
                id = row.DBValue<int>("ID"),
                ticketId = row.DBValue<int>("TicketID"),
                workstepId = row.DBValue<int>("TicketsID"),
                date = row.DBValue<DateTime>("Datum"),
                HtmlText = row.DBValue<string>("HTMLText"),
                plainText = row.DBValue<string>("PlainText"),
                art = new Art(row.DBValue<int>("Art"), row.DBValue<string>("ArtBezeichnung")),
                from = new Art(0, row.DBValue<string>("Von")) { Type = row.DBValue<int>("VonAdresse") },
                IsMail = flag(row, "Mail"),
                taskId = row.DBValue<int>("Taetigkeit"),
            }).ToList());
        }

        /// <summary>
        /// Stores a new text entry of a workstep, with the sender as
        /// TicketSaveManager.updateWorkstepContent writes it (a customer's entry has no employee),
        /// stamps the ticket and workstep and tells the other editors. The workstep's contact
        /// person gets a mail with baseUrl when the customer login sends mails always, or on
        /// request (sendCustomerMail).
        /// </summary>
        public async Task<QueryResponse<WorkstepContent>> createNewWorkstepContent(WorkstepContent content, bool sendCustomerMail = false, string baseUrl = "")
        {
            if (content.ticketId <= 0 || content.workstepId <= 0 || content.art is null || content.from is null)
            {
                return new QueryResponse<WorkstepContent>(false, ResponseType.notEnoughData, "Bitte geben Sie Ticket, Arbeitsschritt, Art und Absender an.");
            }

            int userId = Helper.getIdFromJWT();
            // Server time, replacing any date the client sent.
            content.date = DateTime.Now;
            // Customer entries store a null employee, while the token id still goes into @userId.
            // A non-mail entry's Von is the sender's description, " / " and the current time in
            // the server's culture format, read separately from content.date. A task id of 0 or
            // below is stored as null.
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@ticketId", content.ticketId),
                new SqlParameter("@workstepId", content.workstepId),
                new SqlParameter("@employeeId", Helper.userIsInRole("customer") ? DBNull.Value : userId),
                new SqlParameter("@date", content.date),
                new SqlParameter("@plainText", content.plainText),
                new SqlParameter("@content", content.HtmlText),
                new SqlParameter("@addressFrom", content.from.Type),
                new SqlParameter("@from", content.IsMail ? content.UserText : content.from.Description + " / " + DateTime.Now.ToString()),
                new SqlParameter("@artId", content.art.Id),
                new SqlParameter("@isMail", content.IsMail ? 1 : 0),
                new SqlParameter("@taskId", content.taskId > 0 ? content.taskId : DBNull.Value),
                new SqlParameter("@userId", userId),
            };
            int id = await Sql.Insert("insert into TicketTexteHTML (TicketID, TicketsID, Mitarbeiter, Datum, PlainText, HTMLText, VonAdresse, Von, Art, Mail, Taetigkeit) values (@ticketId, @workstepId, @employeeId, @date, @plainText, @content, @addressFrom, @from, @artId, @isMail, @taskId)", paramList);
            if (id == -1)
            {
                return new QueryResponse<WorkstepContent>(false, ResponseType.error, "Beim Speichern des Textes ist leider ein Fehler aufgetreten.");
            }
            // Set before notifying, so every later return carries the new id.
            content.id = id;

            await TicketSaveManager.UpdateLastUpdate(content.ticketId, content.workstepId);

            QueryResponse<DataTable> ticket = await Sql.Select("select t.Bezeichnung, ap.EMail from tickets ts join ticket t on t.ID = ts.TICKETID left join ansprechpartner ap on ap.ID = ts.Ansprechpartner where ts.ID = @workstepId", paramList);
            QueryResponse<DataTable> editors = await Sql.Select("select DISTINCT Mitarbeiter from ticket_bearbeiter where Tickets = @workstepId and Mitarbeiter is not null and Mitarbeiter != @userId", paramList);
            // The text is already stored, so a failed lookup of the ticket or editors still
            // answers Created. It only skips the notification and the mail.
            if (!ticket.Success || ticket.Data.Rows.Count == 0 || !editors.Success)
            {
                return new QueryResponse<WorkstepContent>(ResponseType.Created, content);
            }

            string ticketDescription = ticket.Data.Rows[0].DBValue<string>("Bezeichnung");
            // Group rows (Mitarbeiter null) and the current user are left out. DISTINCT keeps an
            // employee listed twice from being notified twice.
            int[] employees = editors.Data.Rows.Cast<DataRow>().Select(row => row.DBValue<int>("Mitarbeiter")).ToArray();
            if (employees.Length > 0)
            {
                await Notification.SendNotifications($"{Helper.getFirstNameFromJWT()} {Helper.getLastNameFromJWT()} hat im Ticket \"{ticketDescription}\" einen neuen Eintrag erstellt.", "Neuer Eintrag", employees, new OneSignalAdditionalDataContentAdd { ticketId = content.ticketId, workstepId = content.workstepId });
            }

            CustomerLoginMailSendState sendMail = CustomerLoginService.CustomerLoginSettings.SendMail;
            string email = ticket.Data.Rows[0].DBValue<string>("EMail");
            // A mail goes out only when the contact person has an address and the setting is
            // ALWAYS, or REQUEST with sendCustomerMail set. Any other setting sends none.
            if (!string.IsNullOrEmpty(email) && (sendMail == CustomerLoginMailSendState.ALWAYS || (sendMail == CustomerLoginMailSendState.REQUEST && sendCustomerMail)))
            {
                QueryResponse<object> mailResult = await Mail.sendContactpersonNewContentMail(baseUrl, ticketDescription, email);
                if (!mailResult.Success)
                {
                    // The text stays stored, and the response is unsuccessful only to report the
                    // mail.
                    return new QueryResponse<WorkstepContent>(false, ResponseType.notEnoughData, "Der Eintrag wurde gespeichert, die E-Mail an den Ansprechpartner konnte aber nicht gesendet werden: " + mailResult.Message);
                }
            }

            return new QueryResponse<WorkstepContent>(ResponseType.Created, content);
        }

        /// <summary>
        /// A text is marked deleted (Geloescht = 1), as every reader filters on it.
        /// </summary>
        public async Task<QueryResponse<object>> deleteWorkstepContent(int contentId)
        {
            List<SqlParameter> paramList = new List<SqlParameter> { new SqlParameter("@contentId", contentId) };
            // Already deleted texts count as missing. TicketID and TicketsID are read here for the
            // stamp after the update.
            QueryResponse<DataTable> content = await Sql.Select("select TicketID, TicketsID from TicketTexteHTML where ID = @contentId and COALESCE(Geloescht, 0) = 0", paramList);
            if (!content.Success || content.Data.Rows.Count == 0)
            {
                return new QueryResponse<object>(false, ResponseType.BadRequest, "Der angegebene Inhalt existiert nicht.");
            }
            if (!await Sql.UpdateOrDelete("update TicketTexteHTML set Geloescht = 1 where ID = @contentId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Löschen des Inhalts ist leider ein Fehler aufgetreten.");
            }
            await TicketSaveManager.UpdateLastUpdate(content.Data.Rows[0].DBValue<int>("TicketID"), content.Data.Rows[0].DBValue<int>("TicketsID"));
            return new QueryResponse<object>(ResponseType.success);
        }

        public async Task<QueryResponse<List<EmployeeGroupTicket>>> getActiveEmployees(int workstepId)
        {
            QueryResponse<DataTable> result = await Sql.Select("select tb.Mitarbeiter, tb.Gruppe, tb.Beobachter, m.Vorname, m.Name, g.Bezeichnung from ticket_bearbeiter tb left join mitarbeiter m on m.ID = tb.Mitarbeiter left join gruppen g on g.ID = tb.Gruppe where tb.Tickets = @workstepId order by tb.ID", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success)
            {
                return new QueryResponse<List<EmployeeGroupTicket>>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<List<EmployeeGroupTicket>>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row =>
            {
                // A row with an employee is an employee entry even if Gruppe is also set.
                // Otherwise it is a group.
                bool isEmployee = row["Mitarbeiter"] != DBNull.Value;
                return new EmployeeGroupTicket
                {
                    Id = isEmployee ? row.DBValue<int>("Mitarbeiter") : row.DBValue<int>("Gruppe"),
                    IsEmployee = isEmployee,
                    IsObserver = flag(row, "Beobachter"),
                    Description = isEmployee ? $"{row.DBValue<string>("Vorname")} {row.DBValue<string>("Name")}".Trim() : row.DBValue<string>("Bezeichnung"),
                };
            }).ToList());
        }

        /// <summary>
        /// Times with their employee; the interval is the time's own, else the one of the
        /// workstep's art (as the desktop's time loader reads it).
        /// </summary>
        private async Task<QueryResponse<List<TicketTime>>> loadTimes(string where, List<SqlParameter> paramList)
        {
            // The inner join on mitarbeiter leaves out times whose employee is missing. where is
            // pasted into the SQL as it is, so its values must come through paramList.
            QueryResponse<DataTable> result = await Sql.Select("select tz.ID, tz.Ticket_ID, tz.Tickets_ID, tz.Mitarbeiter, m.Vorname, m.Name, tz.Datum_von, tz.Datum_bis, tz.Notiz, tz.Taetigkeit_ID, tz.Berechnet, COALESCE(tz.CustomInterval, ta.Intervall) as Intervall from ticket_zeiten tz join mitarbeiter m on m.ID = tz.Mitarbeiter left join tickets ts on ts.ID = tz.Tickets_ID left join Ticket_Art ta on ta.ID = ts.Typ where " + where + " order by tz.Datum_von", paramList);
            if (!result.Success)
            {
                return new QueryResponse<List<TicketTime>>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<List<TicketTime>>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new TicketTime
            {
                Id = row.DBValue<int>("ID"),
                TicketId = row.DBValue<int>("Ticket_ID"),
                WorkstepId = row.DBValue<int>("Tickets_ID"),
                EmployeeId = row.DBValue<int>("Mitarbeiter"),
                FirstName = row.DBValue<string>("Vorname"),
                LastName = row.DBValue<string>("Name"),
                DateFrom = row.DBValue<DateTime>("Datum_von"),
                DateTo = row.DBValue<DateTime?>("Datum_bis"),
                Note = row.DBValue<string>("Notiz"),
                TaskId = row.DBValue<int>("Taetigkeit_ID"),
                Calculate = row.DBValue<int, short>("Berechnet", !isMSSQL),
                Interval = row.DBValue<int>("Intervall"),
            }).ToList());
        }

        /// <summary>
        /// Includes stopped times, unlike getSingleWorkstep.
        /// </summary>
        public Task<QueryResponse<List<TicketTime>>> getAllWorkstepTimes(int workstepId)
        {
            return loadTimes("tz.Tickets_ID = @workstepId", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
        }

        private static Appointment readAppointment(DataRow row)
        {
            DateTime? time = row.DBValue<DateTime?>("Erinnerung");
            // Active only when Erinnerung is set. "o" is the round-trip format.
            return new Appointment { Active = time.HasValue, TimeAsIsoString = time?.ToString("o"), Location = row.DBValue<string>("Termin_Ort") };
        }

        public async Task<QueryResponse<Appointment>> getWorkstepAppointment(int workstepId)
        {
            QueryResponse<DataTable> result = await Sql.Select("select Erinnerung, Termin_Ort from tickets where ID = @workstepId", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success)
            {
                return new QueryResponse<Appointment>(false, ResponseType.error, result.Message);
            }
            if (result.Data.Rows.Count == 0)
            {
                return new QueryResponse<Appointment>(false, ResponseType.notFound, "Der angegebene Arbeitsschritt konnte nicht gefunden werden.");
            }
            return new QueryResponse<Appointment>(ResponseType.success, readAppointment(result.Data.Rows[0]));
        }

        /// <summary>
        /// The tasks of a workstep, highest sort number first, as the boards show them.
        /// </summary>
        public async Task<QueryResponse<WTask[]>> getAllWorkstepTasks(int workstepId)
        {
            // Highest Sort first, so a new task from addNewTask lands on top.
            QueryResponse<DataTable> result = await Sql.Select("select tae.ID, tae.Bezeichnung, tae.Abgeschlossen, ts.TICKETID, tae.TicketsID, tae.Sort from taetigkeiten tae left join tickets ts on ts.ID = tae.TicketsID where tae.TicketsID = @workstepId order by tae.Sort desc", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success)
            {
                return new QueryResponse<WTask[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<WTask[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new WTask
            {
                ID = row.DBValue<int>("ID"),
                Description = row.DBValue<string>("Bezeichnung"),
                Checked = flag(row, "Abgeschlossen"),
                TicketID = row.DBValue<int>("TICKETID"),
                WorkstepId = row.DBValue<int>("TicketsID"),
                OrderNumber = row.DBValue<int>("Sort"),
            }).ToArray());
        }

        /// <summary>
        /// A new task goes on top: its sort number is one above the workstep's highest.
        /// </summary>
        public async Task<QueryResponse<WTask>> addNewTask(int workstepId, WTask task)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@workstepId", workstepId),
                new SqlParameter("@description", task.Description),
                new SqlParameter("@checked", task.Checked ? 1 : 0),
            };
            // NextSort is the workstep's highest Sort plus one, or 1 when it has no task: sorts 1
            // and 4 give 5. The row comes from tickets, so an unknown workstep yields no row. A
            // failed query is reported the same way.
            QueryResponse<DataTable> workstep = await Sql.Select("select TICKETID, (select COALESCE(MAX(Sort), 0) + 1 from taetigkeiten where TicketsID = @workstepId) as NextSort from tickets where ID = @workstepId", paramList);
            if (!workstep.Success || workstep.Data.Rows.Count == 0)
            {
                return new QueryResponse<WTask>(false, ResponseType.notFound, "Der angegebene Arbeitsschritt konnte nicht gefunden werden.");
            }
            // The computed column's type varies with the database, hence Convert.ToInt32.
            task.OrderNumber = Convert.ToInt32(workstep.Data.Rows[0]["NextSort"]);
            paramList.Add(new SqlParameter("@sort", task.OrderNumber));

            int id = await Sql.Insert("insert into taetigkeiten (TicketsID, Bezeichnung, Abgeschlossen, Sort) values (@workstepId, @description, @checked, @sort)", paramList);
            if (id == -1)
            {
                return new QueryResponse<WTask>(false, ResponseType.error, "Beim Anlegen der Tätigkeit ist leider ein Fehler aufgetreten.");
            }
            task.ID = id;
            task.WorkstepId = workstepId;
            task.TicketID = workstep.Data.Rows[0].DBValue<int>("TICKETID");
            await TicketSaveManager.UpdateLastUpdate(task.TicketID, workstepId);
            return new QueryResponse<WTask>(ResponseType.Created, task);
        }

        public async Task<QueryResponse<WTask>> updateTask(WTask task)
        {
            // Sort is not touched. The stamp uses TicketID and WorkstepId as the caller sends
            // them.
            if (!await Sql.UpdateOrDelete("update taetigkeiten set Bezeichnung = @description, Abgeschlossen = @checked where ID = @id", new List<SqlParameter>
            {
                new SqlParameter("@id", task.ID),
                new SqlParameter("@description", task.Description),
                new SqlParameter("@checked", task.Checked ? 1 : 0),
            }))
            {
                return new QueryResponse<WTask>(false, ResponseType.error, "Beim Speichern der Tätigkeit ist leider ein Fehler aufgetreten.");
            }
            await TicketSaveManager.UpdateLastUpdate(task.TicketID, task.WorkstepId);
            return new QueryResponse<WTask>(ResponseType.success, task);
        }

        /// <summary>
        /// Each key is a task id and each value its new sort number; one update sets them all.
        /// </summary>
        public async Task<QueryResponse<object>> reorderWorkstepTasks(List<KeyValuePair<int, int>> tasks)
        {
            if (tasks is null || tasks.Count == 0)
            {
                return new QueryResponse<object>(false, ResponseType.notEnoughData, "Bitte geben Sie die Tätigkeiten an.");
            }
            List<SqlParameter> paramList = tasks.SelectMany((pair, i) => new[] { new SqlParameter($"@id{i}", pair.Key), new SqlParameter($"@sort{i}", pair.Value) }).ToList();
            // Parameters are numbered by their position in the list, so two pairs give "Case ID
            // when @id0 then @sort0 when @id1 then @sort1 End". If an id appears twice, the first
            // WHEN that matches sets its sort number.
            string caseOrder = "Case ID " + string.Join(" ", tasks.Select((pair, i) => $"when @id{i} then @sort{i}")) + " End";
            // The IN list limits the update to the named ids. Without it, every other task would
            // fall through the CASE and get a null sort number.
            if (!await Sql.UpdateOrDelete($"update taetigkeiten set Sort = {caseOrder} where ID in ({string.Join(",", tasks.Select((pair, i) => $"@id{i}"))})", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Sortieren der Tätigkeiten ist leider ein Fehler aufgetreten.");
            }
            return new QueryResponse<object>(ResponseType.success);
        }

        public async Task<QueryResponse<object>> deleteTask(int taskId)
        {
            // Tasks are deleted for real, unlike tickets and texts.
            if (!await Sql.UpdateOrDelete("delete from taetigkeiten where ID = @id", new List<SqlParameter> { new SqlParameter("@id", taskId) }))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Löschen der Tätigkeit ist leider ein Fehler aufgetreten.");
            }
            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// The times the user has started and not yet stopped.
        /// </summary>
        public async Task<QueryResponse<List<ActiveTicketTime>>> getAllActiveWorkTimes()
        {
            QueryResponse<DataTable> result = await Sql.Select("select tz.ID, tz.Ticket_ID, tz.Tickets_ID, tz.Datum_von, t.Bezeichnung as TicketBezeichnung, ts.Bezeichnung from ticket_zeiten tz left join ticket t on t.ID = tz.Ticket_ID left join tickets ts on ts.ID = tz.Tickets_ID where tz.Mitarbeiter = @userId and tz.Datum_bis is null order by tz.Datum_von", new List<SqlParameter> { new SqlParameter("@userId", Helper.getIdFromJWT()) });
            if (!result.Success)
            {
                return new QueryResponse<List<ActiveTicketTime>>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<List<ActiveTicketTime>>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new ActiveTicketTime
            {
                Id = row.DBValue<int>("ID"),
                TicketId = row.DBValue<int>("Ticket_ID"),
                WorkstepId = row.DBValue<int>("Tickets_ID"),
                DateFrom = row.DBValue<DateTime>("Datum_von"),
                TicketDescription = row.DBValue<string>("TicketBezeichnung"),
                WorkstepDescription = row.DBValue<string>("Bezeichnung"),
            }).ToList());
        }

        /// <summary>
        /// Adds a workstep with the next number of its ticket and the ticket's address, and its
        /// editors (employees or groups, editor or observer).
        /// </summary>
        public async Task<QueryResponse<WorkStepBase>> createNewWorkstep(Workstep workstep)
        {
            // Ids of 0 or below are stored as null. Berechnen_prozent is 0 when nothing is to be
            // calculated, else 100.
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@ticketId", workstep.TicketId),
                new SqlParameter("@description", workstep.Description ?? ""),
                new SqlParameter("@date", DateTime.Now),
                new SqlParameter("@artId", workstep.ArtId > 0 ? workstep.ArtId : DBNull.Value),
                new SqlParameter("@contactArtId", workstep.ContactArtId > 0 ? workstep.ContactArtId : DBNull.Value),
                new SqlParameter("@contactPersonId", workstep.ContactPersonId > 0 ? workstep.ContactPersonId : DBNull.Value),
                new SqlParameter("@calculate", workstep.ToCalculate),
                new SqlParameter("@calculatePercent", workstep.ToCalculate == 0 ? 0 : 100),
            };
            // Nr is the count of the ticket's worksteps plus one: the first workstep gets 1, a
            // fourth gets 4. No row means the ticket does not exist.
            QueryResponse<DataTable> ticket = await Sql.Select("select Adresse, (select COUNT(*) + 1 from tickets where TICKETID = @ticketId) as Nr from ticket where ID = @ticketId", paramList);
            if (!ticket.Success || ticket.Data.Rows.Count == 0)
            {
                return new QueryResponse<WorkStepBase>(false, ResponseType.notFound, "Das angegebene Ticket existiert nicht.");
            }
            // The workstep takes the ticket's address as it is at this moment.
            paramList.Add(new SqlParameter("@addressId", ticket.Data.Rows[0]["Adresse"]));
            // COUNT(*) is int on MSSQL and bigint on MySQL, hence Convert.ToInt32.
            paramList.Add(new SqlParameter("@nr", Convert.ToInt32(ticket.Data.Rows[0]["Nr"])));

            int workstepId = await Sql.Insert("insert into tickets (TICKETID, Nr, Bezeichnung, Datum, LastUpdate, Adresse, Ansprechpartner, Typ, Kontaktart, Berechnen, Berechnen_prozent, Status) values (@ticketId, @nr, @description, @date, @date, @addressId, @contactPersonId, @artId, @contactArtId, @calculate, @calculatePercent, 0)", paramList);
            if (workstepId == -1)
            {
                return new QueryResponse<WorkStepBase>(false, ResponseType.error, "Beim Anlegen des Arbeitsschrittes ist leider ein Fehler aufgetreten.");
            }

            // A null list adds no editors. The column is one of two fixed names.
            foreach (EmployeeGroupTicket editor in workstep.Employees ?? new List<EmployeeGroupTicket>())
            {
                string column = editor.IsEmployee ? "Mitarbeiter" : "Gruppe";
                await Sql.Insert($"insert into ticket_bearbeiter (Ticket, Tickets, {column}, Beobachter) values (@ticketId, @workstepId, @id, @observer)", new List<SqlParameter>
                {
                    new SqlParameter("@ticketId", workstep.TicketId),
                    new SqlParameter("@workstepId", workstepId),
                    new SqlParameter("@id", editor.Id),
                    new SqlParameter("@observer", editor.IsObserver ? 1 : 0),
                });
            }

            // Only the ticket is stamped, since the workstep got its LastUpdate on insert.
            await TicketSaveManager.UpdateLastUpdate(workstep.TicketId);
            // Read back to return the joined art and contact names.
            QueryResponse<DataTable> result = await Sql.Select(workstepSelect + "where ts.ID = @workstepId", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success || result.Data.Rows.Count == 0)
            {
                return new QueryResponse<WorkStepBase>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<WorkStepBase>(ResponseType.Created, readWorkstep(result.Data.Rows[0], new WorkStepBase()));
        }

        /// <summary>
        /// Id 0 starts a time for the user now; another id stops that time now, unless it was
        /// started more than 24 hours ago (Conflict).
        /// </summary>
        public async Task<QueryResponse<TicketTime>> addNewTicketTime(TicketTime time)
        {
            DateTime now = DateTime.Now;
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@id", time.Id),
                new SqlParameter("@ticketId", time.TicketId),
                new SqlParameter("@workstepId", time.WorkstepId),
                new SqlParameter("@userId", Helper.getIdFromJWT()),
                new SqlParameter("@now", now),
                new SqlParameter("@note", time.Note ?? ""),
                new SqlParameter("@taskId", time.TaskId > 0 ? time.TaskId : DBNull.Value),
            };

            if (time.Id == 0)
            {
                // A start needs both ids. A stop takes them from the stored row instead.
                if (time.TicketId <= 0 || time.WorkstepId <= 0)
                {
                    return new QueryResponse<TicketTime>(false, ResponseType.notEnoughData, "Bitte geben Sie Ticket und Arbeitsschritt an.");
                }
                int id = await Sql.Insert("insert into ticket_zeiten (Ticket_ID, Tickets_ID, Mitarbeiter, Datum_von, Notiz, Taetigkeit_ID, Berechnet) values (@ticketId, @workstepId, @userId, @now, @note, @taskId, 0)", paramList);
                if (id == -1)
                {
                    return new QueryResponse<TicketTime>(false, ResponseType.error, "Beim Starten der Zeit ist leider ein Fehler aufgetreten.");
                }
                paramList.Add(new SqlParameter("@timeId", id));
            }
            else
            {
                QueryResponse<DataTable> started = await Sql.Select("select Datum_von from ticket_zeiten where ID = @id", paramList);
                if (!started.Success || started.Data.Rows.Count == 0)
                {
                    return new QueryResponse<TicketTime>(false, ResponseType.notFound, "Die angegebene Zeit existiert nicht.");
                }
                // A stop is refused once the start lies more than 24 hours before now. For a time
                // started at 08:00 yesterday, a stop at 08:00 today passes and one at 08:01 is a
                // Conflict.
                if (started.Data.Rows[0].DBValue<DateTime>("Datum_von") < now.AddHours(-24))
                {
                    return new QueryResponse<TicketTime>(false, ResponseType.Conflict, "Die Zeit ist mehr als 24 Stunden alt und kann nicht mehr gestoppt werden.");
                }
                // Stopping overwrites Notiz with the sent note, or with "" when none is given.
                if (!await Sql.UpdateOrDelete("update ticket_zeiten set Datum_bis = @now, Notiz = @note where ID = @id", paramList))
                {
                    return new QueryResponse<TicketTime>(false, ResponseType.error, "Beim Stoppen der Zeit ist leider ein Fehler aufgetreten.");
                }
                paramList.Add(new SqlParameter("@timeId", time.Id));
            }

            // Both branches put @timeId into the list, so one reload returns the saved time with
            // the employee's name and interval.
            QueryResponse<List<TicketTime>> saved = await loadTimes("tz.ID = @timeId", paramList);
            if (!saved.Success || saved.Data.Count == 0)
            {
                return new QueryResponse<TicketTime>(false, ResponseType.error, saved.Message);
            }
            // The stamp uses the ids of the stored row, as a stop request need not carry TicketId
            // or WorkstepId.
            await TicketSaveManager.UpdateLastUpdate(saved.Data[0].TicketId, saved.Data[0].WorkstepId);
            return new QueryResponse<TicketTime>(ResponseType.success, saved.Data[0]);
        }

        public async Task<QueryResponse<object>> deleteTicketTime(int timeId)
        {
            List<SqlParameter> paramList = new List<SqlParameter> { new SqlParameter("@id", timeId) };
            QueryResponse<DataTable> time = await Sql.Select("select ID from ticket_zeiten where ID = @id", paramList);
            if (!time.Success || time.Data.Rows.Count == 0)
            {
                return new QueryResponse<object>(false, ResponseType.BadRequest, "Die angegebene Zeit existiert nicht.");
            }
            // Times are deleted for real.
            if (!await Sql.UpdateOrDelete("delete from ticket_zeiten where ID = @id", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Löschen der Zeit ist leider ein Fehler aufgetreten.");
            }
            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// The appointments (tickets.Erinnerung) on that day of the worksteps the user edits.
        /// </summary>
        public async Task<QueryResponse<AppointmentItem[]>> getAllAppointmentsByDate(DateTime date, int userId)
        {
            // The day is the half-open range from the date's midnight to the next. Only direct
            // employee rows count, not groups, and the user comes from the argument, not from the
            // token.
            QueryResponse<DataTable> result = await Sql.Select("select ts.ID, ts.TICKETID, ts.Erinnerung, ts.Termin_Ort, ts.Bezeichnung, t.Bezeichnung as TicketBezeichnung from tickets ts join ticket t on t.ID = ts.TICKETID where t.Sichtbar = 1 and ts.Erinnerung >= @day and ts.Erinnerung < @nextDay and ts.ID in (select Tickets from ticket_bearbeiter where Mitarbeiter = @userId) order by ts.Erinnerung", new List<SqlParameter>
            {
                new SqlParameter("@day", date.Date),
                new SqlParameter("@nextDay", date.Date.AddDays(1)),
                new SqlParameter("@userId", userId),
            });
            if (!result.Success)
            {
                return new QueryResponse<AppointmentItem[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<AppointmentItem[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new AppointmentItem
            {
                WorkstepId = row.DBValue<int>("ID"),
                TicketId = row.DBValue<int>("TICKETID"),
                Time = row.DBValue<DateTime>("Erinnerung"),
                Location = row.DBValue<string>("Termin_Ort"),
                WorkstepDescription = row.DBValue<string>("Bezeichnung"),
                TicketDescription = row.DBValue<string>("TicketBezeichnung"),
            }).ToArray());
        }

        /// <summary>
        /// The texts of visible tickets whose plain text holds the search text, newest first.
        /// </summary>
        public async Task<QueryResponse<ContentQuickSearch[]>> getAllTicketContent(string searchText)
        {
            // A null or empty search gives "%%", which matches every non-null plain text. Results
            // are not paged.
            QueryResponse<DataTable> result = await Sql.Select("select tt.ID, tt.TicketID, tt.TicketsID, tt.PlainText, tt.Datum, t.TicketNr, t.Bezeichnung from TicketTexteHTML tt join ticket t on t.ID = tt.TicketID where t.Sichtbar = 1 and COALESCE(tt.Geloescht, 0) = 0 and tt.PlainText like @searchLike order by tt.Datum desc", new List<SqlParameter> { new SqlParameter("@searchLike", $"%{searchText}%") });
            if (!result.Success)
            {
                return new QueryResponse<ContentQuickSearch[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<ContentQuickSearch[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new ContentQuickSearch
            {
                Id = row.DBValue<int>("ID"),
                TicketId = row.DBValue<int>("TicketID"),
                WorkstepId = row.DBValue<int>("TicketsID"),
                PlainText = row.DBValue<string>("PlainText"),
                Date = row.DBValue<DateTime>("Datum"),
                TicketNr = row.DBValue<string>("TicketNr"),
                TicketDescription = row.DBValue<string>("Bezeichnung"),
            }).ToArray());
        }

        /// <summary>
        /// The address of the contact person whose id the customer's token carries.
        /// </summary>
        public async Task<QueryResponse<AddressBase>> getCurrentAddressForCustomer()
        {
            // For customers the token id is the contact person's id (ansprechpartner.ID), not an
            // employee id.
            QueryResponse<DataTable> result = await Sql.Select("select a.ID, a.Nummer, a.Suchbegriff, a.Fremd_ID, a.EMail from ansprechpartner ap join adressen a on a.ID = ap.adresse where ap.ID = @customerId", new List<SqlParameter> { new SqlParameter("@customerId", Helper.getIdFromJWT()) });
            if (!result.Success)
            {
                return new QueryResponse<AddressBase>(false, ResponseType.error, result.Message);
            }
            if (result.Data.Rows.Count == 0)
            {
                return new QueryResponse<AddressBase>(false, ResponseType.notFound, "Zu Ihrem Zugang ist keine Adresse hinterlegt.");
            }
            return new QueryResponse<AddressBase>(ResponseType.success, readAddress(result.Data.Rows[0]));
        }

        /// <summary>
        /// The released, visible tickets of the customer's address (as the customer policy
        /// admits them), searched by description or number.
        /// </summary>
        public async Task<QueryResponse<TicketBase[]>> getTicketsByCustomerId(string searchText)
        {
            string search = string.IsNullOrEmpty(searchText) ? "" : "and (t.TicketNr = @search or t.Bezeichnung like @searchLike) ";
            // The join is appended after ticketSelect's left joins, so only tickets on the contact
            // person's address remain.
            QueryResponse<DataTable> result = await Sql.Select(ticketSelect + "join ansprechpartner ap on ap.adresse = t.Adresse where ap.ID = @customerId and t.Sichtbar = 1 and t.OnlineFreigabe = 1 " + search + "order by t.LastUpdate desc", new List<SqlParameter>
            {
                new SqlParameter("@customerId", Helper.getIdFromJWT()),
                new SqlParameter("@search", searchText ?? ""),
                new SqlParameter("@searchLike", $"%{searchText}%"),
            });
            if (!result.Success)
            {
                return new QueryResponse<TicketBase[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<TicketBase[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => readTicket(row, new TicketBase())).ToArray());
        }

        /// <summary>
        /// The names of the employees who edit the workstep.
        /// </summary>
        public async Task<QueryResponse<Person[]>> getEmployeesForCustomer(int workstepId)
        {
            // DISTINCT because one employee can have several rows on a workstep. Group rows are
            // not expanded to their members.
            QueryResponse<DataTable> result = await Sql.Select("select DISTINCT m.ID, m.Vorname, m.Name from ticket_bearbeiter tb join mitarbeiter m on m.ID = tb.Mitarbeiter where tb.Tickets = @workstepId", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success)
            {
                return new QueryResponse<Person[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<Person[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new Person(row.DBValue<int>("ID"), row.DBValue<string>("Vorname"), row.DBValue<string>("Name"))).ToArray());
        }

        /// <summary>
        /// The files of a ticket; article rows in the same table are no files and stay out.
        /// </summary>
        public async Task<QueryResponse<Attachment[]>> getAttachmentsForCustomer(int ticketId)
        {
            // <> 'Artikel' also drops rows whose Bezeichnung is null, as a comparison with null is
            // never true.
            QueryResponse<DataTable> result = await Sql.Select("select ID, Ticket_ID, Tickets_ID, Bezeichnung, Beschreibung, Datum from Ticket_Anhaenge where Ticket_ID = @ticketId and Bezeichnung <> 'Artikel' order by ID", new List<SqlParameter> { new SqlParameter("@ticketId", ticketId) });
            if (!result.Success)
            {
                return new QueryResponse<Attachment[]>(false, ResponseType.error, result.Message);
            }
            return new QueryResponse<Attachment[]>(ResponseType.success, result.Data.Rows.Cast<DataRow>().Select(row => new Attachment
            {
                Id = row.DBValue<int>("ID"),
                TicketId = row.DBValue<int>("Ticket_ID"),
                WorkstepId = row.DBValue<int>("Tickets_ID"),
                Type = row.DBValue<string>("Bezeichnung"),
                Description = row.DBValue<string>("Beschreibung"),
                Date = row.DBValue<DateTime>("Datum"),
            }).ToArray());
        }

        /// <summary>
        /// The target time of a workstep in minutes.
        /// </summary>
        public async Task<QueryResponse<int>> getWorkstepTargetTime(int workstepId)
        {
            QueryResponse<DataTable> result = await Sql.Select("select SollZeit from tickets where ID = @workstepId", new List<SqlParameter> { new SqlParameter("@workstepId", workstepId) });
            if (!result.Success)
            {
                return new QueryResponse<int>(false, ResponseType.error, result.Message);
            }
            if (result.Data.Rows.Count == 0)
            {
                return new QueryResponse<int>(false, ResponseType.notFound, "Der angegebene Arbeitsschritt konnte nicht gefunden werden.");
            }
            return new QueryResponse<int>(ResponseType.success, result.Data.Rows[0].DBValue<int>("SollZeit"));
        }

        /// <summary>
        /// A ticket of the customer: on the contact person's address, with the contact person on
        /// its workstep, released online, in the ticket art of the customer login settings and
        /// edited by their employees (allocation type 0) or their group (any other).
        /// </summary>
        public async Task<QueryResponse<TicketBase>> createNewTicketByCustomer(NewTicket newTicket)
        {
            int customerId = Helper.getIdFromJWT();
            QueryResponse<DataTable> contact = await Sql.Select("select adresse from ansprechpartner where ID = @customerId", new List<SqlParameter> { new SqlParameter("@customerId", customerId) });
            if (!contact.Success || contact.Data.Rows.Count == 0)
            {
                return new QueryResponse<TicketBase>(false, ResponseType.notFound, "Zu Ihrem Zugang ist keine Adresse hinterlegt.");
            }

            CustomerLogin settings = CustomerLoginService.CustomerLoginSettings;
            // The address and art of the request are replaced by the contact person's address and
            // the configured art.
            newTicket.AddressId = contact.Data.Rows[0].DBValue<int>("adresse");
            newTicket.ArtId = settings.TicketArt;
            // AllocationType 0 uses the configured employees, and any other value uses the
            // selected group when it is above 0. When neither names anyone, the workstep gets no
            // editors, as there is no creator to fall back to.
            int[] employees = settings.AllocationType == 0 ? settings.Employees ?? new int[0] : new int[0];
            int[] groups = settings.AllocationType != 0 && settings.SelectedGroup > 0 ? new[] { settings.SelectedGroup } : new int[0];
            // No employee creates this ticket, so Mitarbeiter and Ersteller stay null. The contact
            // person goes on the workstep, and onlineRelease true lets the ticket show in
            // getTicketsByCustomerId.
            return await insertTicket(newTicket, DBNull.Value, customerId, true, employees, groups);
        }
    }
}
