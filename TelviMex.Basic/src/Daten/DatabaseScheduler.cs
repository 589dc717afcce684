/*
 * Stores and loads employee mail data and calendar appointments through SqlKata queries, where an
 * appointment points to its recurrence pattern by RecurrencePatternId and attendees point to their
 * appointment by AppointmentId. Saving writes the pattern first, then the appointment, then one
 * row per attendee. Updating rewrites the pattern and appointment rows and then replaces all
 * attendee rows. Reading collects appointments by organizer or attendee mail address and then
 * fills in each appointment's pattern and attendees with further queries. No method here uses a
 * transaction, and each query runs on its own factory.
 */
using TelviMex.Basic.DTO.Scheduling;
using TelviMex.Basic.DTO.User;
using SqlKata.Execution;

namespace TelviMex.Basic.Daten
{
	public class DatabaseScheduler
	{
		/// <summary>
		/// Only ID, E_Mail and Office365OdataDeltaLink are filled, so the other User properties
		/// keep their defaults, and a missing ID gives null.
		/// </summary>
		public async Task<User> LoadUser4Office365Async(int userID)
		{
			// Every call in this class builds a new factory and therefore a new connection.
			return await db.Ticket.GetQueryFactory().Query("mitarbeiter").Select("ID", "E_Mail", "Office365OdataDeltaLink").Where("ID", "=", userID).FirstOrDefaultAsync<User>();
		}
		public async Task<IEnumerable<int>> GetUserIDsWithMailAsync()
		{
			// Only rows with Art "0" and a non-empty E_Mail are returned.
			return await db.Ticket.GetQueryFactory().Query("mitarbeiter").Select("ID").Where("Art", "=", "0")
				.WhereNotNull("E_Mail").Where("E_Mail", "<>", "").GetAsync<int>();
		}
		/// <summary>
		/// Only the Office365OdataDeltaLink column of the row with user.Id is set, because the
		/// anonymous object's property names become the column list.
		/// </summary>
		public async Task SaveUserOffie365Async(User user)
		{
			await db.Ticket.GetQueryFactory().Query("mitarbeiter").Where("ID", "=", user.Id).UpdateAsync(
				new
				{
					user.Office365OdataDeltaLink
				});
		}
		public async Task<int> CheckOffice365AppointmentExistsAsync(string outlook365EventId)
		{
			// Reading as int? lets a missing row come back as null instead of 0, and when several
			// rows share the event id the first one is taken.
			var id = await db.Ticket.GetQueryFactory().Query("appointments").Select("ID").Where("Outlook365EventId", outlook365EventId).FirstOrDefaultAsync<int?>();
			// -1 means no appointment carries this event id.
			return id ?? -1;
		}
		public async Task DeleteOffice365AppointmentAsync(string outlook365EventId)
		{
			// Deletes every appointment row carrying this event id; SqlKata's two-argument Where
			// compares with "=", so this matches the method below.
			await db.Ticket.GetQueryFactory().Query("appointments").Where("Outlook365EventId", outlook365EventId).DeleteAsync();
		}

		public async Task DeleteAppointmentAsyncAsync(string outlook365EventId)
		{
			await db.Ticket.GetQueryFactory().Query("appointments").Where("Outlook365EventId", "=", outlook365EventId).DeleteAsync();

		}

