/*
 * Keeps customer addresses and their contact persons in the local ticket database and, when a
 * manager database is configured, writes each change to the manager database first and then to the
 * local one. The constructor fixes the mode once. With a manager connection, address reads,
 * updates and deletes take manager IDs, and local rows point back to them through Fremd_ID.
 * Without one, the local ID is also stored as ManagerId, so the same methods work against a single
 * database. addAddressfromManager and addContactPersonFromManager copy manager rows into the local
 * tables on demand, so that contact updates and online accounts have a local row to reference.
 * Queries shared by both databases are written once and adapted per database by replacing tokens
 * such as [[ID]] and the e-mail column name.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models;
using Models.Address;
using Models.Response;
using Models.User;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Text.Json;
using System.Transactions;
using System.Net.Http.Headers;
using Models.Extentions;
using Models.Interfaces;
using MailKit.Search;

namespace Services
{
    /// <summary>
    /// Every public method returns a QueryResponse or an ID instead of throwing for database
    /// failures, and -1 is the shared failure value for inserts and the copy helpers.
    /// </summary>
    public class AddressManager
    {
        private IConfiguration Configuation { get; }
        public Models.Interfaces.ISQL Sql { get; }
        public Helper Helper { get; }
        public Mail Mail { get; }
        public IServiceProvider ServiceProvider { get; }
        public Models.Interfaces.ILicense License { get; }
        public AppSettingsHelper appSettingsHelper { get; }

        public ILogger<MSSQL> LoggerMSSQL { get; }
        /// <summary>
        /// Null unless the constructor finds a manager connection. Each use of it is reached only
        /// while hasManagerConnection is true, including addFromManager, whose two callers return
        /// early without a manager connection.
        /// </summary>
        Models.Interfaces.ISQL managerSQL;
        /// <summary>
        /// Chooses between the two modes in every method: true means manager IDs and manager
        /// queries, false means local IDs only.
        /// </summary>
        bool hasManagerConnection = false;
        /// <summary>
        /// Describes the ticket database type (TicketsystemDBTypes), not the manager database type;
        /// saveContactPerson uses it when reading the duplicate-mail counts.
        /// </summary>
        bool isMSSQL;
        /// <summary>
        /// Bound from the CustomerLogin configuration section; getSingleAddresses reads its
        /// WithLogin flag.
        /// </summary>
        CustomerLogin customerLogin {  get; set; }

        /// <summary>
        /// Reads all settings up front, so a configuration change only takes effect for instances
        /// created after it.
        /// </summary>
        public AddressManager(IConfiguration configuation, Models.Interfaces.ISQL sql, Helper helper, Mail mail, IServiceProvider serviceProvider, Models.Interfaces.ILicense license, AppSettingsHelper appSettingsHelper)
        {
            Configuation = configuation;
            Sql = sql;
            Helper = helper;
            Mail = mail;
            ServiceProvider = serviceProvider;
            License = license;
            this.appSettingsHelper = appSettingsHelper;
            // Get returns the bound object, or null when the section is absent.
            customerLogin = Configuation.GetSection("CustomerLogin").Get<CustomerLogin>();
            isMSSQL = Configuation.GetSection("TicketsystemDBTypes").Value == "MSSQL";


            // The default of "" turns a missing connection string into the empty-string check
            // below, so the instance stays in local-only mode.
            string connName = appSettingsHelper.ReadAppSetting("ConnectionStrings:manager", "");

            if (connName == "")
                return;

            string sqlDBType = Configuation.GetSection("ManagerDBTypes").Value;

            // A connection string without ManagerDBTypes also leaves local-only mode in place,
            // because the query dialect could not be chosen.
            if (sqlDBType == "" || sqlDBType == null)
                return;

            // Set before the connection string is read and decrypted, so these steps are the only
            // ones left between the flag and managerSQL being assigned.
            hasManagerConnection = true;

            string connString = appSettingsHelper.ReadAppSetting<string>("ConnectionStrings:manager");

            // When the global Encrypted setting is true, the manager connection string is stored
            // encrypted and is decrypted before use.
            if (appSettingsHelper.ReadAppSetting<bool>("Encrypted", false))
                connString = AppSettingsHelper.GetDecryptedAppSetting(connString);

            // Only the exact value "MYSQL" selects the MySQL client; any other non-empty value,
            // not just "MSSQL", gets the MSSQL client.
            managerSQL = sqlDBType == "MYSQL" ? new MYSQL(connString, ServiceProvider) : new MSSQL(connString, ServiceProvider);
        }

        /// <summary>
        /// Searches addresses by a substring of their search term, number, name, first name or a
        /// linked contact's name, newest first, one page at a time. The source is the manager
        /// database when one is configured and the local table otherwise.
        /// </summary>
        public async Task<QueryResponse<List<AddressBase>>> getAllBaseAddresses(string searchText, int limit = 0, int offset = 0)
        {
            // The search text is wrapped in % wildcards, so "mei" matches "Meier" and "Hemeier". A
            // limit of zero or below becomes 50, so limit 0 with offset 100 returns rows 101 to
            // 150. @mandant is always bound but only referenced by the manager query.
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@search", $"%{searchText}%"),
                new SqlParameter("@limit", limit > 0 ? limit : 50),
                new SqlParameter("@offset", offset),
                new SqlParameter("@mandant", appSettingsHelper.ReadAppSetting("ManagerMandant", 1))
            };

            // The Mandant filter only exists in the manager schema, so the local query leaves it
            // out.
            string mandantSQL = hasManagerConnection ? $@"and a.Mandant = @mandant" : "";

            // [[ID]] and [[EMail]] are tokens replaced below, not SQL. The left join onto
            // ansprechpartner with DISTINCT returns an address once even when several of its
            // contacts match, and rows with Art 255 (the value deleteAddress writes) are hidden.
            string sql = $"" +
                $"select DISTINCT a.[[ID]] as ID, a.Nummer, a.Suchbegriff, a.Plz, a.Ort, a.Vorname, a.Name, a.Firma1, a.[[EMail]] as EMail " +
                $"from Adressen a left join ansprechpartner ap on ap.adresse = a.[[ID]] where ((a.Suchbegriff like @search or a.Nummer like @search OR a.Name LIKE @search OR a.Vorname LIKE @search) or (ap.Vorname like @search or ap.Name like @search)) and COALESCE(a.Art, 0) <> 255 {mandantSQL} order by a.[[ID]] desc OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY";


            DataTable results;
            // Both branches end with the same column aliases (ID and EMail), so the row mapping
            // below does not depend on the source.
            if (hasManagerConnection)
            {
                // In the manager schema the address key column is Adresse and the mail column is
                // E-Mail; the hyphen needs brackets on MSSQL and backticks on MySQL.
                sql = sql.Replace("[[ID]]", "Adresse");
                if (this.Configuation.GetSection("ManagerDBTypes").Value == "MSSQL")
                {
                    sql = sql.Replace("[[EMail]]", $"[E-Mail]");
                }
                else
                {
                    sql = sql.Replace("[[EMail]]", $"`E-Mail`");
                }
                QueryResponse<DataTable> tableRes = await this.managerSQL.Select(sql, paramList);
                if (!tableRes.Success)
                {
                    return new QueryResponse<List<AddressBase>>(false, ResponseType.InternalServerError, tableRes.Message);
                }
                results = tableRes.Data;
            }
            else
            {
                // In the local schema the plain column names fit directly.
                sql = sql.Replace("[[ID]]", "ID");
                sql = sql.Replace("[[EMail]]", "EMail");
                QueryResponse<DataTable> tableRes = await this.Sql.Select(sql, paramList);
                if (!tableRes.Success)
                {
                    return new QueryResponse<List<AddressBase>>(false, ResponseType.InternalServerError, tableRes.Message);
                }
                results = tableRes.Data;
            }

            List<AddressBase> addresses = new List<AddressBase>();
            foreach (DataRow row in results.Rows)
            {
                // ID is cast directly rather than read through DBValue, so the key column must
                // come back as a non-null int on both databases.
                addresses.Add(new AddressBase((int)row["ID"], row.DBValue<string>("Nummer"), row.DBValue<string>("Suchbegriff"), row.DBValue<string>("Plz"), row.DBValue<string>("Ort"), row.DBValue<string>("Vorname"), row.DBValue<string>("Name"), row.DBValue<string>("Firma1"), row.DBValue<string>("EMail")));
            }

            return new QueryResponse<List<AddressBase>>(ResponseType.OK, addresses);
        }

        public async Task<QueryResponse<Address>> createAddress(Address address)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@description", address.Description),
                new SqlParameter("@companyOne", address.CompanyOne),
                new SqlParameter("@salutation", address.Salutation ?? ""),
                new SqlParameter("@firstName", address.firstName ?? ""),
                new SqlParameter("@lastName", address.lastName ?? ""),
                new SqlParameter("@street", address.Street ?? ""),
                new SqlParameter("@plz", address.Plz ?? ""),
                new SqlParameter("@town", address.Town ?? ""),
                new SqlParameter("@country", address.Country ?? ""),
                new SqlParameter("@telefoneOne", address.telefone ?? ""),
                new SqlParameter("@telefoneTwo", address.telefoneTwo ?? ""),
                new SqlParameter("@mobile", address.Mobile ?? ""),
                new SqlParameter("@telefax", address.Telefax ?? ""),
                new SqlParameter("@email", address.Email ?? ""),
                new SqlParameter("@website", address.Website ?? ""),
            };

            // The manager insert runs first because its generated ID is needed as Fremd_ID of the
            // local row.
            if(hasManagerConnection)
            {
                // The dialect is read here through appSettingsHelper, while other methods read
                // ManagerDBTypes from Configuation; both must resolve to the same value.
                string mailColumn = this.appSettingsHelper.ReadAppSetting<string>("ManagerDBTypes") == "MYSQL" ? "`E-Mail`" : "[E-Mail]";
                int mandant = appSettingsHelper.ReadAppSetting<int>("ManagerMandant", 1);
                // Mandant is put into the SQL text as an int. Art is fixed at 0, so the new
                // address passes the Art <> 255 filter in getAllBaseAddresses.
                string sql = $@"insert into adressen (Suchbegriff, Anrede, Firma1, Vorname, Name, Strasse, Land, Plz, Ort, Telefon, Telefon2, Telefax, Handy, {mailColumn}, Internet, Mandant, Art) " +
                    $"VALUES(@description, @salutation, @companyOne, @firstName, @lastName, @street, @country, @plz, @town, @telefoneOne, @telefoneTwo, @telefax, @mobile, @email, @website, {mandant}, 0)";

                int createdManagerId = await this.managerSQL.Insert(sql, paramList);

                // Insert reports failure as -1. Returning here means no local row is created for a
                // failed manager insert.
                if (createdManagerId == -1)
                {
                    return new QueryResponse<Address>(false, ResponseType.InternalServerError, "Fehler beim Erstellen der Adresse im SYRINEX-Manager. Bitte versuchen Sie es später erneut.");
                }

                // The same parameter list is reused for the local insert, now extended with the
                // manager ID for Fremd_ID.
                paramList.Add(new SqlParameter("@managerId", createdManagerId));
                address.ManagerId = createdManagerId;
            }
            else
            {
                // Without a manager database, Fremd_ID is stored as NULL.
                paramList.Add(new SqlParameter("@managerId", DBNull.Value));
            }

            // The local schema uses EMail and has no Mandant or Art column in this insert.
            string sqlInsert = "insert into adressen (Suchbegriff, Anrede, Firma1, Vorname, Name, Strasse, Land, Plz, Ort, Telefon, Telefon2, Telefax, Handy, EMail, Internet, Fremd_ID) " +
                "VALUES(@description, @salutation, @companyOne, @firstName, @lastName, @street, @country, @plz, @town, @telefoneOne, @telefoneTwo, @telefax, @mobile, @email, @website, @managerId)";
            int createdId = await Sql.Insert(sqlInsert, paramList);

            if (createdId == -1)
            {
                return new QueryResponse<Address>(false, ResponseType.InternalServerError, "Fehler beim Erstellen einer neuen Adresse. Bitte versuchen Sie es später erneut.");
            }
            // In local-only mode the address gets its number from this code, because no manager
            // database assigns one.
            if(!hasManagerConnection)
            {
                // The number is year.month.ID without zero padding; for example, local ID 42
                // created in the third month of year Y gives "Y.3.42".
                string customerNumber = $"{DateTime.Now.Year}.{DateTime.Now.Month}.{createdId}";
                await this.Sql.UpdateOrDelete($"Update adressen set Nummer = @number where ID = @id", new List<SqlParameter>() { 
                    new SqlParameter("@id", createdId),
                    new SqlParameter("@number", customerNumber)
                });
                address.Number = customerNumber;
                // The local ID is stored as ManagerId so that updateAddress and deleteAddress,
                // which key on ManagerId, also work without a manager database.
                address.ManagerId = createdId;
            }

            address.Id = createdId;

            return new QueryResponse<Address>(ResponseType.Created, address);
        }

        /// <summary>
        /// Writes all editable fields to the manager row (when present) and then to the local row.
        /// Both are found through address.ManagerId: as Adresse in the manager database, as
        /// Fremd_ID locally, or as ID in local-only mode.
        /// </summary>
        public async Task<QueryResponse<Address>> updateAddress(Address address)
        {
            // @id holds ManagerId, not Id; in local-only mode the two are equal because
            // createAddress sets them that way.
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@id", address.ManagerId),
                new SqlParameter("@number", address.Number),
                new SqlParameter("@description", address.Description),
                new SqlParameter("@companyOne", address.CompanyOne),
                new SqlParameter("@salutation", address.Salutation ?? ""),
                new SqlParameter("@firstName", address.firstName ?? ""),
                new SqlParameter("@lastName", address.lastName ?? ""),
                new SqlParameter("@street", address.Street ?? ""),
                new SqlParameter("@plz", address.Plz ?? ""),
                new SqlParameter("@town", address.Town ?? ""),
                new SqlParameter("@country", address.Country ?? ""),
                new SqlParameter("@telefoneOne", address.telefone ?? ""),
                new SqlParameter("@telefoneTwo", address.telefoneTwo ?? ""),
                new SqlParameter("@mobile", address.Mobile ?? ""),
                new SqlParameter("@telefax", address.Telefax ?? ""),
                new SqlParameter("@email", address.Email ?? ""),
                new SqlParameter("@website", address.Website ?? ""),
            };

            // Written for the local schema. The manager branch derives its own version by
            // replacing the mail column and key column, and this string is adjusted afterwards for
            // the local update.
            string sql = $"update adressen set Nummer = @number, Suchbegriff = @description, Anrede = @salutation, Firma1 = @companyOne, Vorname = @firstName, Name = @lastName, Strasse = @street, Land = @country, Plz = @plz, Ort = @town, Telefon = @telefoneOne, Telefon2 = @telefoneTwo, Telefax = @telefax, Handy = @mobile, EMail = @email, Internet = @website where ID = @id";

            // The manager is updated first; if that fails, the method returns and the local row is
            // left unchanged.
            if (hasManagerConnection)
            {
                string mailColumn = this.appSettingsHelper.ReadAppSetting<string>("ManagerDBTypes") == "MYSQL" ? "`E-Mail`" : "[E-Mail]";
                // Replace returns new strings here, so sql itself still holds the local column
                // names after this call.
                if (!await this.managerSQL.UpdateOrDelete(sql.Replace("EMail = @email", $"{mailColumn} = @email").Replace("where ID", "where Adresse"), paramList))
                {
                    return new QueryResponse<Address>(false, ResponseType.InternalServerError, "Fehler beim Speichern der Adress-Daten im SYRINEX-Manager. Bitte versuchen Sie es später erneut.");
                }
                // With a manager database, the local row is found by its Fremd_ID, which holds the
                // same manager ID used above.
                sql = sql.Replace("where ID", "where Fremd_ID");
            }

            // In local-only mode this runs with the original "where ID = @id".
            bool saved = await this.Sql.UpdateOrDelete(sql, paramList);

            if (!saved)
            {
                return new QueryResponse<Address>(false, ResponseType.InternalServerError, "Fehler beim Speichern der Adress-Daten. Bitte versuchen Sie es später erneut.");
            }

            return new QueryResponse<Address>(ResponseType.OK, address);
        }

        /// <summary>
        /// Hides an address by setting Art to 255 rather than removing the row; getAllBaseAddresses
        /// filters that value out. The id is a manager ID when a manager database is configured and
        /// a local ID otherwise.
        /// </summary>
        public async Task<QueryResponse<object?>> deleteAddress(int id)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@id", id)
            };
            // The statement runs in both databases, with the key column swapped to match each one.
            string sql = "Update adressen set Art = 255 where ID = @id";

            // The manager row is changed first, and a failure there returns before the local row
            // is touched.
            if (hasManagerConnection)
            {
                if (!await this.managerSQL.UpdateOrDelete(sql.Replace("where ID", "where Adresse"), paramList))
                {
                    return new QueryResponse<object?>(false, ResponseType.InternalServerError, "Leider ist beim Löschen der Adresse im SYRINEX-Manager ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
                }
                // The local copy, if there is one, is matched through Fremd_ID.
                sql = sql.Replace("where ID", "where Fremd_ID");
            }

            bool deleted = await this.Sql.UpdateOrDelete(sql, paramList);

            if (!deleted)
            {
                return new QueryResponse<object?>(false, ResponseType.InternalServerError, "Leider ist beim Löschen der Adresse ein Fehler aufgetreten. Bitte versuchen Sie es später erneut.");
            }

            return new QueryResponse<object?>(ResponseType.OK, null);
        }

        /// <summary>
        /// Loads one address with all its contact fields. The id is the manager Adresse when a
        /// manager database is configured and the local ID otherwise.
        /// </summary>
        public async Task<QueryResponse<Address>> getSingleAddresses(int id)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@id", id));



            // The alias "as EMail" in the query lets the mapping below read one column name
            // whatever the source schema calls it.
            string emailField = !this.hasManagerConnection ? "EMail" : this.Configuation.GetSection("ManagerDBTypes").Value == "MYSQL" ? "`E-Mail`" : "[E-Mail]";

            // [[ID]] is a token replaced per database below; emailField is already resolved
            // through interpolation.
            string sql = $"select [[ID]] as ID , Nummer, Suchbegriff, Anrede, Firma1, Firma2, Vorname, Name, Titel , Strasse , Plz , Ort , Land , Telefon , Telefon2 , Handy , Telefax , {emailField} as EMail, Internet from adressen a  where [[ID]] = @id";
            DataTable results;

            if (hasManagerConnection)
            {
                sql = sql.Replace("[[ID]]", "Adresse");
                QueryResponse<DataTable> selectResults = await this.managerSQL.Select(sql, paramList);
                if (!selectResults.Success)
                {
                    return new QueryResponse<Address>(false, ResponseType.InternalServerError, selectResults.Message);
                }
                results = selectResults.Data;
            }
            else
            {
                sql = sql.Replace("[[ID]]", "ID");
                QueryResponse<DataTable> selectResults = await this.Sql.Select(sql, paramList);
                if (!selectResults.Success)
                {
                    return new QueryResponse<Address>(false, ResponseType.InternalServerError, selectResults.Message);
                }
                results = selectResults.Data;
            }


            // A missing row is reported as NotFound rather than an error.
            if (results.Rows.Count == 0)
            {
                return new QueryResponse<Address>(false, ResponseType.NotFound, $"Es konnte keine Adresse mit der Id '{id}' gefunden werden.");
            }

            // Only the first row is used; the key filter on [[ID]] is expected to match at most
            // one row.
            DataRow row = results.Rows[0];

            Address address = new Address(row.DBValue<int>("ID"), row.DBValue<string>("Nummer"), row.DBValue<string>("Suchbegriff"), row.DBValue<string>("Plz"), row.DBValue<string>("Ort"), row.DBValue<string>("Vorname"), row.DBValue<string>("Name"), row.DBValue<string>("Firma1"));
            address.Salutation = row.DBValue<string>("Anrede");
            address.CompanyTwo = row.DBValue<string>("Firma2");
            address.Titel = row.DBValue<string>("Titel");
            address.Street = row.DBValue<string>("Strasse");
            address.Country = row.DBValue<string>("Land");
            address.telefone = row.DBValue<string>("Telefon");
            address.telefoneTwo = row.DBValue<string>("Telefon2");
            address.Mobile = row.DBValue<string>("Handy");
            address.Telefax = row.DBValue<string>("Telefax");
            address.Email = row.DBValue<string>("EMail");
            address.Website = row.DBValue<string>("Internet");

            // The flag is true only when the CustomerLogin feature is licensed and the
            // configuration enables WithLogin; otherwise it is false.
            address.EmployeeCanSetOnlinePermission = this.License.isFeatureActive(Features.CustomerLogin) ? this.customerLogin.WithLogin : false;

            return new QueryResponse<Address>(ResponseType.OK, address);
        }

        /// <summary>
        /// Returns the local ID for a manager address, copying the manager row into the local
        /// adressen table first if no local row references it yet. Without a manager database the
        /// given ID is already local and is returned unchanged, and -1 means the lookup or copy
        /// failed.
        /// </summary>
        public async Task<int> addAddressfromManager(int managerID)
        {
            // This early return is also what keeps addFromManager from using managerSQL when no
            // manager connection exists.
            if (!hasManagerConnection)
            {
                return managerID;
            }
            // Parameter names and managerKeys are parallel arrays, both 28 long: the value of
            // managerKeys[i] in the manager row is bound to pramNames[i], so an entry added to one
            // array must go in the same position of the other.
            string[] pramNames = {"@mandant"
                                    , "@art"
                                    , "@billaddress"
                                    , "@representative"
                                    , "@employee"
                                    , "@number"
                                    , "@searchtext"
                                    , "@salutation"
                                    , "@company1"
                                    , "@company2"
                                    , "@lastName"
                                    , "@firstName"
                                    , "@Title"
                                    , "@street"
                                    , "@country"
                                    , "@zip"
                                    , "@town"
                                    , "@zippstbox"
                                    , "@postbox"
                                    , "@telefon"
                                    , "@telefon2"
                                    , "@telefax"
                                    , "@mobile"
                                    , "@email"
                                    , "@internet"
                                    , "@note"
                                    , "@warning"
                                    , "@deliveryStop" };

            // These must match the manager result columns exactly, including hyphens such as
            // "Plz-Postfach" and "E-Mail", because addFromManager reads them through the DataRow
            // indexer.
            string[] managerKeys = { "Mandant"
                                    , "Art"
                                    , "Rechnungsanschrift"
                                    , "Vertreter"
                                    , "Mitarbeiter"
                                    , "Nummer"
                                    , "Suchbegriff"
                                    , "Anrede"
                                    , "Firma1"
                                    , "Firma2"
                                    , "Name"
                                    , "Vorname"
                                    , "Titel"
                                    , "Strasse"
                                    , "Land"
                                    , "Plz"
                                    , "Ort"
                                    , "Plz-Postfach"
                                    , "Postfach"
                                    , "Telefon"
                                    , "Telefon2"
                                    , "Telefax"
                                    , "Handy"
                                    , "E-Mail"
                                    , "Internet"
                                    , "Notiz"
                                    , "Warnung"
                                    , "Lieferstop" };

            // The local columns differ from the manager columns in spelling (Plz_Postfach, EMail),
            // which is why values are mapped through parameters rather than by column name.
            // @managerId is bound separately by addFromManager and fills Fremd_ID.
            string insertSQL = $@"insert into adressen(Fremd_ID, 
                                                            Mandant, 
                                                            Art, 
                                                            Rechnungsanschrift, 
                                                            Vertreter, 
                                                            Mitarbeiter, 
                                                            Nummer, 
                                                            Suchbegriff, 
                                                            Anrede, 
                                                            Firma1, 
                                                            Firma2, 
                                                            Name, 
                                                            Vorname,
                                                            Titel, 
                                                            Strasse,
                                                            Land, 
                                                            Plz, 
                                                            Ort, 
                                                            Plz_Postfach, 
                                                            Postfach, 
                                                            Telefon, 
                                                            Telefon2, 
                                                            Telefax,
                                                            Handy,
                                                            EMail, 
                                                            Internet, 
                                                            Notiz, 
                                                            Warnung, 
                                                            Lieferstop) VALUES (@managerId,
                                                                                @mandant,
                                                                                @art,
                                                                                @billaddress,
                                                                                @representative,
                                                                                @employee,
                                                                                @number,
                                                                                @searchtext,
                                                                                @salutation,
                                                                                @company1,
                                                                                @company2,
                                                                                @lastName,
                                                                                @firstName,
                                                                                @Title,
                                                                                @street,
                                                                                @country,
                                                                                @zip,
                                                                                @town,
                                                                                @zippstbox,
                                                                                @postbox,
                                                                                @telefon,
                                                                                @telefon2,
                                                                                @telefax,
                                                                                @mobile,
                                                                                @email,
                                                                                @internet,
                                                                                @note,
                                                                                @warning,
                                                                                @deliveryStop
                                                                                )";

            // Adresse is the manager key column for addresses, used to fetch the source row.
            return await addFromManager(managerID, "Adressen", "Adresse", pramNames, managerKeys, insertSQL);
        }

        /// <summary>
        /// Returns the local ID for a manager contact person, copying it into the local
        /// ansprechpartner table under the given local address ID if needed. Without a manager
        /// database the given ID is returned unchanged.
        /// </summary>
        public async Task<int> addContactPersonFromManager(int managerId, int addressId)
        {
            if (!hasManagerConnection)
            {
                return managerId;
            }
            string[] pramNames = { "@salutation",
                                    "@firstName",
                                    "@lastName",
                                    "@telefone",
                                    "@mobile",
                                    "@title",
                                    "@department",
                                    "@func",
                                    "@mail"
                                    };

            // Parallel to the parameter names above, nine entries each; the manager mail column
            // for contacts is EMail, unlike E-Mail for addresses.
            string[] managerKeys = { "Anrede",
                                    "Vorname",
                                    "Name",
                                    "Telefon",
                                    "Handy",
                                    "Titel",
                                    "Abteilung",
                                    "Funktion",
                                    "EMail"
                };

            // addressId is put into the SQL text as an int, so the copied contact is attached to
            // the local address row rather than to the manager address.
            string insertSQL = $@"insert into ansprechpartner (Fremd_ID, adresse, Anrede, Vorname, Name , Telefon, Handy, Titel, Abteilung, Funktion, EMail ) values(@managerId, {addressId} , @salutation, @firstName, @lastName, @telefone, @mobile, @title, @department, @func, @mail)";

            // Zaehler is the manager key column for contact persons.
            return await addFromManager(managerId, "ansprechpartner", "Zaehler", pramNames, managerKeys, insertSQL);
        }

        /// <summary>
        /// Shared copy step: return the local row already linked through Fremd_ID, or else read the
        /// manager row by its key and insert it locally using the parallel name and column arrays.
        /// The result is the local ID, or -1 on any failure or when the manager row does not exist.
        /// </summary>
        private async Task<int> addFromManager(int managerId, string tableName, string primaryKey, string[] paramNames, string[] columnNames, string insertSQL)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@managerid", managerId));

            // tableName is put into the SQL text, so callers pass fixed table names; the local and
            // manager tables share the same name.
            QueryResponse<DataTable> tableResult = await this.Sql.Select($"select * from {tableName} where Fremd_ID = @managerid", paramList);

            if (!tableResult.Success)
            {
                return -1;
            }

            // Only exactly one linked local row counts as already copied; any other count goes on
            // to the manager lookup and insert.
            if (tableResult.Data.Rows.Count == 1)
            {
                // The local key column is read as ID and cast directly, so it must be a non-null
                // int.
                return (int)tableResult.Data.Rows[0]["ID"];
            }

            // The same parameter list, holding only @managerid, is reused against the manager
            // database with the manager key column.
            QueryResponse<DataTable> queryResponse = await this.managerSQL.Select($"select * from {tableName} where {primaryKey} = @managerid", paramList);
            if (!queryResponse.Success)
            {
                return -1;
            }

            // When the manager has no such row, nothing is inserted and the method falls through
            // to -1.
            if (queryResponse.Data.Rows.Count > 0)
            {
                DataRow row = queryResponse.Data.Rows[0];

                List<SqlParameter> insertParams = new List<SqlParameter>();
                insertParams.Add(new SqlParameter("@managerId", managerId));
                // Values are taken as stored, so NULL columns reach the insert as DBNull, which
                // ADO.NET sends as NULL.
                for (int i = 0; i < paramNames.Length; i++)
                {
                    insertParams.Add(new SqlParameter(paramNames[i], row[columnNames[i]]));
                }

                // The insert SQL binds @managerId (Fremd_ID) as well as every name in paramNames,
                // so insertSQL must use exactly these names.
                int resultID = await Sql.Insert(insertSQL, insertParams);

                if (resultID == -1)
                {
                    return -1;
                }
                else
                {
                    return resultID;
                }
            }
            // Reached only when the manager row is missing.
            return -1;
        }

        /// <summary>
        /// Lists the contact persons of one address whose first name, name, department or
        /// salutation contains the search text, and marks those that have an online account. With a
        /// manager database, addressId and the returned IDs are manager IDs.
        /// </summary>
        public async Task<QueryResponse<ContactPerson[]>> getAllBaseContactPerson(int addressId, string searchText)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@addressId", addressId));
            paramList.Add(new SqlParameter("@searchText", $"%{searchText}%"));
            // The search text is wrapped in % wildcards; an empty string becomes "%%" and matches
            // every non-null value. [[ID]] becomes Zaehler or ID below.
            string sql = $"select [[ID]] as ID, Anrede, Vorname, Name, Abteilung, Telefon, Handy, EMail from ansprechpartner where adresse = @addressId and (Vorname like @searchText or Name like @searchText or Abteilung like @searchText or Anrede like @searchText)";

            QueryResponse<DataTable> queryResult;
            // Only the contact list comes from the manager database; online accounts are always
            // read from the local database in the loop below.
            if (hasManagerConnection)
            {
                sql = sql.Replace("[[ID]]", "Zaehler");
                queryResult = await this.managerSQL.Select(sql, paramList);
            }
            else
            {
                sql = sql.Replace("[[ID]]", "ID");
                queryResult = await this.Sql.Select(sql, paramList);
            }

            if (!queryResult.Success)
            {
                return new QueryResponse<ContactPerson[]>(false, ResponseType.InternalServerError, queryResult.Message);
            }

            List<ContactPerson> contactPersons = new List<ContactPerson>();

            foreach (DataRow row in queryResult.Data.Rows)
            {
                // The row key goes in as the second constructor argument, and the lookup below
                // keys on contactPerson.ManagerId.
                ContactPerson contactPerson = new ContactPerson(0, (int)row["ID"], row.DBValue<string>("Anrede"), row.DBValue<string>("Vorname"), row.DBValue<string>("Name"), row.DBValue<string>("Abteilung"), row.DBValue<string>("Telefon"), row.DBValue<string>("Handy"), row.DBValue<string>("EMail"));
                
                List<SqlParameter> onlinePersonParams = new List<SqlParameter>()
                {
                    new SqlParameter("@cpId", contactPerson.ManagerId)
                };

                // One query per contact. With a manager database the manager ID is resolved
                // through the local ansprechpartner.Fremd_ID, and any account counts; in
                // local-only mode only accounts with Aktiv = 1 count.
                QueryResponse<DataTable> onlinePersonQuery = await Sql.Select(hasManagerConnection ? "select oa.ID from OnlineAccounts oa join ansprechpartner a on a.ID = oa.AnsprechpartnerID where a.Fremd_ID = @cpId" : "select id from OnlineAccounts where AnsprechpartnerID = @cpId and Aktiv = 1", onlinePersonParams);
                if (!onlinePersonQuery.Success)
                {
                    return new QueryResponse<ContactPerson[]>(false, ResponseType.InternalServerError, onlinePersonQuery.Message);
                }
                // OnlinePermission is only ever set to true here; without a matching account it
                // keeps the value the constructor gave it.
                if (onlinePersonQuery.Data.Rows.Count >= 1)
                {
                    contactPerson.OnlinePermission = true;
                }

                contactPersons.Add(contactPerson);
            }

            return new QueryResponse<ContactPerson[]>(ResponseType.OK, contactPersons.ToArray());
        }

        /// <summary>
        /// Creates or updates a contact person, depending on whether ManagerId is positive, and
        /// adds or removes its online account to match OnlinePermission. Both paths refuse an
        /// e-mail address already used by another contact or employee. managerAddressId is the
        /// manager address ID, or the local ID in local-only mode.
        /// </summary>
        public async Task<QueryResponse<ContactPerson>> saveContactPerson(ContactPerson contactPerson, int managerAddressId = 0, string url = "")
        {
            List<SqlParameter> paramLIst = new List<SqlParameter>();
            paramLIst.Add(new SqlParameter("@salutation", contactPerson.Salutation ?? ""));
            paramLIst.Add(new SqlParameter("@firstName", contactPerson.firstName ?? ""));
            paramLIst.Add(new SqlParameter("@lastName", contactPerson.lastName ?? ""));
            paramLIst.Add(new SqlParameter("@department", contactPerson.Department ?? ""));
            paramLIst.Add(new SqlParameter("@telefone", contactPerson.Telefone ?? ""));
            paramLIst.Add(new SqlParameter("@mobile", contactPerson.Mobile ?? ""));
            paramLIst.Add(new SqlParameter("@email", contactPerson.Email ?? ""));
            // Counts other contacts with this mail, excluding the contact itself through
            // COALESCE(Fremd_ID, ID), which covers both a stored manager ID and a local-only ID,
            // and counts employees with it. ManagerId is put into the text as an int.
            string subQuery = $"SELECT count(ID) as hasMail FROM ansprechpartner where EMail=@email and COALESCE(Fremd_ID, ID)<>{contactPerson.ManagerId} UNION SELECT count(ID) FROM mitarbeiter WHERE E_Mail=@email;";
            QueryResponse<DataTable> queryResponse = await this.Sql.Select(subQuery, paramLIst);
            if (!queryResponse.Success)
            {
                return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, queryResponse.Message);
            }
            // UNION drops duplicate rows, so equal counts come back as one row. For example, 0 and
            // 0 give a single row, while 2 and 0 give two rows; that is why the second row is
            // checked only when it exists.
            if (queryResponse.Data.Rows[0].DBValue<int, long>("hasMail", !isMSSQL, 0) > 0 && !string.IsNullOrEmpty(contactPerson.Email))
            {
                return new QueryResponse<ContactPerson>(false, ResponseType.Conflict, "Die E-Mail Adresse wurde bereits einem anderen Ansprechpartner oder Mitarbeiter zugeordnet");
            }
            // An empty e-mail skips both conflict checks, so several contacts may share a blank
            // address.
            if (queryResponse.Data.Rows.Count > 1 && queryResponse.Data.Rows[1].DBValue<int, long>("hasMail", !isMSSQL, 0) > 0 && !string.IsNullOrEmpty(contactPerson.Email))
            {
                return new QueryResponse<ContactPerson>(false, ResponseType.Conflict, "Die E-Mail Adresse wurde bereits einem anderen Ansprechpartner oder Mitarbeiter zugeordnet");
            }

            // A positive ManagerId means the contact already exists and is updated.
            if (contactPerson.ManagerId > 0)
            {
                paramLIst.Add(new SqlParameter("@managerId", contactPerson.ManagerId));

                // The address is made local first, because the contact copy needs the local
                // address ID. In local-only mode both helpers return their inputs, so
                // idFromTicketsystem is the ManagerId itself.
                int idFromTicketsystem = await addContactPersonFromManager(contactPerson.ManagerId, await addAddressfromManager(managerAddressId));

                // -1 here means the contact or its address could not be found or copied.
                if (idFromTicketsystem == -1)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.NotFound, "Der Ansprechpartner konnt nicht in der Datenbank gefunden werden");
                }

                // In an interpolated string "{{" yields "{", so "{{{{identifierName}}}}" becomes
                // the literal token {{identifierName}}, which the Replace calls below swap for a
                // key column and its parameter.
                string sql = $"update Ansprechpartner set Anrede = @salutation, Vorname = @firstName, Name = @lastName, Abteilung = @department, Telefon = @telefone, Handy = @mobile, EMail = @email where {{{{identifierName}}}} = {{{{identifier}}}}";

                bool managerSuccess = true;
                // In local-only mode managerSuccess stays true and only the local update runs.
                if(hasManagerConnection)
                {
                    managerSuccess = await managerSQL.UpdateOrDelete(sql.Replace("{{identifierName}}", "Zaehler").Replace("{{identifier}}", "@managerId"), paramLIst);
                }

                if(!managerSuccess)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Beim Speichern des Ansprechpartners in der Datenbank ist leider ein Fehler aufgetreten.");
                }

                // @id is added only after the manager update, so that statement runs without it
                // and the local update has it.
                paramLIst.Add(new SqlParameter("@id", idFromTicketsystem));

                // The local row is keyed by its own ID, which in manager mode is the copy that
                // addContactPersonFromManager found or made.
                bool ticketsystemSuccess = await this.Sql.UpdateOrDelete(sql.Replace("{{identifierName}}", "ID").Replace("{{identifier}}", "@id") , paramLIst);

                if(!ticketsystemSuccess)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Beim Speichern des Ansprechpartners ist leider ein Fehler aufgetreten.");
                }

                // No Aktiv filter is used here, so an inactive account also counts as existing and
                // will not be created a second time.
                QueryResponse<DataTable> onlinePersonQuery = await this.Sql.Select("select id from OnlineAccounts where AnsprechpartnerID = @id", paramLIst);
                if (!onlinePersonQuery.Success)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, onlinePersonQuery.Message);
                }

                // An account is only created when none exists and only removed when one exists, so
                // saving an unchanged flag does nothing to OnlineAccounts.
                if(contactPerson.OnlinePermission)
                {
                    if(onlinePersonQuery.Data.Rows.Count == 0)
                    {
                        // The account is created with Aktiv false and a password mail is sent to
                        // the contact's address; a false result covers both a failed insert and a
                        // failed mail.
                        if (!await setOnlinePermission(idFromTicketsystem, managerAddressId, contactPerson.Email, false, url, contactPerson.Email))
                        {
                            return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Der Server konnte die E-Mail für das Senden des Passwortes leider nicht versenden.");
                        }
                    }
                }
                else
                {
                    // Turning the permission off deletes every online account row for this local
                    // contact ID.
                    if (onlinePersonQuery.Data.Rows.Count >= 1)
                    {
                        if (!await this.Sql.UpdateOrDelete("Delete from OnlineAccounts where AnsprechpartnerID = @id", paramLIst))
                        {
                            return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Der Online-Account konnte leider nicht entfernt werden.");
                        }
                    }
                }

                return new QueryResponse<ContactPerson>(ResponseType.OK, contactPerson);
            }

            // Adresse is filled with the manager address ID when this runs against the manager
            // database and with the local address ID in local-only mode.
            string insertCP = $"insert into Ansprechpartner(Adresse, Anrede, Vorname, Name, Abteilung, Telefon, Handy, EMail ) values( @managerAddressId , @salutation , @firstName , @lastName , @department , @telefone , @mobile , @email ) ";

            // Added after the e-mail check, which does not use it.
            paramLIst.Add(new SqlParameter("@managerAddressId", managerAddressId));
            // With a manager database the contact is created there first, and the local copy is
            // then built from the stored manager row.
            if (hasManagerConnection)
            {
                // The same parameter list is used for both inserts, so the manager insert also
                // carries the extra parameters, which it ignores.
                int cpManagerId = await managerSQL.Insert(insertCP, paramLIst);
                if (cpManagerId == -1)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Beim Anlegen des Ansprechpartners in der Manager-Datenbank ist leider ein Fehler aufgetreten.");
                }
                // Ensures the address exists locally, so the contact copy can point to its local
                // ID.
                int idFromTicketsystem = await addAddressfromManager(managerAddressId);
                if (idFromTicketsystem == -1)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.NotFound, "Die Adresse konnte leider nicht gefunden werden.");
                }
                // Copies the contact row just created in the manager database into the local table
                // with the new manager ID as Fremd_ID.
                int cpTicketsystemID = await addContactPersonFromManager(cpManagerId, idFromTicketsystem);
                if (cpTicketsystemID == -1)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Beim Speichern des Ansprechpartners ist leider ein Fehler aufgetreten.");
                }
                // id holds the local ID and ManagerId the manager ID, the same pairing the update
                // path expects.
                contactPerson.id = cpTicketsystemID;
                contactPerson.ManagerId = cpManagerId;

            }
            else
            {
                // In local-only mode a single insert creates the contact.
                int cpTicketsystemID = await Sql.Insert(insertCP, paramLIst);
                if (cpTicketsystemID == -1)
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Beim Anlegen des Ansprechpartners in der Datenbank ist leider ein Fehler aufgetreten.");
                }
                contactPerson.id = cpTicketsystemID;
                // ManagerId repeats the local ID, so later saves take the update path and the
                // COALESCE exclusion matches this row.
                contactPerson.ManagerId = cpTicketsystemID;
            }

            // A new contact only gets an account when asked for; the account is keyed by the local
            // contact ID.
            if (contactPerson.OnlinePermission)
            {
                if (!await setOnlinePermission(contactPerson.id, managerAddressId, contactPerson.Email, false, url, contactPerson.Email))
                {
                    return new QueryResponse<ContactPerson>(false, ResponseType.InternalServerError, "Der Server konnte die E-Mail für das Senden des Passwortes leider nicht versenden.");
                }
            }

            return new QueryResponse<ContactPerson>(ResponseType.Created, contactPerson);
        }

        /// <summary>
        /// Turns a contact's online access on or off from a request that carries the local contact
        /// ID. Turning it on creates an active account and mails a password link; turning it off
        /// deletes the contact's accounts.
        /// </summary>
        public async Task<QueryResponse<object>> updateOnlinePersmissionByRoute(OnlineAccessRequest onlineAccess)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@contactPersonID", onlineAccess.ContactPersonID),
            };

            if (onlineAccess.Active)
            {
                // Reads the contact's local address ID, its e-mail and the address's Fremd_ID with
                // one join, so a contact without a local address row is reported as not found.
                QueryResponse<DataTable> queryResponse = await this.Sql.Select("SELECT a.adresse,a.EMail,ad.Fremd_ID FROM ansprechpartner a join adressen ad on ad.ID=a.adresse WHERE a.id=@contactPersonID", paramList);
                if (!queryResponse.Success)
                {
                    return new QueryResponse<object?>(false, ResponseType.InternalServerError, queryResponse.Message);
                }

                if (queryResponse.Data.Rows.Count == 0)
                {
                    return new QueryResponse<object?>(false, ResponseType.NotFound, "Der angegebene Ansprechpartner konnte leider nicht gefunden werden");
                }

                // The manager address ID is preferred, with the local adresse column as the
                // fallback value; in local-only mode Fremd_ID is NULL, so the local address ID is
                // stored on the account.
                int managerAddressId = queryResponse.Data.Rows[0].DBValue<int>("Fremd_ID", queryResponse.Data.Rows[0].DBValue("adresse", 0));
                string mail = queryResponse.Data.Rows[0].DBValue<string>("EMail");

                // A password mail cannot be sent without an address, so no account row is created
                // in this case.
                if (string.IsNullOrEmpty(mail))
                {
                    return new QueryResponse<object?>(false, ResponseType.NoContent, "Der angegebene Ansprechpartner hat keine E-Mail-Adresse hinterlegt");
                }


                // Unlike saveContactPerson, this path creates the account with Aktiv true, and it
                // passes the request's server URL, which must not be empty.
                if(await setOnlinePermission(onlineAccess.ContactPersonID, managerAddressId, mail, true, onlineAccess.ServerURL, mail))
                {
                    return new QueryResponse<object?>(ResponseType.OK, null);
                }
                return new QueryResponse<object?>(false, ResponseType.InternalServerError, "Unerwarteter Fehler beim versenden der Passwort-E-Mail");
            }


            // Removes all accounts for the contact; the returned status depends only on the delete
            // result.
            if (await this.Sql.UpdateOrDelete("Delete from OnlineAccounts where AnsprechpartnerID = @contactPersonID", paramList))
            {
                return new QueryResponse<object?>(ResponseType.OK, null);
            }

            return new QueryResponse<object?>(false, ResponseType.InternalServerError, "Unerwarteter Fehler beim löschen des Online-Accounts.");
        }

        /// <summary>
        /// Inserts an online account row and then mails the password link; true only when both
        /// succeed. Each caller shown passes the contact's e-mail as both username and mail.
        /// </summary>
        async Task<bool> setOnlinePermission(int contactPersonId, int AddressId, string username, bool active, string url, string mail)
        {
            // An empty URL returns false before anything is written, because the mail needs the
            // link base.
            if (url == "")
                return false;

            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@contactPersonId", contactPersonId),
                new SqlParameter("@addressID", AddressId),
                new SqlParameter("@username", username),
                new SqlParameter("@active", active)
            };
            // The insert runs before the mail, so a false result caused by a failed mail leaves
            // this row in place.
            int newId = await this.Sql.Insert("insert into OnlineAccounts (AdresseID, AnsprechpartnerID, Anmeldename, Aktiv) values(@addressID, @contactPersonId, @username, @active)", paramList);
            if (newId == -1)
            {
                return false;
            }

            // The token is built from the contact ID and username, together with the remaining
            // fixed arguments.
            string token = this.Helper.generateCustomerToken(contactPersonId, username, "", "", false, true, false);

            var statusMail = await this.Mail.sendContactpersonPasswordMail(url, token, mail);

            // The result of the whole operation is the mail result once the insert has succeeded.
            return statusMail.Success;
        }
    }
}
