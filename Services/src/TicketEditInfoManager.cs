/*
 * Serves the ticket system's settings area. Each public method takes a request model, runs
 * parameterized SQL through the injected ISQL or writes application settings, and wraps the
 * outcome in a QueryResponse that carries a ResponseType and either data or a German error
 * message. Reads turn DataRows into models using DBValue defaults, and writes treat an insert id
 * of -1 or a false update result as failure. Arts, states, employees and tags are deleted only by
 * marking them, with Art = 255 or Geloescht = 1. Employee create and update run their steps in a
 * fixed order and return at the first failing step, keeping any earlier writes.
 */
using TelviMex.Basic;
using TelviMex.Basic.Logic.Rechte;
using ObdaLia;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.Extentions;
using Models.Interfaces;
using Models.Response;
using Models.Super;
using Models.Swagger;
using Models.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    /// <summary>
    /// Besides the database flag set once in the constructor and the rights helper, the manager
    /// keeps no state of its own. Every method works from its arguments, the database and the
    /// shared settings objects.
    /// </summary>
    public class TicketEditInfoManager
    {
        public ISQL Sql { get; }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// updateEmailSettings replaces MailSettings on this instance, and getEmailSettings returns
        /// that same object.
        /// </summary>
        public Mail Mail { get; set; }

        public PaymentService PaymentService { get; }

        /// <summary>
        /// UpdateCustomerLogin overwrites CustomerLoginSettings on this service, and
        /// GetCustomerLoginSettings returns it.
        /// </summary>
        public CustomerLoginService CustomerLoginService { get; }

        /// <summary>
        /// This instance is used only for reading the Standalone:isStandalone flag in
        /// createEmployee. Settings writes go through the static AddOrUpdateAppSetting on the type
        /// instead.
        /// </summary>
        public AppSettingsHelper AppSettingsHelper { get; }

        public WebSocketApiController.WebSocketConnection WebSocketConnection { get; }

        /// <summary>
        /// Set once from the TicketsystemDBTypes setting. Any value other than exactly "MSSQL",
        /// including a missing setting, leaves it false.
        /// </summary>
        private bool isMSSQL;

        /// <summary>
        /// A single rights helper per manager instance, used to read, default and save an
        /// employee's rights by employee id.
        /// </summary>
        private cl_RechteCode permissionSrv = new();

        public TicketEditInfoManager(ISQL sql, IConfiguration configuration, Mail mail, PaymentService paymentService, CustomerLoginService customerLoginService, AppSettingsHelper appSettingsHelper, WebSocketApiController.WebSocketConnection webSocketConnection)
        {
            Sql = sql;
            Configuration = configuration;
            Mail = mail;
            PaymentService = paymentService;
            CustomerLoginService = customerLoginService;
            AppSettingsHelper = appSettingsHelper;
            WebSocketConnection = webSocketConnection;
            isMSSQL = Configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
        }

        #region TicketArts

        /// <summary>
        /// searchText is wrapped in % so it matches anywhere in Bezeichnung. A null searchText
        /// concatenates as empty, giving "%%", which matches every row with a non-null Bezeichnung.
        /// Any % or _ the user types still act as LIKE wildcards.
        /// </summary>
        public async Task<QueryResponse<List<Art>>> getAllArts(string searchText)
        {
            var queryResult = await Sql.Select("select ID, Art, Bezeichnung, Intervall, OberArt, Berechnen, Icon_index from Ticket_Art where Bezeichnung like @searchText", new()
            {
                new SqlParameter("@searchText", "%" + searchText + "%")
            });

            if (!queryResult.Success)
            {
                return new(false, ResponseType.InternalServerError, queryResult.Message);
            }

            List<Art> allArts = new();

            foreach (DataRow row in queryResult.Data.Rows)
            {
                // ID is cast directly, so a NULL ID throws. The other columns fall back to the
                // defaults given, so a NULL Intervall becomes 1 and a NULL OberArt becomes 0.
                // Berechnen is read through the two-type overload with !isMSSQL, so the reading
                // path depends on the configured database type.
                allArts.Add(new(
                    (int)row["ID"],
                    row.DBValue<int>("Art", 0),
                    row.DBValue<string>("Bezeichnung"),
                    row.DBValue<int>("Intervall", 1),
                    row.DBValue<int>("Oberart", 0),
                    row.DBValue<int, short>("Berechnen", !isMSSQL, 0),
                    row.DBValue<int>("Icon_index", 0)));
            }

            return new(ResponseType.Ok, allArts);
        }

        /// <summary>
        /// Type 0 is a ticket category, which stores its parent, calculate flag and interval. Any
        /// other type stores only its icon index, and the category columns are left out of the
        /// insert.
        /// </summary>
        public async Task<QueryResponse<Art>> createArt(Art art)
        {
            List<SqlParameter> parameters = new()
            {
                new SqlParameter("@art", art.Type),
                new SqlParameter("@description", art.Description)
            };

            int resultId = 0;

            // Ticket Category
            if (art.Type== 0)
            {
                // A ParentId of -1 means no parent and is written as NULL. Any other value,
                // including 0, is stored as given.
                parameters.Add(new SqlParameter("@mainArt", art.ParentId == -1 ? DBNull.Value : art.ParentId));
                parameters.Add(new SqlParameter("@calculate", art.ToCalculate));
                // Only a positive interval is stored. For example, Interval 7 inserts 7, while
                // Interval 0 or a negative value inserts NULL, which getAllArts later reads back
                // as 1.
                parameters.Add(new SqlParameter("@intervall", art.Interval  > 0 ? art.Interval : DBNull.Value));
                resultId = await Sql.Insert("insert into Ticket_Art (Art, OberArt, Bezeichnung, Berechnen, Intervall) VALUES (@art, @mainArt, @description, @calculate, @intervall)",parameters);
                

            }
            // Other Kind of Ticket Art
            else
            {
                parameters.Add(new SqlParameter("@iconIndex", art.IconIndex));
                resultId = await Sql.Insert("insert into Ticket_Art (Art, Bezeichnung, Icon_index) VALUES (@art, @description, @iconIndex)", parameters);
            }

            // An insert result of -1 is treated as failure. Otherwise the returned value is the
            // new row's ID and is copied into the model before it is returned.
            if(resultId == -1)
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Speichern der Ticketart. Bitte versuchen Sie es später erneut.");
            }

            art.Id = resultId;

            return new(ResponseType.Created, art);
        }

        /// <summary>
        /// Type selects the columns to update, matching createArt. A category update never touches
        /// Icon_index, and any other type never touches OberArt, Berechnen or Intervall. The Art
        /// column itself is never rewritten.
        /// </summary>
        public async Task<QueryResponse<Art>> updateArt(Art art)
        {
            List<SqlParameter> parameters = new()
            {
                new SqlParameter("@id", art.Id),
                new SqlParameter("@art", art.Type),
                new SqlParameter("@description", art.Description)
            };

            bool success;

            //TicketCategory
            if (art.Type== 0)
            {
                parameters.Add(new SqlParameter("@mainArt", art.ParentId == -1 ? DBNull.Value : art.ParentId));
                parameters.Add(new SqlParameter("@calculate", art.ToCalculate));
                parameters.Add(new SqlParameter("@intervall", art.Interval > 0 ? art.Interval : DBNull.Value));
                success = await Sql.UpdateOrDelete("update Ticket_Art set Bezeichnung = @description, OberArt = @mainArt, Berechnen = @calculate, Intervall = @intervall where ID = @id", parameters);
            }
            //Other Kind of ticketArt
            else
            {
                parameters.Add(new SqlParameter("@iconIndex", art.IconIndex));
                success = await Sql.UpdateOrDelete("update Ticket_Art set Bezeichnung = @description, Icon_index = @iconIndex where ID = @id", parameters);

            }

            if (!success)
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Speichern der Ticketart. Bitte versuchen Sie es später erneut.");
            }

            // The request model is returned unchanged, and nothing is read back from the database.
            return new(ResponseType.Ok, art);
        }

        public async Task<QueryResponse<object>> deleteArt(int id)
        {
            var parameters = new List<SqlParameter>()
            {
                new SqlParameter("@id", id)
            };

            // The row is not removed. It stays in Ticket_Art with its Art column set to 255.
            if (!await Sql.UpdateOrDelete("update Ticket_Art set Art = 255 where ID = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Löschen der Ticketart. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, null);
        }

        #endregion

        #region TicketStatus


        public async Task<QueryResponse<List<TicketState>>> getAllTicketStates()        {
            List<TicketState> states = new();

            // Only states whose Geloescht is NULL are returned, ordered by Sort. A state marked by
            // deleteTicketState therefore drops out of this list.
            var queryResult = await Sql.Select("select ID, Bezeichnung, Abgeschlossen, Rueckmeldung from ticket_status where Geloescht is null order by Sort asc", new());

            if (!queryResult.Success)
            {
                return new(false, ResponseType.InternalServerError, queryResult.Message);
            }

            // The setting is read again into a local variable that shadows the field. Both use the
            // same comparison, so they agree unless the configuration changed after construction.
            bool isMSSQL = Configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";

            foreach (DataRow row in queryResult.Data.Rows)
            {
                // On MSSQL both flags are read as bool columns. Otherwise they are read as short,
                // and only exactly 1 counts as true, so a stored 2 reads as false.
                states.Add(new(
                    row.DBValue<int>("ID", 0),
                    row.DBValue<string>("Bezeichnung"),
                    isMSSQL ? row.DBValue<bool>("Abgeschlossen", false) : row.DBValue<short>("Abgeschlossen", 0) == 1,
                    isMSSQL ? row.DBValue<bool>("Rueckmeldung", false) : row.DBValue<short>("Rueckmeldung", 0) == 1
                ));
            }

            return new(ResponseType.Ok, states);
        }

        public async Task<QueryResponse<TicketState>> createTicketState(TicketState state)
        {
            var parameters = new List<SqlParameter>()
            {
                new SqlParameter("@description", state.Description),
                new SqlParameter("@closed", state.Closed),
                new SqlParameter("@wait", state.Wait),
            };


            // The insert sets neither Sort nor Geloescht. Where the new state appears in
            // getAllTicketStates therefore depends on what the database holds in Sort for it.
            var resultId = await Sql.Insert("insert into Ticket_Status (Bezeichnung, Abgeschlossen, Rueckmeldung) Values (@description, @closed, @wait)", parameters);
           
            if (resultId == -1)
            {
                return new(false, ResponseType.InternalServerError, "Beim Speichern des Ticketstatus ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            state.Id = resultId;

            return new(ResponseType.Created, state);
        }

        public async Task<QueryResponse<TicketState>> updateTicketState(TicketState state)
        {
            List<SqlParameter> parameters = new()
            {
                new ("@id", state.Id),
                new("@description", state.Description),
                new("@closed", state.Closed),
                new("@wait", state.Wait),
            };

            // Only the name and the two flags are overwritten by ID. Sort and Geloescht stay as
            // they are, so an update does not bring back a state marked deleted.
            if (!await Sql.UpdateOrDelete("Update Ticket_Status set Bezeichnung = @description, Abgeschlossen = @closed, Rueckmeldung = @wait where ID = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Updaten des Ticket-Status. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, state);
        }

        public async Task<QueryResponse<object>> deleteTicketState(int id)
        {
            var parameters = new List<SqlParameter>()
            {
                new("@id", id)
            };
            
            // Soft delete: setting Geloescht to 1 is what the "Geloescht is null" filter in
            // getAllTicketStates excludes.
            if (!await Sql.UpdateOrDelete("Update Ticket_Status set Geloescht = 1 where ID = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Löschen des Ticket-Status, Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, null);
        }

        #endregion

        #region TicketNumber
        public QueryResponse<object> updateTicketNumber(Models.Swagger.TicketNumberUpdate ticketNumber)
        {
            try
            {
                // The template is set on the shared PublicSettings singleton before saving. If
                // SaveSettings throws, the in-memory value has already changed even though the
                // caller receives a 500.
                PublicSettings.Instance.Allgemein.TicketNr = ticketNumber.Template;
                PublicSettings.Instance.SaveSettings();
                return new(ResponseType.Ok, null);
            }
            catch (Exception e)
            {
                return new(false, ResponseType.InternalServerError, e.Message);
            }
        }

        public QueryResponse<TicketNumberUpdate> getTicketNumberTemplate()
        {
            try
            {
                // A null or empty stored template is reported as "{Nummer}", so callers always get
                // a non-empty template. This default is not written back to the settings.
                TicketNumberUpdate response = new()
                {
                    // Wenn Template Angabe vorhanden
                    Template = string.IsNullOrEmpty(PublicSettings.Instance.Allgemein.TicketNr) ? "{Nummer}" : PublicSettings.Instance.Allgemein.TicketNr
                };

                return new(ResponseType.Ok, response);
            }
            catch (Exception e)
            {
                return new(false, ResponseType.InternalServerError, e.Message);
            }
        }

        #endregion

        #region Employees


        /// <summary>
        /// Returns a two-element list: index 0 holds the groups matched by group name, and index 1
        /// holds the employees matched by first or last name, ordered by first name. The same
        /// searchText filters both lists independently. Each employee adds one group query and one
        /// rights lookup, so the work grows with the number of matching employees.
        /// </summary>
        public async Task<QueryResponse<List<object>>> getAllEmployees(string searchText = "")
        {
            List<object> result = new();

            List<EmployeeGroupe> employeeGroupes = new();

            var groupsResult = await Sql.Select("select ID, Bezeichnung from gruppen where Bezeichnung like @searchText", new()
            {
                new ("@searchText", "%" + searchText + "%")
            });

            if (!groupsResult.Success) return new(false, ResponseType.InternalServerError, groupsResult.Message);

            foreach (DataRow row in groupsResult.Data.Rows)
            {
                // Both columns are cast directly, so a NULL ID or Bezeichnung in gruppen throws
                // InvalidCastException instead of falling back to a default.
                employeeGroupes.Add(new((int)row["ID"], (string)row["Bezeichnung"]));
            }

            result.Add(employeeGroupes);

            
            List<Employee> employees = new();

            // Employees with Art 255, as set by deleteEmployee, are left out. A NULL Art counts as
            // an active employee.
            var mitarbeiter = await Sql.Select("select ID, Name, Vorname, E_Mail, Telefon, Telefax, Handy from mitarbeiter where (art <> 255 or art is null) and (Name like @searchText or Vorname like @searchText) order by Vorname;", new()
            {
                new ("@searchText", "%" + searchText + "%")
            });

            if (!mitarbeiter.Success) return new(false, ResponseType.InternalServerError, mitarbeiter.Message);

            foreach (DataRow row in mitarbeiter.Data.Rows)
            {
                Employee employee = new(
                    (int)row["ID"],
                    row.DBValue<string>("Vorname"),
                    row.DBValue<string>("Name"),
                    row.DBValue<string>("E_Mail"),
                    row.DBValue<string>("Telefon"),
                    row.DBValue<string>("Telefax"),
                    row.DBValue<string>("Handy")
                );
                // Group memberships are queried once per employee. If any of these queries fails,
                // the whole call returns an error and the employees already built are discarded.
                var employeeGroupsResult = await Sql.Select("Select Gruppe from gruppen_mitarbeiter where Mitarbeiter = @employeeId", new List<SqlParameter>()
                {
                    new ("@employeeId", employee.id)
                });

                List<int> groups = new();

                if (!employeeGroupsResult.Success) return new(false, ResponseType.InternalServerError, employeeGroupsResult.Message);

                foreach (DataRow dataRow in employeeGroupsResult.Data.Rows)
                {
                    groups.Add(dataRow.DBValue<int>("Gruppe",0));
                }
                
                employee.groups = groups.ToArray();

                // Of the loaded rights, only three are turned into permission strings. These are
                // the same three that SetPermissions writes back on create and update.
                var permissions = await this.permissionSrv.GetRechteFromMitarbeiterAsync(employee.id);
                
                employee.permissions= new List<string>();

                if (cl_RechteCode.RechtFür("Zugriff auf Einstellungen", permissions))
                {
                    employee.permissions.Add("access_settings");
                }
                // This permission is inverted: see_other_worktimes is granted when the right "Nur
                // eigene Arbeitszeit sehen" is not.
                if (!cl_RechteCode.RechtFür("Nur eigene Arbeitszeit sehen", permissions))
                {
                    employee.permissions.Add("see_other_worktimes");
                }
                if (cl_RechteCode.RechtFür("Auswertungscenter öffnen", permissions))
                {
                    employee.permissions.Add("see_dashboard");
                }
                employees.Add(employee);
            }

            result.Add(employees);

            return new(ResponseType.Ok, result);
        }
        /// <summary>
        /// Steps run in this order: licence check in standalone mode, email uniqueness among
        /// employees, email uniqueness among online-account logins, insert, group links, then
        /// rights. Every check returns before anything is written. A failure after the insert
        /// leaves the new employee row in place.
        /// </summary>
        public async Task<QueryResponse<Employee>> createEmployee(Employee employee)
        {
            // The password is hashed before any checks run, so one parameter list serves every
            // query below, even though each query references only some of its parameters.
            string hashedPassword = Helper.createMD5Hash(employee.Password, true);

            List<SqlParameter> parameters = new ()
            {
                new SqlParameter("@firstName", employee.firstName),
                new SqlParameter("@lastName", employee.lastName),
                new SqlParameter("@email", employee.EMail),
                new SqlParameter("@telefone", employee.Telefone),
                new SqlParameter("@handy", employee.Handy),
                new SqlParameter("@fax", employee.Fax),
                new SqlParameter("@password", hashedPassword),
            };

            // If Standalone
            if (AppSettingsHelper.ReadAppSetting("Standalone:isStandalone", false))
            {
                // The licence count is consulted only when Standalone:isStandalone is true.
                // Otherwise this check is skipped entirely.
                if(! await PaymentService.canCreateNewEmployee(-1))
                {
                    return new(false, ResponseType.BadRequest, "Alle Lizenzen ausgebucht. Bitte ändern Sie erst die Benutzeranzahl unter:  \"Einstellungen\" -> \" Abonnement verwalten\" -> \"Benutzeranzahl anpassen\"  ");

                }
            }

            // Check if E-Mail already used by other employee
            var checkIfAlreadyExisting = await Sql.Select("Select ID, Vorname, Name from mitarbeiter where E_Mail = @email", parameters);

            // The email lookup has no Art filter. An address still held by an employee marked with
            // Art 255 therefore blocks reuse as well.
            if (!checkIfAlreadyExisting.Success)
            {
                return new(false, ResponseType.InternalServerError, checkIfAlreadyExisting.Message);
            }


            // Get other employees
            if (checkIfAlreadyExisting.Data.Rows.Count > 0)
            { 
                string firstName = checkIfAlreadyExisting.Data.Rows[0].DBValue<string>("Vorname");
                string lastName = checkIfAlreadyExisting.Data.Rows[0].DBValue<string>("Name");

                return new(false, ResponseType.BadRequest, $"Die angegebene E-Mail-Adresse wird bereits von {firstName} {lastName} verwendet. Bitte geben Sie eine andere ein.");
            }

            // Check if exists as OnlineAccount as well
            var checkIfExistingOnlineAccount = await Sql.Select("SELECT a.Vorname,a.Name FROM ansprechpartner a left join OnlineAccounts oa on a.ID=oa.AnsprechpartnerID where oa.Anmeldename=@email", parameters);

            // A match blocks creation because the insert below also uses the email as the login
            // name, which must not equal the Anmeldename of an existing contact's online account.
            if (!checkIfExistingOnlineAccount.Success)
            {
                return new(false, ResponseType.InternalServerError, checkIfExistingOnlineAccount.Message);
            }

            if (checkIfExistingOnlineAccount.Data.Rows.Count > 0)
            {
                string firstName = checkIfExistingOnlineAccount.Data.Rows[0].DBValue<string>("Vorname");
                string lastName = checkIfExistingOnlineAccount.Data.Rows[0].DBValue<string>("Name");

                return new(false, ResponseType.BadRequest, $"Die angegebene E-Mail-Adresse wird bereits von einem freigegebenen Ansprechpartner ({firstName} {lastName}) verwendet. Bitte geben Sie eine andere ein.");
            }


            // Anmeldename is filled from @email, so the email doubles as the login name. This is
            // why both checks above compare against it.
            int insertedId = await Sql.Insert("insert into mitarbeiter (Vorname, Name, E_Mail, Telefon, Handy, Telefax, Passwort, Anmeldename) VALUES (@firstName, @lastName, @email, @telefone, @handy, @fax, @password, @email)", parameters);

            if (insertedId == -1)
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim erstellen des Mitarbeiters. Bitte versuchen Sie es später erneut.");
            }

            // Groups are linked only once the insert has returned a real ID. If linking fails, the
            // method returns before any rights are saved for the new employee.
            if (!await SetGroupsToUser(employee.groups, insertedId))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Zuweisen der Gruppen. Der Benutzer wurde dennoch angelegt. Bitte weisen Sie die Gruppe manuell zu");
            }

            // Default User Permissions
            var defaultPermissions = permissionSrv.DefaultRechte(true);

            // Starts from the helper's default rights and overlays the three request permissions.
            // Every other right keeps its default value.
            SetPermissions(defaultPermissions, employee.permissions);

            await permissionSrv.SaveRechteFromMitarbeiterAsync(insertedId, defaultPermissions);

            // The new ID is set on the returned model only after the rights have been saved.
            employee.id = insertedId;

            return new(ResponseType.Created, employee);
        }
        /// <summary>
        /// Follows the same checks as createEmployee, but excludes the employee's own row from the
        /// email check. It then writes the base data, the optional password, a full replacement of
        /// group links and a read-modify-write of the rights. It returns at the first failing step
        /// and keeps all earlier writes.
        /// </summary>
        public async Task<QueryResponse<Employee>> updateEmployee(Employee employee)
        {
            // Null phone, mobile and fax values are sent as empty strings rather than null.
            List<SqlParameter> parameters = new()
            {
                new SqlParameter("@id", employee.id),
                new SqlParameter("@firstName", employee.firstName),
                new SqlParameter("@lastName", employee.lastName),
                new SqlParameter("@email", employee.EMail),
                new SqlParameter("@telefone", employee.Telefone ?? ""),
                new SqlParameter("@handy", employee.Handy ?? ""),
                new SqlParameter("@fax", employee.Fax ?? ""),
            };

            // Check if E-Mail already used by other employee
            var getEmployee = await Sql.Select("Select ID, Vorname, Name from mitarbeiter where E_Mail = @email and ID <> @id", parameters);

            if (!getEmployee.Success)
            {
                return new(false, ResponseType.InternalServerError, getEmployee.Message);
            }


            // Get other employees
            if (getEmployee.Data.Rows.Count > 0)
            {
                string firstName = getEmployee.Data.Rows[0].DBValue<string>("Vorname");
                string lastName = getEmployee.Data.Rows[0].DBValue<string>("Name");

                return new(false, ResponseType.BadRequest, $"Die angegebene E-Mail-Adresse wird bereits von {firstName} {lastName} verwendet. Bitte geben Sie eine andere ein.");
            }

            // Check if exists as OnlineAccount as well
            var checkIfExistingOnlineAccount = await Sql.Select("SELECT a.Vorname,a.Name FROM ansprechpartner a left join OnlineAccounts oa on a.ID=oa.AnsprechpartnerID where oa.Anmeldename=@email", parameters);

            if (!checkIfExistingOnlineAccount.Success)
            {
                return new(false, ResponseType.InternalServerError, checkIfExistingOnlineAccount.Message);
            }

            if (checkIfExistingOnlineAccount.Data.Rows.Count > 0)
            {
                string firstName = checkIfExistingOnlineAccount.Data.Rows[0].DBValue<string>("Vorname");
                string lastName = checkIfExistingOnlineAccount.Data.Rows[0].DBValue<string>("Name");

                return new(false, ResponseType.BadRequest, $"Die angegebene E-Mail-Adresse wird bereits von einem freigegebenen Ansprechpartner ({firstName} {lastName}) verwendet. Bitte geben Sie eine andere ein.");
            }

            if (!await Sql.UpdateOrDelete("Update mitarbeiter set Vorname = @firstName, Name = @lastName, E_Mail = @email, Telefon = @telefone, Handy = @handy, Telefax = @fax where ID = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Beim Speichern der Mitarbeiter-Daten ist leider ein Fehler aufgetrete. Bitte versuchen Sie es später erneut.");
            }

            // A null or empty Password leaves the stored hash untouched, so clients can save other
            // fields without resending it.
            if(! String.IsNullOrEmpty(employee.Password))
            {
                // @password is added to the shared list only here, so the earlier statements ran
                // without it.
                parameters.Add(new SqlParameter("@password", Helper.createMD5Hash(employee.Password, true)));
                if (!await Sql.UpdateOrDelete("update mitarbeiter set Passwort = @password where ID = @id", parameters))
                {
                    return new(false, ResponseType.InternalServerError, "Fehler beim Speichern des Passworts. Bitte versuchen Sie es später erneut.");
                }
            }


            // All existing group links are removed before SetGroupsToUser re-adds the requested
            // ones, so on success the stored set equals employee.groups. If re-adding fails
            // partway, only the groups inserted before the failure remain.
            if (!await Sql.UpdateOrDelete("Delete from gruppen_mitarbeiter where Mitarbeiter = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Löschen der bisherigen Gruppen. Die Daten wurden dennoch überschrieben.");
            }

            if (!await SetGroupsToUser(employee.groups, employee.id))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Setzen der Benutzergruppen. Die anderen Daten wurden dennoch überschrieben");
            }

            
            // The rights are read, the three request permissions are applied, and the whole array
            // is saved back. Rights that SetPermissions does not cover keep their stored values.
            cl_Rechte[] permissions = await permissionSrv.GetRechteFromMitarbeiterAsync(employee.id);
            
            SetPermissions(permissions, employee.permissions);

            await permissionSrv.SaveRechteFromMitarbeiterAsync(employee.id, permissions);

            return new(ResponseType.Ok, employee);
        }

        /// <summary>
        /// Sets the three rights the app knows from the permission names of the request.
        /// </summary>
        private static void SetPermissions(cl_Rechte[] rights, List<string> permissions)
        {
            // Access to settings
            rights.First(d => d.Name == "Zugriff auf Einstellungen").Erlaubt = permissions.Contains("access_settings");
            // See other worktimes
            rights.First(d => d.Name == "Nur eigene Arbeitszeit sehen").Erlaubt = !permissions.Contains("see_other_worktimes");
            // See Dashboard
            rights.First(d => d.Name == "Auswertungscenter öffnen").Erlaubt = permissions.Contains("see_dashboard");
        }

        /// <summary>
        /// Inserts one link row per group id, in array order, and stops at the first insert that
        /// returns -1, returning false with the earlier links kept. An empty array returns true
        /// without touching the database. A duplicate id is inserted twice unless the table rejects
        /// it.
        /// </summary>
        private async Task<bool> SetGroupsToUser(int[] groups, int employeeId)
        {
            foreach(int group in groups)
            {
                var parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@groupId", group),
                    new SqlParameter("@employeeId",employeeId),
                };

                if (await Sql.Insert("Insert into gruppen_mitarbeiter (Gruppe, Mitarbeiter) Values (@groupId, @employeeId)", parameters) == -1)
                {
                    return false;
                }
            }

            return true;
        }

        public async Task<QueryResponse<object>> deleteEmployee(int id)
        {
            // Sets Art to 255 instead of deleting the row, which makes getAllEmployees leave the
            // employee out. Group links and rights are not changed here.
            bool success = await Sql.UpdateOrDelete("Update mitarbeiter set Art = 255 where ID = @id", new()
            {
                new ("@id", id)
            });

            if(!success) return new(false,ResponseType.InternalServerError, "Fehler beim Löschen des Mitarbeiters. Bitte versuchen Sie es später erneut.");

            return new(ResponseType.Ok,null);
        }

        public async Task<QueryResponse<EmployeeGroupe>> updateEmployeeGroup(EmployeeGroupe group)
        {
          
            // Only the name is updated by ID. The request object is returned as the result.
            if (!await Sql.UpdateOrDelete("Update gruppen set Bezeichnung = @description where ID = @id", new()
            {
                new("@id", group.Id),
                new("@description", group.Description)
            }))
            {
                return new(false, ResponseType.InternalServerError, "Beim Speichern der Benutzergruppe ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, group);
        }
  
        public async Task<QueryResponse<object>> deleteEmployeeGroup(int id)
        {
            // This is a hard delete of the group row, unlike arts, states, employees and tags,
            // which are only marked.
            if (!await Sql.UpdateOrDelete("Delete from gruppen where ID = @id", new()
            {
                new("@id", id)
            }))
            {
                return new(false, ResponseType.InternalServerError, "Beim Löschen der Benutzergruppe ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, null);
        }

        public async Task<QueryResponse<EmployeeGroupe>> createEmployeeGroup(EmployeeGroupe group)
        {
           
            int  result = await Sql.Insert("Insert into gruppen (Bezeichnung) Values (@description)", new()
            {
                new SqlParameter("@description", group.Description)
            });

            if(result == -1)
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Erstellen der Benutzergruppe. Bitte versuchen Sie es später erneut.");
            }
            // The ID returned by the insert is copied into the request object, which is returned
            // as Created.
            group.Id = result;

            return new(ResponseType.Created, group);
        }
        #endregion

 

        #region Mail
        /// <summary>
        /// Writes each field under the Mail: section through the static AddOrUpdateAppSetting, then
        /// assigns the same object to Mail.MailSettings. This way getEmailSettings returns the new
        /// values at once.
        /// </summary>
        public QueryResponse<EmailSettings> updateEmailSettings(EmailSettings settings)
        {
                    
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:IsCustom", settings.IsCustom);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:Mailaddress", settings.Mailaddress);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:Password", settings.Password);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:Server", settings.Server);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:Port", settings.Port);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:SSL", settings.SSL);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("Mail:Sender", settings.Sender);

            Mail.MailSettings = settings;
            return new(ResponseType.Ok, settings);
        }

        public QueryResponse<EmailSettings> getEmailSettings()
        {

            // Returns the in-memory settings object held by Mail, not a fresh read of the app
            // settings.
            return new(ResponseType.Ok, Mail.MailSettings);
        }

        public async Task<QueryResponse<object>> sendTestMail(EmailSettings settings)
        {
            // The candidate settings go straight to Mail.sendTestMail, and nothing is stored here.
            // A configuration can be tried before updateEmailSettings saves it.
            return await Mail.sendTestMail(settings);
        }
        #endregion

        #region CustomerLogin

        public QueryResponse<Models.User.CustomerLogin> GetCustomerLoginSettings()
        {
            return new(ResponseType.Ok, CustomerLoginService.CustomerLoginSettings);
        }

        /// <summary>
        /// Persists each field under CustomerLogin:, storing SendMail as its integer value, then
        /// replaces the service's in-memory settings. It answers Created even when existing
        /// settings are overwritten.
        /// </summary>
        public QueryResponse<Models.User.CustomerLogin> UpdateCustomerLogin(Models.User.CustomerLogin settings)
        {
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:employees", settings.Employees);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:selectedGroup", settings.SelectedGroup);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:ticketArt", settings.TicketArt);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:withLogin", settings.WithLogin);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:allocationType", settings.AllocationType);
            Services.AppSettingsHelper.AddOrUpdateAppSetting("CustomerLogin:sendMail", (int)settings.SendMail);

            CustomerLoginService.CustomerLoginSettings = settings;

            return new(ResponseType.Created, settings);
        }

        #endregion

        public async Task<QueryResponse<object>> UpdateTicketReport(SubscriptionChange<string> data)
        {
            
            // Overwrites Assets/ticket_report_template.html under the application base directory
            // with the raw string in data.Data. Nothing catches a write failure, so an exception
            // propagates to the caller.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "ticket_report_template.html"), data.Data);
            

            return new(ResponseType.Ok, "");
        }

        /// <summary>
        /// Template headers live in Taetigkeiten_Vorlagen and their items live in
        /// Taetigkeiten_Vorlage, linked by VorlageID. This method reads only the headers, and a
        /// NULL ID becomes 0.
        /// </summary>
        public async Task<QueryResponse<TaskTemplateBase[]>> GetAllTaskTemplates()
        {
            var result = await Sql.Select("Select * from Taetigkeiten_Vorlagen", new());

            if (!result.Success) return new(false, ResponseType.InternalServerError,result.Message);


            List<TaskTemplateBase> taskTemplates = new();

            foreach(DataRow row in result.Data.Rows)
            {
                taskTemplates.Add(new()
                {
                    Id = row.DBValue<int>("ID", 0),
                    Description = row.DBValue<string>("Bezeichnung")
                });
            }

            return new(ResponseType.Ok, taskTemplates.ToArray());
        }

                
        public async Task<QueryResponse<TaskTemplateItem[]>> GetAllTaskTemplateItems(int id)
        {
            // The query has no ORDER BY, so items arrive in whatever order the database returns.
            // Sort is passed through for the caller to order by.
            var result = await Sql.Select("select * from Taetigkeiten_Vorlage where VorlageID = @id", new()
            {
                new ("@id", id)
            });

            if (!result.Success) return new(false, ResponseType.InternalServerError,result.Message);


            List<TaskTemplateItem> taskTemplateItems = new();

            foreach(DataRow row in result.Data.Rows)
            {
                taskTemplateItems.Add(new()
                {
                    Id = row.DBValue<int>("ID", 0),
                    Description = row.DBValue<string>("Bezeichnung"),
                    TemplateId = row.DBValue<int>("VorlageID", 0),
                    Sort = row.DBValue<int>("Sort", 0)
                });
            }

            return new(ResponseType.Ok, taskTemplateItems.ToArray());
        }

        public async Task<QueryResponse<TaskTemplateBase>> CreateTaskTemplate(TaskTemplateBase template)
        {
            var parameters = new List<SqlParameter>()
            {
                new ("@description", template.Description)
            };

            // Only the header is created. Items are added afterwards through
            // UpdateTaskTemplateItems, using the Id returned here.
            int result = await Sql.Insert("insert into Taetigkeiten_Vorlagen (Bezeichnung) values(@description)", parameters);

            if(result == -1)
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim erstellen der Ticket-Vorlage. Bitte versuchen Sie es später erneut.");
            }

            template.Id = result;

            return new(ResponseType.Created, template);
        }
  
        public async Task<QueryResponse<TaskTemplateBase>> updateTaskTemplate(TaskTemplateBase template)
        {
            var parameters = new List<SqlParameter>()
            {
                new ("@description", template.Description),
                new ("@id", template.Id)               
            };

            if(! await Sql.UpdateOrDelete("Update Taetigkeiten_Vorlagen set Bezeichnung = @description where ID = @id", parameters))
            {
                return new(false, ResponseType.InternalServerError, "Beim Speichern der Bezeichnung ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, template);
        }

        /// <summary>
        /// Replaces the whole item set: all items of templateId are deleted first, then each
        /// request item is inserted with its own Sort. Item IDs change on every save. The request's
        /// item.Id and item.TemplateId are not read, because templateId comes from the argument.
        /// </summary>
        public async Task<QueryResponse<object>> UpdateTaskTemplateItems(TaskTemplateItem[] items, int templateId)
        {
            // first delete all existing items
            await Sql.UpdateOrDelete("delete from Taetigkeiten_Vorlage where VorlageID = @templateId", new()
            {
                new ("@templateId", templateId)
            });

            
            foreach (TaskTemplateItem item in items)
            {
                var parameters = new List<SqlParameter>()
                {
                    new ("@description", item.Description),
                    new ("@templateId", templateId),
                    new ("@sort", item.Sort)
                 
                };

                // A failed insert returns at once, leaving the template with only the items
                // inserted before it.
                if (await Sql.Insert("Insert into Taetigkeiten_Vorlage(Bezeichnung, VorlageID, Sort) values(@description, @templateId, @sort)", parameters) == -1)
                {
                    return new(false, ResponseType.InternalServerError, "Beim Speichern der Tätigkeit ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
                }
            }

            return new(ResponseType.Ok, null);
        }

        public async Task<QueryResponse<object>> DeleteTaskTemplate(int templateID)
        {
           var paramList = new List<SqlParameter>
           {
               new ("@id", templateID)
           };

            // The header is deleted before its items, and both statements use the same id. If the
            // second delete fails, the header is already gone.
            if(!await Sql.UpdateOrDelete("Delete from Taetigkeiten_Vorlagen where id = @id", paramList ))
            {
                return new(false,ResponseType.InternalServerError, "Leider ist ein Fehler beim Löschen der Tätigkeiten-Vorlage aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            if(! await Sql.UpdateOrDelete("Delete from Taetigkeiten_Vorlage where VorlageID = @id", paramList))
            {
                return new(false, ResponseType.InternalServerError, "Beim Löschen der Tätigkeiten ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            return new(ResponseType.Ok, null);
        }


        #region TicketTags
        public async Task<QueryResponse<TicketTag>> CreateTicketTag(TicketTag tag)
        {

            // New tags are always inserted with Art 0. DeleteTicketTag later sets Art to 255
            // instead of removing the row.
            var result = await Sql.Insert("insert into stichworte (Art, Bezeichnung, color) values (0, @description, @color)", new()
            {
                 new ("@description", tag.Description),
                 new ("@color", tag.Color)
            });

            if(result == -1)
            {
                return new(false, ResponseType.InternalServerError, "Beim Anlegen des Tags ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }
            tag.Id = result;

            return new(ResponseType.Created, tag);
        }

        public async Task<QueryResponse<object>> DeleteTicketTag(int id)
        {
            // Soft delete: the tag row stays in stichworte, with its Art column changed to 255.
            if(! await Sql.UpdateOrDelete("update stichworte set Art = 255 where ID = @id", new()
            {
                new ("@id", id)
            }))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Löschen des Tags. Bitte versuchen Sie es später erneut.");
            }
            return new(ResponseType.Ok, null);
        }

  
        public async Task<QueryResponse<TicketTag>> UpdateTicketTag(TicketTag tag)
        {
            // Only the name and color are updated. Art is left alone, so updating a tag does not
            // bring back one marked 255.
            if(!await Sql.UpdateOrDelete("Update stichworte set Bezeichnung = @description, color = @color where ID = @id", new()
            {
                new ("@description", tag.Description),
                new ("@color", tag.Color),
                new ("@id", tag.Id)
            }))
            {
                return new(false, ResponseType.InternalServerError, "Fehler beim Updaten des Tags. Bitte versuchen Sie es später erneut.");

            }
            return new(ResponseType.Ok, tag);
        }

        #endregion

        public QueryResponse<object> UpdateOpenAI(TelviMex.Basic.DTO.Settings.OpenAI data)
        {
            // Replaces this whole settings section on the PublicSettings singleton and saves at
            // once. Unlike updateTicketNumber there is no try/catch, so a failure while saving
            // throws to the caller.
            PublicSettings.Instance.OpenAI= data;
            PublicSettings.Instance.SaveSettings();
            return new(ResponseType.Ok, null);
        }
    }

}