		/// <summary>
		/// Runs as separate statements with no transaction: the pattern goes in first so its id can
		/// be stored on the appointment, and attendees go in last. A failure partway leaves the
		/// earlier rows in place. The ids are written back into the passed object.
		/// </summary>
		public async Task<CalendarAppointment> SaveAppointmentAsync(CalendarAppointment appointment)
		{
			// Insert the recurrence pattern if it exists
			if (appointment.RecurrencePattern != null)
			{
				// InsertGetIdAsync returns the generated key of the new pattern row.
				int recurrencePatternId = await db.Ticket.GetQueryFactory().Query("recurrencepatterns").InsertGetIdAsync<int>(new
				{
					appointment.RecurrencePattern.PatternType,
					appointment.RecurrencePattern.Recurrence_interval,
					appointment.RecurrencePattern.DaysOfWeek,
					appointment.RecurrencePattern.DayOfMonth,
					appointment.RecurrencePattern.Month,
					appointment.RecurrencePattern.StartDate,
					appointment.RecurrencePattern.EndDate,
					appointment.RecurrencePattern.NumberOfOccurrences
				});
				// Setting the id here makes the appointment insert below store the link; without a
				// pattern the id is written as the caller left it.
				appointment.RecurrencePatternId = recurrencePatternId;
			}

			int appointmentId = await db.Ticket.GetQueryFactory().Query("appointments").InsertGetIdAsync<int>(new
			{
				appointment.Outlook365EventId,
				appointment.Subject,
				appointment.StartDate,
				appointment.EndDate,
				appointment.Location,
				appointment.IsAllDay,
				appointment.Body,
				appointment.Importance,
				appointment.ShowAs,
				appointment.Organizer,
				appointment.IsOnlineMeeting,
				appointment.OnlineMeetingUrl,
				appointment.ReminderMinutesBeforeStart,
				appointment.CreatedDateTime,
				appointment.LastModifiedDateTime,
				appointment.ICalUId,
				appointment.HasAttachments,
				appointment.RecurrencePatternId,
				appointment.IsCancelled
			});

			// The new ID is needed for the attendee rows' AppointmentId and is also returned to
			// the caller in the same object.
			appointment.ID = appointmentId;

			// Insert attendees
			if (appointment.Attendees != null && appointment.Attendees.Any())
			{
				foreach (var attendee in appointment.Attendees)
				{
					// One insert per attendee, each run as a separate statement.
					await db.Ticket.GetQueryFactory().Query("attendees").InsertAsync(new
					{
						AppointmentId = appointment.ID,
						attendee.Email,
						attendee.Name,
						attendee.ResponseStatus,
						attendee.ResponseRequested
					});
				}
			}

			return appointment;
		}

		/// <summary>
		/// Example: appointment 7 arrives with a pattern but no RecurrencePatternId, and its stored
		/// RecurrencePatternId is null, so a pattern row holding only PatternType is inserted, say
		/// as 12; the update below then fills row 12 in full and the appointment update writes 12
		/// into row 7.
		/// </summary>
		public async Task UpdateAppointmentAsync(CalendarAppointment appointment)
		{
			// The sync knows only the appointment's ID: its pattern is the one stored with it, or a
			// new row, written in full below, when it had none.
			if (appointment.RecurrencePattern != null)
				appointment.RecurrencePatternId ??= await db.Ticket.GetQueryFactory().Query("appointments").Where("ID", appointment.ID).Select("RecurrencePatternId").FirstOrDefaultAsync<int?>()
					?? await db.Ticket.GetQueryFactory().Query("recurrencepatterns").InsertGetIdAsync<int>(new { appointment.RecurrencePattern.PatternType });

			// Update the recurrence pattern if it exists
			if (appointment.RecurrencePattern != null && appointment.RecurrencePatternId.HasValue)
			{
				// When RecurrencePattern is null the pattern row is left as it is.
				await db.Ticket.GetQueryFactory().Query("recurrencepatterns").Where("ID", appointment.RecurrencePatternId.Value).UpdateAsync(new
				{
					appointment.RecurrencePattern.PatternType,
					appointment.RecurrencePattern.Recurrence_interval,
					appointment.RecurrencePattern.DaysOfWeek,
					appointment.RecurrencePattern.DayOfMonth,
					appointment.RecurrencePattern.Month,
					appointment.RecurrencePattern.StartDate,
					appointment.RecurrencePattern.EndDate,
					appointment.RecurrencePattern.NumberOfOccurrences
				});
			}

			// Every listed column is overwritten, including CreatedDateTime, so the caller must
			// pass the full appointment and not just the changed fields.
			await db.Ticket.GetQueryFactory().Query("appointments").Where("ID", appointment.ID).UpdateAsync(new
			{
				appointment.Outlook365EventId,
				appointment.Subject,
				appointment.StartDate,
				appointment.EndDate,
				appointment.Location,
				appointment.IsAllDay,
				appointment.Body,
				appointment.Importance,
				appointment.ShowAs,
				appointment.Organizer,
				appointment.IsOnlineMeeting,
				appointment.OnlineMeetingUrl,
				appointment.ReminderMinutesBeforeStart,
				appointment.CreatedDateTime,
				appointment.LastModifiedDateTime,
				appointment.ICalUId,
				appointment.HasAttachments,
				appointment.RecurrencePatternId,
				appointment.IsCancelled
			});

			// Delete existing attendees and re-insert them
			await db.Ticket.GetQueryFactory().Query("attendees").Where("AppointmentId", appointment.ID).DeleteAsync();
			// The delete above has already run, so a null or empty list leaves the appointment
			// with no attendees.
			if (appointment.Attendees != null && appointment.Attendees.Any())
			{
				foreach (var attendee in appointment.Attendees)
				{
					await db.Ticket.GetQueryFactory().Query("attendees").InsertAsync(new
					{
						AppointmentId = appointment.ID,
						attendee.Email,
						attendee.Name,
						attendee.ResponseStatus,
						attendee.ResponseRequested
					});
				}
			}
		}

