/*
 * Saves single edits to tickets (table ticket) and their work steps (table tickets) through the
 * injected ISQL, plus the editors and tags linked to them. Each public method builds its own
 * SqlParameter list, runs one main update, insert or delete, and turns a false or -1 result into a
 * QueryResponse error with a German message. Most ticket-level edits then call UpdateLastUpdate to
 * stamp the ticket's lastUpdate column. Some methods go on to read the ticket title and its
 * assigned employees, then send push notifications through Notification or a release mail through
 * Mail. The acting user's id and name come from the JWT through helper, and the methods share no
 * mutable state between calls.
 */
using System.Data.SqlClient;
using Models;
using Models.Extentions;
using Models.Response;
using OneSignal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Services
{
    public class TicketSaveManager
    {

        /// <summary>
        /// Stores the six dependencies as given, with no null checks; Sql, Notification and Mail
        /// are public read-only properties, the other three stay private fields.
        /// </summary>
        public TicketSaveManager(Models.Interfaces.ISQL sql, Helper helper, AddressManager addressManager, TicketEditInfoManager ticketEditInfoManager, Notification notification, Mail mail)
        {
            Sql = sql;
            this.helper = helper;
            this.addressManager = addressManager;
            this.ticketEditInfoManager = ticketEditInfoManager;

            Notification = notification;
            Mail = mail;
        }

        private readonly Helper helper;

        private readonly AddressManager addressManager;

        private readonly TicketEditInfoManager ticketEditInfoManager;

        public Models.Interfaces.ISQL Sql { get; }

        public Notification Notification { get; }
        public Mail Mail { get; }

        /// <summary>
        /// Accepts only a plain identifier: a letter or underscore followed by letters, digits or
        /// underscores, so "Status_ID" passes while "Status ID", "1abc" or "x;y" fail. This check
        /// matters because the two single-field update methods put the column name straight into
        /// the SQL text, where it cannot be a parameter.
        /// </summary>
        private static bool IsValidColumnName(string columnName)
        {
            return !string.IsNullOrEmpty(columnName) && Regex.IsMatch(columnName, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// Stamps the current server time into lastUpdate of the ticket and, when a work step id is
        /// given, of that work step too. A ticketId of 0 does nothing at all, and a workstepId of 0
        /// updates only the ticket row. The results of both updates are ignored.
        /// </summary>
        public async Task UpdateLastUpdate(int ticketId, int workstepId = 0)
        {
            if (ticketId == 0)
            {
                return;
            }

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@time", DateTime.Now));
            paramList.Add(new SqlParameter("@ticketId", ticketId));

            await Sql.UpdateOrDelete($"update ticket set lastUpdate = @time where ID = @ticketId", paramList);
            if (workstepId == 0)
            {
                return;
            }

            // The same list still holds @time, so the ticket and the work step get exactly the
            // same timestamp.
            paramList.Add(new SqlParameter("@workstepId", workstepId));
            await Sql.UpdateOrDelete($"update tickets set lastUpdate = @time where ID = @workstepId", paramList);
        }

        /// <summary>
        /// Writes one column of a work step row. The column name must pass IsValidColumnName, and
        /// the value is passed as a parameter. A rejected name and a failed update both return the
        /// same generic error.
        /// </summary>
        public async Task<QueryResponse<object>> updateSingleWorkspaceField(string columnName, WorkstepSaveRequest state, object value)
        {
            if (!IsValidColumnName(columnName))
            {
                return new QueryResponse<object>(false, ResponseType.error, $"Beim Speichern ist leider ein Fehler aufgetreten");
            }

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@newState", value));
            paramList.Add(new SqlParameter("@workstepId", state.workstepId));
            // The Berechnen column also sets Berechnen_prozent, which is derived from the value
            // cast to int: 0 gives ", Berechnen_prozent = 0" and any other number, for example 1,
            // gives ", Berechnen_prozent = 100". For every other column the string is empty.
            string calcString = columnName == "Berechnen" ? $", Berechnen_prozent = {((int)value == 0 ? 0 : 100)}" : "";

            if (!await Sql.UpdateOrDelete($"update tickets set {columnName} = @newState {calcString} where id = @workstepId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, $"Beim Speichern ist leider ein Fehler aufgetreten");
            }

            // The lastUpdate stamp is skipped when the request carries no ticket id. When it is
            // stamped, the work step row gets the same time as the ticket.
            if(state.ticketId > 0)
            {
                await UpdateLastUpdate(state.ticketId, state.workstepId);
            }

            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Ticket-level counterpart of updateSingleWorkspaceField: it uses the same column-name
        /// check and the same error messages, and it always stamps lastUpdate on the ticket after
        /// the write succeeds.
        /// </summary>
        public async Task<QueryResponse<object>> updateSingleTicketFiled(string columnName, object newState, int ticketId)
        {
            if (!IsValidColumnName(columnName))
            {
                return new QueryResponse<object>(false, ResponseType.error, $"Beim Speichern ist leider ein Fehler aufgetreten");
            }

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@newState", newState));
            paramList.Add(new SqlParameter("@ticketId", ticketId));

            if (!await Sql.UpdateOrDelete($"update ticket set {columnName} = @newState where id = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, $"Beim Speichern ist leider ein Fehler aufgetreten");
            }

            await UpdateLastUpdate(ticketId);
            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Adds or removes one employee or group as editor of a work step, depending on IsAdd and
        /// IsEmployee. Id, WorkstepId and TicketId must all be non-zero; otherwise nothing is
        /// written and notEnoughData is returned.
        /// </summary>
        public async Task<QueryResponse<object>> updateEmployeeList(ChangeEditor ca)
        {
            if(ca.Id == 0 || ca.WorkstepId == 0 || ca.TicketId == 0)
            {
                return new QueryResponse<object>(false, ResponseType.notEnoughData, "Fehlende Attribute");
            }

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@id", ca.Id));
            paramList.Add(new SqlParameter("@workstepId", ca.WorkstepId));
            paramList.Add(new SqlParameter("@ticketId", ca.TicketId));
            paramList.Add(new SqlParameter("@observer", ca.IsObserver));
            // The same Id value goes into either the Mitarbeiter or the Gruppe column, so
            // IsEmployee decides how the id is read.
            string editorColumn = ca.IsEmployee ? "Mitarbeiter" : "Gruppe";
            
            if (ca.IsAdd)
            {
                // Sql.Insert returning -1 counts as failure. The new row stores both the ticket
                // and the work step, along with the observer flag.
                if (await Sql.Insert($"insert into ticket_bearbeiter(Ticket, Tickets, {editorColumn}, Beobachter) values(@ticketId, @workstepId, @id, @observer)", paramList) == -1)
                {
                    return new QueryResponse<object>(false, ResponseType.error, $"Beim Hinzufügen eines neuen Bearbeiters ist leider ein Fehler aufgetreten.");
                }

                await UpdateLastUpdate(ca.TicketId);

                // Assigning yourself triggers no lookup and no notification.
                if(ca.Id != helper.getIdFromJWT())
                {
                    QueryResponse<DataTable> ticketTableResult = await Sql.Select("select Bezeichnung from ticket where ID = @ticketId", paramList);
                    if (!ticketTableResult.Success)
                    {
                        return new QueryResponse<object>(false, ticketTableResult.Message);
                    }
                    // Only employees are notified, never groups. If the ticket row is not found,
                    // the method still succeeds silently. The title falls back to "Neues Ticket"
                    // for the notification heading.
                    if (ticketTableResult.Data.Rows.Count == 1 && ca.IsEmployee)
                    {
                        await Notification.SendNotifications($"Du wurdest von {helper.getFirstNameFromJWT()} {helper.getLastNameFromJWT()} einem Arbeitsschritt im Ticket \"{ticketTableResult.Data.Rows[0].DBValue<string>("Bezeichnung")}\" zugeordnet.", ticketTableResult.Data.Rows[0].DBValue("Bezeichnung", "Neues Ticket"), new int[] { ca.Id }, new OneSignalAdditionalDataAllocation { ticketId = ca.TicketId });
                    }
                }

                // The type says insertedId, but no id is attached to the response.
                return new QueryResponse<object>(ResponseType.insertedId);
            }
            else
            {
                // The delete matches on work step and editor column only, so it removes every
                // matching row whatever the observer flag is. The ticket id is used just for the
                // lastUpdate stamp.
                if(!await Sql.UpdateOrDelete($"delete from ticket_bearbeiter where Tickets = @workstepId and {editorColumn} = @id", paramList))
                {
                    return new QueryResponse<object>(false, ResponseType.error, $"Beim Löschen eines bestehenden Mitarbeiters ist leider ein Fehler aufgetreten");
                }
                await UpdateLastUpdate(ca.TicketId);
                return new QueryResponse<object>(ResponseType.success);
            }
        }

        /// <summary>
        /// Overwrites an existing text entry in TicketTexteHTML: HTML and plain text, type, sender
        /// and sender address type. The Datum column is reset to the current time, and afterwards
        /// the owning ticket's lastUpdate is stamped.
        /// </summary>
        public async Task<QueryResponse<object>> updateWorkstepContent(WorkstepContent content, int contentId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@content", content.HtmlText));
            paramList.Add(new SqlParameter("@contentId", contentId));
            paramList.Add(new SqlParameter("@plainText", content.plainText));
            paramList.Add(new SqlParameter("@date", DateTime.Now));
            paramList.Add(new SqlParameter("@artId", content.art.Id));
            paramList.Add(new SqlParameter("@addressFrom", content.from.Type));
            
            // Mail entries keep the user-supplied sender text. Any other entry gets the sender
            // description plus the current time, so a description "Telefon" becomes "Telefon / "
            // followed by the time in the server's culture format.
            string fromString = content.IsMail ? content.UserText : content.from.Description + " / " + DateTime.Now.ToString();
            paramList.Add(new SqlParameter("@from", fromString));

            if(!await Sql.UpdateOrDelete($"update TicketTexteHTML set Datum = @date, HTMLText = @content, PlainText = @plainText, Von = @from, Art = @artId, VonAdresse = @addressFrom where id = @contentId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Speichern des Textes ist leider ein Fehler aufgetreten.");
            }

            await UpdateLastUpdate(content.ticketId);
            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Resolves the given address through AddressManager into the id used in this database,
        /// then links that address to the ticket. It returns the resolved id in the success
        /// response.
        /// </summary>
        public async Task<QueryResponse<object>> updateTicketAddress(int addressId, int ticketId, int workstepId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // -1 from the address manager means no address could be obtained; in that case the
            // ticket is left unchanged.
            int addressIdFromDB = await addressManager.addAddressfromManager(addressId);
            if (addressIdFromDB == -1)
            {
                return new QueryResponse<object>(false, ResponseType.error, "Es konnte keine Adresse aus der Datenbank geholt werden.");
            }
            paramList.Add(new SqlParameter("@id", addressIdFromDB));
            paramList.Add(new SqlParameter("@ticketId", ticketId));

            if (!await Sql.UpdateOrDelete("update ticket set Adresse = @id where ID = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Speichern der Addresse ist leider ein Fehler aufgetreten.");
            }

            await UpdateLastUpdate(ticketId);

            // The work step's contact person is cleared only after the ticket address is saved and
            // stamped. If this step fails, the new address stays saved while notEnoughData is
            // returned.
            if (workstepId > 0)
            {
                paramList.Add(new SqlParameter("@workstepId", workstepId));
                if(!await Sql.UpdateOrDelete("update tickets set Ansprechpartner = NULL where ID = @workstepId", paramList))
                {
                    return new QueryResponse<object>(false, ResponseType.notEnoughData, "Der angegebene Arbeitsschritt konnte nicht gefunden werden.");
                }
            }

            return new QueryResponse<object>(ResponseType.success, addressIdFromDB);
        }

        /// <summary>
        /// Resolves a contact person from the manager id and address id, then links it to the work
        /// step and returns the resolved id. Unlike the ticket-level edits, it does not stamp
        /// lastUpdate.
        /// </summary>
        public async Task<QueryResponse<int>> updateTicketContactPerson(int workstepId, int managerId, int addressId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            int contactPersonId = await addressManager.addContactPersonFromManager(managerId, addressId);
            if(contactPersonId == -1)
            {
                return new QueryResponse<int>(false, ResponseType.error, "Es konnte keine Kontaktperson aus der Datenbank geholt werden");
            }
            paramList.Add(new SqlParameter("@workstepId", workstepId));
            paramList.Add(new SqlParameter("@contactPersonId", contactPersonId));

            if (!await Sql.UpdateOrDelete("update tickets set Ansprechpartner = @contactPersonId where ID = @workstepId ", paramList))
            {
                return new QueryResponse<int>(false, ResponseType.error, "Beim Setzen des Ansprechpartners ist leider ein Fehler aufgetreten.");
            }
            return new QueryResponse<int>(ResponseType.success, contactPersonId);
        }

        /// <summary>
        /// Sets a ticket's status and its Abgeschlossen flag, which is copied from that status's
        /// Closed value, then notifies the ticket's other employees.
        /// </summary>
        public async Task<QueryResponse<object>> updateTicketState(int ticketId, int stateId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@ticketId", ticketId));
            paramList.Add(new SqlParameter("@stateId", stateId));

            QueryResponse<List<TicketState>> ticketStates = await ticketEditInfoManager.getAllTicketStates();
            if (!ticketStates.Success)
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Holen der TicketStati ist leider ein Fehler aufgetreten.");
            }
            // The status id must exist in the list loaded from TicketEditInfoManager.
            // SingleOrDefault throws if two states share the id.
            TicketState state = ticketStates.Data.SingleOrDefault(tS => tS.Id == stateId);
            if (state is null)
            {
                return new QueryResponse<object>(false, ResponseType.notFound, "Der angegebene Status konnt leider nicht gefunden werden");
            }
            paramList.Add(new SqlParameter("@isFinish", state.Closed));

            if (!await Sql.UpdateOrDelete("update ticket set Status_ID = @stateId, Abgeschlossen = @isFinish where ID = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Speichern des Ticketstatus ist einer ein Fehler aufgetreten.");
            }

            await UpdateLastUpdate(ticketId);

            QueryResponse<DataTable> ticketTableResult = await Sql.Select("select Bezeichnung from ticket where ID = @ticketId", paramList);
            if (!ticketTableResult.Success)
            {
                return new QueryResponse<object>(false, ticketTableResult.Message);
            }

            // The current user is excluded, and rows without an employee, such as group editors,
            // are filtered out by the query. DISTINCT means each employee appears once even when
            // assigned to several work steps.
            paramList.Add(new SqlParameter("@userId", helper.getIdFromJWT()));
            QueryResponse<DataTable> ticketUserTable = await Sql.Select("select DISTINCT mitarbeiter from ticket_bearbeiter where Ticket = @ticketId and mitarbeiter is not null and mitarbeiter != @userId", paramList);
            List<int> employees = new List<int>();
            if (!ticketUserTable.Success)
            {
                return new QueryResponse<object>(false, ticketUserTable.Message);
            }
            foreach(DataRow rows in ticketUserTable.Data.Rows)
            {
                employees.Add(rows.DBValue<int>("mitarbeiter"));
            }
            // The notification goes out only when the ticket title was found. The list of
            // employees passed to it may be empty.
            if (ticketTableResult.Data.Rows.Count == 1)
            {
                await Notification.SendNotifications($"{helper.getFirstNameFromJWT()} {helper.getLastNameFromJWT()} hat den Status im Ticket \"{ticketTableResult.Data.Rows[0].DBValue<string>("Bezeichnung")}\" geändert.", "Ticketstatus geändert", employees.ToArray(), new OneSignalAdditionalDataStateChange { ticketId = ticketId});
            }

            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Saves a work step's appointment time, location and auto-reminder flag. When the
        /// appointment is active, it then notifies the work step's other employees.
        /// </summary>
        public async Task<QueryResponse<object>> updateAppointment(int workstepId, Appointment appointment)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@workstepid", workstepId));
            // An inactive appointment clears Erinnerung to NULL and sets AutoErinnerung to 0. An
            // active one parses TimeAsIsoString with DateTime.Parse, which throws on text it
            // cannot parse.
            paramList.Add(new SqlParameter("@reminder", appointment.Active ? DateTime.Parse(appointment.TimeAsIsoString) : DBNull.Value));
            paramList.Add(new SqlParameter("@location", appointment.Location));
            paramList.Add(new SqlParameter("@autoReminder", appointment.Active ? 1 : 0));

            if (!await Sql.UpdateOrDelete("update tickets set Erinnerung = @reminder, Termin_Ort = @location, AutoErinnerung = @autoReminder where ID = @workstepid ", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Fehler beim Speichern des Termines. Bitte versuchen Sie es erneut.");
            }

            if (appointment.Active)
            {
                paramList.Add(new SqlParameter("@userId", helper.getIdFromJWT()));
                // The ticket title is found through the work step's TICKETID, because this method
                // receives only the work step id.
                QueryResponse<DataTable> ticketTableResult = await Sql.Select("select t.Bezeichnung from ticket t left join tickets ts on ts.TICKETID = t.ID where ts.ID = @workstepid", paramList);
                if (!ticketTableResult.Success)
                {
                    return new QueryResponse<object>(false, ticketTableResult.Message);
                }

                // Unlike updateTicketState, the recipients here are limited to editors of this one
                // work step.
                QueryResponse<DataTable> ticketUserTable = await Sql.Select("select DISTINCT mitarbeiter from ticket_bearbeiter where tickets = @workstepid and mitarbeiter is not null and mitarbeiter != @userId", paramList);
                List<int> employees = new List<int>();
                if (!ticketUserTable.Success)
                {
                    return new QueryResponse<object>(false, ticketUserTable.Message);
                }
                foreach (DataRow rows in ticketUserTable.Data.Rows)
                {
                    employees.Add(rows.DBValue<int>("mitarbeiter"));
                }

                // An unknown work step has no ticket title: then no one is notified.
                if (ticketTableResult.Data.Rows.Count == 1)
                {
                    await Notification.SendNotifications($"{helper.getFirstNameFromJWT()} {helper.getLastNameFromJWT()} hat dem Ticket \"{ticketTableResult.Data.Rows[0].DBValue<string>("Bezeichnung")}\" einen neuen Termin zugeordnet.", "Neuer Termin", employees.ToArray(), new OneSignalAdditionalDataAppointmentChange { workstepId = workstepId, time = DateTime.Parse(appointment.TimeAsIsoString)});
                }
            }

            return new QueryResponse<object>(ResponseType.insertedId);
        }

        /// <summary>
        /// Renames a work step. Unlike updateTicketName, it does not stamp lastUpdate.
        /// </summary>
        public async Task<QueryResponse<object>> updateWorkstepName(int workstepId, string name)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@workstepId", workstepId));
            paramList.Add(new SqlParameter("@name", name));
            if (!await Sql.UpdateOrDelete("update tickets set Bezeichnung = @name where id = @workstepId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Speichern des neuen Namens des Arbeitsschrittes ist leider ein uerwarteter Fehler aufgetreten.");
            }
            return new QueryResponse<object>(ResponseType.success);
        }

        public async Task<QueryResponse<object>> updateTicketName(int ticketId, string name)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@ticketId", ticketId));
            paramList.Add(new SqlParameter("@name", name));

            if (!await Sql.UpdateOrDelete("update ticket set Bezeichnung = @name where id = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Speichern des neuen Namens des Tickets ist leider ein unerwarteter Fehler aufgetreten.");
            }

            await UpdateLastUpdate(ticketId);

            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Sets the ticket's online-release flag and stamps lastUpdate. A release mail is sent only
        /// when releasing (state true), when sendMailToContactPerson is set and when a positive
        /// contact person id is given.
        /// </summary>
        public async Task<QueryResponse<object>> updateOnlineRelease(int ticketId, bool state, bool sendMailToContactPerson = false, int contactPersonId = 0, string serverURL = "")
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@ticketId", ticketId),
                new SqlParameter("@state", state),
                new SqlParameter("@contactPersonId", contactPersonId)
            };

            if(!await Sql.UpdateOrDelete("update ticket set OnlineFreigabe = @state where id = @ticketId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Freigeben des Tickets ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später noch einmal.");
            }

            await UpdateLastUpdate(ticketId);
            if (state && sendMailToContactPerson && contactPersonId > 0)
            {
                // The join condition uses the parameter rather than a column of the contact
                // person, so a row exists only if both the contact person and the ticket exist.
                QueryResponse<DataTable> contactPersonResult = await Sql.Select("select a.EMail, t.Bezeichnung from Ansprechpartner a join ticket t on t.ID = @ticketId where a.id = @contactPersonId", paramList);
                if (!contactPersonResult.Success)
                {
                    return new QueryResponse<object>(false, contactPersonResult.Message);
                }
                if (contactPersonResult.Data.Rows.Count == 0)
                {
                    return new QueryResponse<object>(false, ResponseType.notFound, "Der angegebene Ansprechpartner konnte leider nicht gefunden werden.");
                }
                QueryResponse<object> sendMailResult = await Mail.sendContactpersonTicketReleaseMail(serverURL, contactPersonResult.Data.Rows[0].DBValue<string>("Bezeichnung"), contactPersonResult.Data.Rows[0].DBValue<string>("EMail"));
                if (!sendMailResult.Success)
                {
                    // By this point the release flag is already saved. A failed mail returns the
                    // mail response with its type changed to notEnoughData, keeping its own
                    // message.
                    sendMailResult.ResponseType = ResponseType.notEnoughData;
                    return sendMailResult;
                }
            }

            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Writes the work step's target time, SollZeit, as given. There is no range check and no
        /// lastUpdate stamp.
        /// </summary>
        public async Task<QueryResponse<object>> updateTargetTime(int workstepId, int targettime)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@workstepId", workstepId),
                new SqlParameter("@targettime", targettime)
            };

            if(!await Sql.UpdateOrDelete("update tickets set SollZeit = @targettime where ID = @workstepId", paramList))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Beim Freigeben des Tickets ist leider ein Fehler aufgetreten.Bitte versuchen Sie es später noch einmal.");
            }

            return new QueryResponse<object>(ResponseType.success);
        }

        /// <summary>
        /// Links a tag to a work step through nm_stichworte. A tagId of 0 or less is rejected,
        /// while the work step id is not checked.
        /// </summary>
        public async Task<QueryResponse<object>> addTicketTag(int workstepId, int tagId)
        {
            if(tagId <= 0)
            {
                return new QueryResponse<object>(false, ResponseType.notEnoughData, "Bitte geben Sie eine Tag-Id an");
            }
            if(await Sql.Insert("insert into nm_stichworte (Stichwort, TicketsID) values(@tagId, @workstepId)", new List<SqlParameter>
            {
                new SqlParameter("@tagId", tagId),
                new SqlParameter("@workstepId", workstepId)
            }) == -1)
            {
                return new QueryResponse<object>(false, ResponseType.error, "Fehler beim Zuweisen eines Ticket-Tags. Bitte versuchen Sie es später erneut");
            }

            return new QueryResponse<object>(ResponseType.insertedId);
        }

        public async Task<QueryResponse<object>> removeTicketTag(int workstepId, int tagId)
        {
            if (tagId <= 0)
            {
                return new QueryResponse<object>(false, ResponseType.notEnoughData, "Bitte geben Sie eine Tag-Id an");
            }
            // Removes every row that links this tag to this work step. The same tagId check
            // applies as when adding.
            if (!await Sql.UpdateOrDelete("Delete from nm_stichworte where Stichwort = @tagId and TicketsID = @workstepId", new List<SqlParameter>
            {
                new SqlParameter("@tagId", tagId),
                new SqlParameter("@workstepId", workstepId)
            }))
            {
                return new QueryResponse<object>(false, ResponseType.error, "Fehler beim Löschen des Tags. Bitte versuchen Sie es später erneut.");
            }

            return new QueryResponse<object>(ResponseType.success);
        }
    }
}
