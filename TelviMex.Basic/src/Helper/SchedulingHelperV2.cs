/*
 * Wraps scheduling data access: appointment update, delete and save go through one
 * DatabaseScheduler instance kept in a field, while resources (employee rows) and ticket statuses
 * are read with direct SQL through the shared Ticket database object and mapped into DTOs. Update,
 * both delete overloads and resource loading catch exceptions and write a console message; update
 * and delete then return false. Saving and status loading let exceptions reach the caller. The
 * Office 365 members forward an external event ID to the scheduler unchanged.
 */
using System.Data;
using TelviMex.Basic.DTO.Scheduling;
using TelviMex.Basic.Daten;
using OpenAI.Chat;
using Microsoft.Win32;

namespace TelviMex.Basic.Helper
{
    public class SchedulingHelperV2
    {
        /// <summary>
        /// One scheduler instance per helper object, reused by every appointment and Office 365
        /// call on it.
        /// </summary>
        DatabaseScheduler dbScheduler = new DatabaseScheduler();

        public async Task<List<CalendarAppointment>> LoadAppointmentsAsync(DateTime startDate, DateTime endDate, int[] userIds = null, CancellationToken token = default)
        {
            return new List<CalendarAppointment>();
        }

        /// <summary>
        /// Updates the appointment with the given ID; the token is not used. Errors are logged and
        /// reported as false.
        /// </summary>
        public async Task<bool> UpdateAppointmentAsync(int ID, CalendarAppointment updatedAppointment, CancellationToken token = default)
        {
            try
            {
                // The ID argument overwrites whatever ID the object carried, so the caller's
                // appointment instance is changed too.
                updatedAppointment.ID = ID;
               await dbScheduler.UpdateAppointmentAsync(updatedAppointment);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Aktualisieren des Termins: " + ex.Message);
                return false;
            }
        }

        public async Task<bool> DeleteAppointmentAsync(int ID, CancellationToken token = default)
        {
            try
            {
                await dbScheduler.DeleteAppointmentAsync(ID);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Löschen des Termins: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Same behaviour as the overload above; only the logged message differs.
        /// </summary>
        public async Task<bool> DeleteAppointmentAsync(int ID)
        {
            try
            {
                await dbScheduler.DeleteAppointmentAsync(ID);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim synchronen Löschen des Termins: " + ex.Message);
                return false;
            }
        }


        public async Task<List<CustomResource>> LoadResources(bool WithUser, CancellationToken token = default)
        {

            string sql;
            // COALESCE treats a null Art as 0, so with WithUser true rows with Art null, 0 or 1
            // are returned, and with false only rows with Art = 1.
            if (WithUser)
            {
                sql = "SELECT * FROM Mitarbeiter where COALESCE(Art,0) in (0,1)";
            }
            else
            {
                sql = "SELECT * FROM Mitarbeiter where COALESCE(Art,0) = 1";
            }
            List<CustomResource> resources = new List<CustomResource>();
            // On any failure the method still returns, holding whatever rows were mapped before
            // the exception.
            try
            {


                System.Data.DataTable table = await TelviMex.Basic.Daten.db.Ticket.SelectAsync(sql, null, token);
                foreach (System.Data.DataRow row in table.Rows)
                {

                    CustomResource resource = new CustomResource
                    {
                        ID = Convert.ToInt32(row["ID"]),
                        ResourceName = row.IsNull("Anmeldename") ? null : row["Anmeldename"].ToString(),
                        Color = row.IsNull("Color") ? null : (int?)row["Color"],
                        Image = row.IsNull("Image") ? null : (byte[])row["Image"]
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
        public async Task<List<CustomStatus>> LoadStatuses(CancellationToken token = default)
        {
            var result = new List<CustomStatus>();

            string sql = "select ID, Bezeichnung from ticket_status ts;";

            // Columns are read by position, so ID must stay first and Bezeichnung second in the
            // SELECT. There is no catch here, so database errors propagate.
            using (DataTable statuses = await Daten.db.Ticket.SelectAsync(sql, null, default))
            {
                foreach (DataRow dr in statuses.Rows)
                {
                    var status = new CustomStatus
                    {
                        Id = dr.Field<int>(0),
                        Name = dr.Field<string>(1)

                    };
                    result.Add(status);
                }
                return result;
            }
        }


        /// <summary>
        /// Wraps the single appointment in a one-element array, so the result is that same
        /// appointment object.
        /// </summary>
        public Task<CalendarAppointment> SaveAppointmentAsync(CalendarAppointment appointment, CancellationToken ct = default) => SaveAppointmentsAsync(new[] { appointment }, ct);
        public async Task<CalendarAppointment> SaveAppointmentsAsync(ICollection<CalendarAppointment> appointments, CancellationToken ct = default)

        {
            foreach (var appointment in appointments)
            {
                // A positive ID means an existing record to update; ID 0 or a negative ID is
                // inserted as new.
                if (appointment.ID > 0)
                {
                    await dbScheduler.UpdateAppointmentAsync(appointment);
                }
                else
                {
                    await dbScheduler.SaveAppointmentAsync(appointment);


                }
            }
            // Returns the first input object, not a reloaded record; an empty collection yields
            // null.
            return appointments.FirstOrDefault();
        }


        /// <summary>
        /// Pass-through that returns the scheduler's integer result for the given event ID.
        /// </summary>
        internal async Task<int> Office365AppointmentExistsAsync(string outlook365EventId)
        {
            return await dbScheduler.CheckOffice365AppointmentExistsAsync(outlook365EventId);
        }

        internal async Task Office365AppointmentDeleteAsync(string outlook365EventId)
        {
            await dbScheduler.DeleteOffice365AppointmentAsync(outlook365EventId);

        }
    }


}