		// Delete an appointment by its ID
		public async Task DeleteAppointmentAsync(int appointmentId)
		{
			// Only the appointment row is deleted; this method issues no delete for its attendees
			// or pattern.
			await db.Ticket.GetQueryFactory().Query("appointments").Where("ID", appointmentId).DeleteAsync();
		}

		/// <summary>
		/// An unknown employee gives an empty mail string, which the two queries then match
		/// against.
		/// </summary>
		public async Task<List<CalendarAppointment>> GetEmployeeAppointmentsAsync(int employeeId, DateTime startDate, DateTime endDate, CancellationToken token = default)
		{
			// The sync stores organizer and attendees by their mail address.
			var mail = (await LoadUser4Office365Async(employeeId))?.E_Mail ?? "";

			// Query for appointments organized by the employee
			var queryOrganizer = db.Ticket.GetQueryFactory().Query("appointments")
					.Select("ID", "Outlook365EventId", "Subject", "StartDate", "EndDate", "Location", "IsAllDay", "Body", "Importance", "ShowAs", "Organizer", "IsOnlineMeeting", "OnlineMeetingUrl", "ReminderMinutesBeforeStart", "CreatedDateTime", "LastModifiedDateTime", "ICalUId", "HasAttachments", "RecurrencePatternId", "IsCancelled")
					.Where("Organizer", mail)
					.WhereBetween("StartDate", startDate, endDate);

			// Query for appointments where the employee is an attendee
			var queryAttendee = db.Ticket.GetQueryFactory().Query("appointments")
				.Join("attendees", "appointments.ID", "attendees.AppointmentId")
				.Select("appointments.ID", "Outlook365EventId", "Subject", "StartDate", "EndDate", "Location", "IsAllDay", "Body", "Importance", "ShowAs", "Organizer", "IsOnlineMeeting", "OnlineMeetingUrl", "ReminderMinutesBeforeStart", "CreatedDateTime", "LastModifiedDateTime", "ICalUId", "HasAttachments", "RecurrencePatternId", "IsCancelled")
				.Where("attendees.Email", mail)
				.WhereBetween("StartDate", startDate, endDate);

			// BETWEEN includes both ends and only StartDate is tested, so an appointment that
			// started before startDate is not returned even if it is still running.
			var organizerAppointments = await queryOrganizer.GetAsync<CalendarAppointment>();
			// UnionBy keeps the organizer results first and drops later items whose ID was already
			// seen: organizer IDs 3 and 5 and attendee IDs 5 and 8 give 3, 5, 8.
			var attendeeAppointments = await queryAttendee.GetAsync<CalendarAppointment>();

			// Merge both appointments
			var appointments = organizerAppointments.UnionBy(attendeeAppointments, appointment => appointment.ID).ToList();

			// Load attendees and recurrence patterns for each appointment
			foreach (var appointment in appointments)
			{
				// Each appointment costs one attendee query plus one pattern query when it has a
				// pattern: 10 appointments with 4 patterns run 14 more queries.
				if (appointment.RecurrencePatternId.HasValue)
				{
					appointment.RecurrencePattern = await GetRecurrencePatternAsync(appointment.RecurrencePatternId.Value);
				}
				// The list holds all attendees of the appointment, not only the employee whose
				// mail matched.
				appointment.Attendees = await GetAttendeesAsync(appointment.ID);
			}

			return appointments;
		}

		public async Task<List<Attendee>> GetAttendeesAsync(int appointmentId)
		{
			var query = db.Ticket.GetQueryFactory().Query("attendees")
				.Select("ID", "AppointmentId", "Email", "Name", "ResponseStatus", "ResponseRequested")
				.Where("AppointmentId", appointmentId);
			var attendees = await query.GetAsync<Attendee>();
			// No matching rows give an empty list.
			return attendees.ToList();
		}

		public async Task<RecurrencePattern> GetRecurrencePatternAsync(int recurrencePatternId)
		{
			var query = db.Ticket.GetQueryFactory().Query("recurrencepatterns")
				.Select("ID", "PatternType", "Recurrence_interval", "DaysOfWeek", "DayOfMonth", "Month", "StartDate", "EndDate", "NumberOfOccurrences")
				.Where("ID", recurrencePatternId);

			// Null when no pattern row has this ID.
			return await query.FirstOrDefaultAsync<RecurrencePattern>();
		}
	}
}
