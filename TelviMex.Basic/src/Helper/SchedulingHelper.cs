/*
 * Reads and writes calendar appointments in the Appointments table, and loads resources from
 * Mitarbeiter and statuses from ticket_status, all through Daten.db.Ticket. Each load maps its
 * DataRows to CustomAppointment, CustomResource or CustomStatus objects and turns DBNull into
 * null. The two update methods share one COALESCE-based statement and one parameter builder, so
 * the sync and async paths send the same SQL. Inserts run one INSERT per appointment and write the
 * result back into the appointment's ID. LoadAppointmentsAsync, LoadResources and the update and
 * delete methods catch exceptions, write a German message to the console and return a partial list
 * or false, while LoadStatuses and the Save methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using TelviMex.Basic.Daten;
using TelviMex.Basic.DTO.Scheduling;

namespace TelviMex.Basic.Helper
{
    /// <summary>
    /// Keeps no state besides dbScheduler; every other method builds its own SQL text and parameter
    /// array on each call, so calls never share parameter objects.
    /// </summary>
    public class SchedulingHelper
    {
        /// <summary>
        /// Used only by the two Office365 methods at the end; it is created once with the helper
        /// and kept for the helper's lifetime.
        /// </summary>
        private DatabaseScheduler dbScheduler = new();
        public SchedulingHelper() { }

        /// <summary>
        /// Returns appointments whose StartDate lies between startDate and endDate, with both ends
        /// inclusive; an appointment that starts before startDate is not returned even if it runs
        /// into the range. With userIds null every resource is included, otherwise only rows whose
        /// ResourceID is in the array.
        /// </summary>
        public async Task<List<CustomAppointment>> LoadAppointmentsAsync(DateTime startDate, DateTime endDate, int[] userIds = null, CancellationToken token = default)
        {
            List<CustomAppointment> appointments = new List<CustomAppointment>();
            string query;
            if (userIds == null)
            {
                query = "SELECT * FROM Appointments WHERE StartDate >= @startDate AND StartDate <= @endDate";
            }
            else
            {
                // The int ids are written into the SQL text comma-separated; for example userIds
                // {3, 7} yields ResourceID IN (3,7), while the dates stay bound as parameters.
                query = $"SELECT * FROM Appointments WHERE ResourceID IN ({string.Join(",", userIds)}) AND StartDate >= @startDate AND StartDate <= @endDate";
            }

            // Both query variants use the same two parameter names, so one array serves either
            // branch.
            DbParameter[] parameters = new DbParameter[]
            {
                new SqlParameter("@startDate", startDate),
                new SqlParameter("@endDate", endDate)
            };

            // Any failure, including a cast error in a single row, ends the loop; the catch only
            // logs, so the caller receives the rows mapped so far, possibly none, and cannot tell
            // this apart from a short result.
            try
            {
                foreach (DataRow dr in (await Daten.db.Ticket.SelectAsync(query, parameters, token)).Rows)
                {
                    // Each nullable column maps DBNull to null. The (int?), (DateTime?) and
                    // (bool?) casts unbox, so the column's runtime type must match exactly or the
                    // cast throws, while ID and TicketsId go through Convert.ToInt32 and accept
                    // any convertible numeric type. The two LastChangedUTC columns are turned into
                    // text and re-parsed with DateTime.Parse, which uses the current culture.
                    var appointment = new CustomAppointment
                    {
                        ID = Convert.ToInt32(dr["ID"]),
                        Type = dr["Type"] == DBNull.Value ? null : (int?)dr["Type"],
                        StartDate = dr["StartDate"] == DBNull.Value ? null : (DateTime?)dr["StartDate"],
                        EndDate = dr["EndDate"] == DBNull.Value ? null : (DateTime?)dr["EndDate"],
                        QueryStartDate = dr["QueryStartDate"] == DBNull.Value ? null : (DateTime?)dr["QueryStartDate"],
                        QueryEndDate = dr["QueryEndDate"] == DBNull.Value ? null : (DateTime?)dr["QueryEndDate"],
                        AllDay = dr["AllDay"] == DBNull.Value ? null : (bool?)dr["AllDay"],
                        Subject = dr["Subject"] != DBNull.Value ? dr["Subject"].ToString() : null,
                        Location = dr["Location"] != DBNull.Value ? dr["Location"].ToString() : null,
                        Description = dr["Description"] != DBNull.Value ? dr["Description"].ToString() : null,
                        Status = dr["Status"] == DBNull.Value ? null : (int?)dr["Status"],
                        Label = dr["Label"] == DBNull.Value ? null : (int?)dr["Label"],
                        ResourceID = dr["ResourceID"] == DBNull.Value ? null : (int?)dr["ResourceID"],
                        ResourceIDs = dr["ResourceIDs"] != DBNull.Value ? dr["ResourceIDs"].ToString() : null,
                        ReminderInfo = dr["ReminderInfo"] != DBNull.Value ? dr["ReminderInfo"].ToString() : null,
                        RecurrenceInfo = dr["RecurrenceInfo"] != DBNull.Value ? dr["RecurrenceInfo"].ToString() : null,
                        TimeZoneId = dr["TimeZoneId"] != DBNull.Value ? dr["TimeZoneId"].ToString() : null,
                        TicketsId = dr["TicketsId"] == DBNull.Value ? null : Convert.ToInt32(dr["TicketsId"]),
                        OutlookEntryID = dr["OutlookEntryID"] != DBNull.Value ? dr["OutlookEntryID"].ToString() : null,
                        Outlook365CalendarId = dr["Outlook365CalendarId"] != DBNull.Value ? dr["Outlook365CalendarId"].ToString() : null,
                        Outlook365EventId = dr["Outlook365EventId"] != DBNull.Value ? dr["Outlook365EventId"].ToString() : null,
                        Outlook365EventUniqueId = dr["Outlook365EventUniqueId"] != DBNull.Value ? dr["Outlook365EventUniqueId"].ToString() : null,
                        SchedulerLastChangedUTC = dr["SchedulerLastChangedUTC"] == DBNull.Value ? null : DateTime.Parse(dr["SchedulerLastChangedUTC"].ToString()),
                        Outlook365LastChangedUTC = dr["Outlook365LastChangedUTC"] == DBNull.Value ? null : DateTime.Parse(dr["Outlook365LastChangedUTC"].ToString())
                    };

                    appointments.Add(appointment);
                }
            }
            catch (Exception ex)
            {
                // Only the message text goes to the console; the exception is not rethrown and the
                // method still returns the list.
                Console.WriteLine("Fehler beim Laden der Termine: " + ex.Message);
            }

            return appointments;
        }

        private string GetUpdateQuery()
        {
            return "UPDATE Appointments SET " +
                   "Subject = COALESCE(@Subject, Subject), " +
                   "StartDate = COALESCE(@Start, StartDate), " +
                   "EndDate = COALESCE(@Ende, EndDate), " +
                   "Description = COALESCE(@Description, Description), " +
                   "Location = COALESCE(@Location, Location), " +
                   "AllDay = COALESCE(@AllDay, AllDay), " +
                   "Type = COALESCE(@Type, Type), " +
                   "Status = COALESCE(@Status, Status), " +
                   "Label = COALESCE(@Label, Label), " +
                   "ResourceID = COALESCE(@ResourceID, ResourceID), " +
                   "ResourceIDs = COALESCE(@ResourceIDs, ResourceIDs), " +
                   "OutlookEntryID = COALESCE(@OutlookEntryID, OutlookEntryID), " +
                    "QueryStartDate = COALESCE(@QueryStartDate, QueryStartDate), " +
                    "TicketsID = COALESCE(@TicketsID, TicketsID), " +
                    "QueryEndDate = COALESCE(@QueryEndDate, QueryEndDate), " +
                    "Outlook365CalendarId = COALESCE(@Outlook365CalendarId, Outlook365CalendarId), " +
                    "Outlook365EventId = COALESCE(@Outlook365EventId, Outlook365EventId), " +
                    "Outlook365EventUniqueId = COALESCE(@Outlook365EventUniqueId, Outlook365EventUniqueId), " +
                    "Outlook365LastChangedUTC = COALESCE(@Outlook365LastChangedUTC, Outlook365LastChangedUTC), " +
                    "SchedulerLastChangedUTC = COALESCE(@SchedulerLastChangedUTC, SchedulerLastChangedUTC) " +
                    "WHERE ID = @ID";
        }

        private DbParameter[] GetUpdateParameters(int id,CustomAppointment customAppointment)
        {
            return new DbParameter[]
            {
                new SqlParameter("@ID", id),
                new SqlParameter("@Subject", customAppointment.Subject),
                new SqlParameter("@Start", customAppointment.StartDate),
                new SqlParameter("@Ende", customAppointment.EndDate),
                new SqlParameter("@Location", customAppointment.Location),
                new SqlParameter("@AllDay", customAppointment.AllDay),
                new SqlParameter("@Type", customAppointment.Type),
                new SqlParameter("@Status", customAppointment.Status),
                new SqlParameter("@Label", customAppointment.Label),
                new SqlParameter("@ResourceID", customAppointment.ResourceID),
                new SqlParameter("@ResourceIDs", customAppointment.ResourceIDs),
                new SqlParameter("@Description", customAppointment.Description),
                new SqlParameter("@OutlookEntryID",customAppointment.OutlookEntryID),
                new SqlParameter("@QueryStartDate",customAppointment.QueryStartDate),
                new SqlParameter("@QueryEndDate",customAppointment.QueryEndDate),
                new SqlParameter("@TicketsID", customAppointment.TicketsId),
                new SqlParameter("@Outlook365CalendarId", customAppointment.Outlook365CalendarId),
                new SqlParameter("@Outlook365EventId", customAppointment.Outlook365EventId),
                new SqlParameter("@Outlook365EventUniqueId", customAppointment.Outlook365EventUniqueId),
                new SqlParameter("@Outlook365LastChangedUTC", customAppointment.Outlook365LastChangedUTC),
                new SqlParameter("@SchedulerLastChangedUTC", customAppointment.SchedulerLastChangedUTC)
            };
        }

        /// <summary>
        /// True means the statement ran without an exception; unlike the delete methods it does not
        /// report how many rows matched the ID. Any exception is logged and turned into false.
        /// </summary>
        public async Task<bool> UpdateAppointmentAsync(int ID, CustomAppointment updatedAppointment, CancellationToken token = default)
        {
            string query = GetUpdateQuery();
            DbParameter[] parameters = GetUpdateParameters(ID, updatedAppointment);

            try
            {
                await Daten.db.Ticket.UpdateAsync(query, parameters, token);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Aktualisieren des Termins: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Blocking counterpart of UpdateAppointmentAsync with the same query, parameters and
        /// true/false rule; keep both in step when columns change.
        /// </summary>
        public bool UpdateAppointment(int ID, CustomAppointment updatedAppointment)
        {
            string query = GetUpdateQuery();
            DbParameter[] parameters = GetUpdateParameters(ID, updatedAppointment);

            try
            {
                Daten.db.Ticket.Update(query, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Aktualisieren des Termins: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The rows the statement before it changed, in the database's dialect.
        /// </summary>
        private static string RowCount => Daten.db.Ticket.ConnectionType == Database.ConnectionTypes.MySQL ? "ROW_COUNT()" : "@@ROWCOUNT";

        public async Task<bool> DeleteAppointmentAsync(int ID, CancellationToken token = default)
        {
            // Both statements go out in one batch, and the SELECT reports how many rows the DELETE
            // removed, in the syntax RowCount picks. Deleting an ID that does not exist yields 0
            // and so false.
            string query = $"DELETE FROM Appointments WHERE ID = @ID; SELECT {RowCount}";

            DbParameter[] parameters = new DbParameter[]
            {
              new SqlParameter("@ID", ID)
            };

            try
            {
                // Rows[0][0] is the row count from the SELECT; Convert.ToInt32 accepts whichever
                // numeric type the database returns for it, and any exception leads to false.
                int rowsAffected = Convert.ToInt32((await Daten.db.Ticket.SelectAsync(query, parameters, token)).Rows[0][0]);
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Löschen des Termins: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Synchronous counterpart of DeleteAppointmentAsync using Select, with the same batch and
        /// the same result rule.
        /// </summary>
        public bool DeleteAppointment(int ID)
        {
            string query = $"DELETE FROM Appointments WHERE ID = @ID; SELECT {RowCount}";

            DbParameter[] parameters = new DbParameter[]
            {
              new SqlParameter("@ID", ID)
            };

            try
            {
                int rowsAffected = Convert.ToInt32(Daten.db.Ticket.Select(query, parameters).Rows[0][0]);
                return rowsAffected > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Löschen des Termins: " + ex.Message);
                return false;
            }

        }


        /// <summary>
        /// COALESCE(Art,0) treats a NULL Art as 0. With WithUser true, rows with Art 0, 1 or NULL
        /// are returned; with false, only rows with Art 1.
        /// </summary>
        public async Task<List<CustomResource>> LoadResources(bool WithUser, CancellationToken token = default)
        {
            string query;
            if (WithUser)
            {
                query = $"SELECT * FROM Mitarbeiter where COALESCE(Art,0) in (0,1)";
            }
            else
            {
                query = $"SELECT * FROM Mitarbeiter where COALESCE(Art,0) = 1";
            }


            List<CustomResource> resources = new List<CustomResource>();            


            try
            {
                // The query has no parameters, so none are passed.
                foreach (DataRow dr in (await Daten.db.Ticket.SelectAsync(query, null, token)).Rows)
                {
                    // Anmeldename becomes ResourceName; Color is unboxed as int? and Image cast to
                    // a byte array, so those columns must hold exactly those types or the cast
                    // throws, which ends the loop in the catch below with a partial list.
                    var resource = new CustomResource
                    {
                        ID = Convert.ToInt32(dr["ID"]),
                        ResourceName = dr.IsNull("Anmeldename") ? null : dr["Anmeldename"].ToString(),
                        Color = dr.IsNull("Color") ? null : (int?)dr["Color"],
                        Image = dr.IsNull("Image") ? null : (Byte[])dr["Image"]

                    };
                    resources.Add(resource);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Laden der Ressourcen: " + ex.Message);
            }

            return resources;
        }

        /// <summary>
        /// Load all statuses.
        /// </summary>
        public async Task<List<CustomStatus>> LoadStatuses(CancellationToken token = default)
        {
            // Unlike the other load methods nothing is caught here, so a failed query reaches the
            // caller; the DataTable is disposed when the method ends through the using
            // declaration.
            List<CustomStatus> result = new List<CustomStatus>();
            // Columns are read by position below, so the order ID, Bezeichnung in this SELECT must
            // stay as it is.
            string query = "select ID, Bezeichnung from ticket_status ts;";
            using DataTable storedValues = await Daten.db.Ticket.SelectAsync(query, null, default);
            foreach (DataRow row in storedValues.Rows)
            {
                CustomStatus status = new CustomStatus();
                // Field<int> throws if ID is NULL, while Field<string> returns null for a NULL
                // name.
                status.Id = row.Field<int>(0);
                status.Name = row.Field<string>(1);
                result.Add(status);
            }
            return result;
        }

        /// <summary>
        /// Asynchronously inserts an appointment.
        /// </summary>
        /// <param name="appointment">The appointment.</param>
        /// <param name="ct">Abbruchtoken.</param>
        public Task SaveAppointmentAsync(CustomAppointment appointment, CancellationToken ct = default)
        {
            // Wraps the one appointment in a single-element collection so the insert logic lives
            // only in SaveAppointmentsAsync; the appointment's ID is set once the task completes.
            return SaveAppointmentsAsync([appointment], ct);
        }

        /// <summary>
        /// Asynchronously inserts appointments.
        /// </summary>
        /// <param name="appointments">The appointments.</param>
        /// <param name="ct">Abbruchtoken.</param>
        public async Task SaveAppointmentsAsync(ICollection<CustomAppointment> appointments, CancellationToken ct = default)
        {
            // The INSERT does not name the ID column; the value returned by InsertAsync is stored
            // as ID afterwards. ReminderInfo and TimeZoneId are not inserted.
            string query = $"INSERT INTO Appointments (Type, Subject, StartDate, EndDate, AllDay, ResourceID, ResourceIDs, Description, Status, Label, RecurrenceInfo, Location, OutlookEntryID, QueryStartDate, QueryEndDate, TicketsID, Outlook365CalendarId, Outlook365EventId, Outlook365EventUniqueId, Outlook365LastChangedUTC, SchedulerLastChangedUTC) VALUES (@Type, @Subject, @Start, @End, @AllDay, @ResourceID, @ResourceIDs, @Description, @Status, @Label, @RecurrenceInfo, @Location, @OutlookEntryID, @QueryStartDate, @QueryEndDate, @TicketsID, @Outlook365CalendarId, @Outlook365EventId, @Outlook365EventUniqueId, @Outlook365LastChangedUTC, @SchedulerLastChangedUTC)";

            // Appointments are inserted one statement at a time, in collection order. Nothing is
            // caught: if one insert throws, those before it have already been sent and have their
            // ID set, and the rest are not attempted.
            foreach (CustomAppointment customAppointmet in appointments)
            {
                // A blank or whitespace-only Description is sent as null instead of text.
                // Parameter names must match the VALUES list, which uses @Start and @End for the
                // dates.
                DbParameter[] Pars = [
                      new SqlParameter("@Type", customAppointmet.Type),
                      new SqlParameter("@Subject", customAppointmet.Subject),
                      new SqlParameter("@Start", customAppointmet.StartDate),
                      new SqlParameter("@End", customAppointmet.EndDate),
                      new SqlParameter("@AllDay", customAppointmet.AllDay),
                      new SqlParameter("@ResourceID", customAppointmet.ResourceID),
                      new SqlParameter("@ResourceIDs", customAppointmet.ResourceIDs),
                      new SqlParameter("@Description", string.IsNullOrWhiteSpace(customAppointmet.Description) ? null : customAppointmet.Description),
                      new SqlParameter("@Status", customAppointmet.Status),
                      new SqlParameter("@Label", customAppointmet.Label),
                      new SqlParameter("@RecurrenceInfo", customAppointmet.RecurrenceInfo),
                      new SqlParameter("@Location", customAppointmet.Location),
                      new SqlParameter("@OutlookEntryID", customAppointmet.OutlookEntryID),
                      new SqlParameter("@QueryStartDate", customAppointmet.QueryStartDate),
                      new SqlParameter("@QueryEndDate", customAppointmet.QueryEndDate),
                      new SqlParameter("@TicketsID", customAppointmet.TicketsId),
                      new SqlParameter("@Outlook365CalendarId", customAppointmet.Outlook365CalendarId),
                      new SqlParameter("@Outlook365EventId", customAppointmet.Outlook365EventId),
                      new SqlParameter("@Outlook365EventUniqueId", customAppointmet.Outlook365EventUniqueId),
                      new SqlParameter("@Outlook365LastChangedUTC", customAppointmet.Outlook365LastChangedUTC),
                      new SqlParameter("@SchedulerLastChangedUTC", customAppointmet.SchedulerLastChangedUTC)];
                // The value from InsertAsync is written into the caller's own object, so the
                // instances passed in are changed.
                customAppointmet.ID = await Daten.db.Ticket.InsertAsync(query, Pars, ct);
            }
        }

        /// <summary>
        /// Inserts an appointment.
        /// </summary>
        /// <param name="appointment">The appointment.</param>
        public void SaveAppointment(CustomAppointment appointment)
        {
            // Same single-element wrapping as SaveAppointmentAsync, for the blocking path.
            SaveAppointments([appointment]);
        }

        /// <summary>
        /// Inserts appointments.
        /// </summary>
        /// <param name="appointments">The appointments.</param>
        public void SaveAppointments(ICollection<CustomAppointment> appointments)
        {
            // Same INSERT text as in SaveAppointmentsAsync; a column change has to be made in
            // both.
            string query = $"INSERT INTO Appointments (Type, Subject, StartDate, EndDate, AllDay, ResourceID, ResourceIDs, Description, Status, Label, RecurrenceInfo, Location, OutlookEntryID, QueryStartDate, QueryEndDate, TicketsID, Outlook365CalendarId, Outlook365EventId, Outlook365EventUniqueId, Outlook365LastChangedUTC, SchedulerLastChangedUTC) VALUES (@Type, @Subject, @Start, @End, @AllDay, @ResourceID, @ResourceIDs, @Description, @Status, @Label, @RecurrenceInfo, @Location, @OutlookEntryID, @QueryStartDate, @QueryEndDate, @TicketsID, @Outlook365CalendarId, @Outlook365EventId, @Outlook365EventUniqueId, @Outlook365LastChangedUTC, @SchedulerLastChangedUTC)";

            // Same one-by-one loop without a catch as the async version, so a failure stops the
            // remaining inserts.
            foreach (CustomAppointment customAppointmet in appointments)
            {
                // Here a blank or whitespace-only Description is sent as DBNull.Value.
                DbParameter[] Pars = [
                      new SqlParameter("@Type", customAppointmet.Type),
                        new SqlParameter("@Subject", customAppointmet.Subject),
                        new SqlParameter("@Start", customAppointmet.StartDate),
                        new SqlParameter("@End", customAppointmet.EndDate),
                        new SqlParameter("@AllDay", customAppointmet.AllDay),
                        new SqlParameter("@ResourceID", customAppointmet.ResourceID),
                        new SqlParameter("@ResourceIDs", customAppointmet.ResourceIDs),
                        new SqlParameter("@Description", string.IsNullOrWhiteSpace(customAppointmet.Description) ? (object)DBNull.Value : customAppointmet.Description),
                        new SqlParameter("@Status", customAppointmet.Status),
                        new SqlParameter("@Label", customAppointmet.Label),
                        new SqlParameter("@RecurrenceInfo", customAppointmet.RecurrenceInfo),
                        new SqlParameter("@Location", customAppointmet.Location),
                        new SqlParameter("@OutlookEntryID", customAppointmet.OutlookEntryID),
                        new SqlParameter("@QueryStartDate", customAppointmet.QueryStartDate),
                        new SqlParameter("@QueryEndDate", customAppointmet.QueryEndDate),
                        new SqlParameter("@TicketsID", customAppointmet.TicketsId),
                        new SqlParameter("@Outlook365CalendarId", customAppointmet.Outlook365CalendarId),
                        new SqlParameter("@Outlook365EventId", customAppointmet.Outlook365EventId),
                        new SqlParameter("@Outlook365EventUniqueId", customAppointmet.Outlook365EventUniqueId),
                        new SqlParameter("@Outlook365LastChangedUTC", customAppointmet.Outlook365LastChangedUTC),
                        new SqlParameter("@SchedulerLastChangedUTC", customAppointmet.SchedulerLastChangedUTC)];
                // The result of Insert becomes the appointment's ID in the caller's object.
                customAppointmet.ID = Daten.db.Ticket.Insert(query, Pars);
            }
        }

        /// <summary>
        /// Passes the event id straight to dbScheduler and returns its int result unchanged;
        /// nothing is caught here.
        /// </summary>
        internal async Task<int> Office365AppointmentExistsAsync(string outlook365EventId)
        {
            return await dbScheduler.CheckOffice365AppointmentExistsAsync(outlook365EventId);
        }

        /// <summary>
        /// Also hands the work to dbScheduler with the event id as given; any exception it raises
        /// reaches the caller.
        /// </summary>
        internal async Task Office365AppointmentDeleteAsync(string outlook365EventId)
        {
            await dbScheduler.DeleteOffice365AppointmentAsync(outlook365EventId);
        }
    }
}
