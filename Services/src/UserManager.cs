/*
 * Handles sign-in and password handling for two kinds of users: employees from the mitarbeiter
 * table and customer contacts with an OnlineAccounts entry. Login and renewToken check the license
 * seat and the device before they issue tokens, and renewToken rebuilds the token from the claims
 * of the current request's JWT through Helper. Password recovery takes two steps:
 * sendPasswordRecoveryMail mails a recovery token, and recoverPassword later receives that token
 * and writes the new hash. recoverPassword and updateCustomerCredentials record the token they
 * used in a static list, shared by every instance, so that token is refused the next time. The
 * constructor can also build a second database connection, which is used only to copy employee
 * password changes.
 */
using TelviMex.Basic;
using TelviMex.Mail;
using ObdaLia;
using Models;
using Models.Extentions;
using Models.Interfaces;
using Models.Licence;
using Models.Response;
using Models.Super;
using Models.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Services
{
    /// <summary>
    /// Each instance sets up its own optional manager connection when it is built, while
    /// invalidTokens is static and therefore shared by all instances in the process.
    /// </summary>
    public class UserManager
    {
        private ILicense license;
        /// <summary>
        /// Stays null unless ManagerDBTypes is configured; it is used only in recoverPassword,
        /// behind the hasManagerConnection check.
        /// </summary>
        private Models.Interfaces.ISQL managerSQL = null;
        private Mail mail;
        private IConfiguration Configuration;
        private bool hasManagerConnection = false;

        public ISQL Sql { get; }
        public Helper Helper { get; }
        public CustomerLoginService CustomerLoginService { get; }
        public AppSettingsHelper AppSettingsHelper { get; }

        /// <summary>
        /// Holds the full token strings already used to reset a password or set customer
        /// credentials; entries are only ever added and are matched by exact string comparison.
        /// </summary>
        static List<string> invalidTokens = [];

        List<LoginSpam> loginTries = [];

        public UserManager(ISQL sql, Helper helper, ILicense license, Mail mail, IConfiguration configuration, IServiceProvider serviceProvider, CustomerLoginService customerLoginService, AppSettingsHelper appSettingsHelper)
        {
            this.Sql = sql;
            this.Helper = helper;
            this.license = license;
            this.mail = mail;
            Configuration = configuration;
            this.CustomerLoginService = customerLoginService;
            AppSettingsHelper = appSettingsHelper;
            // Value is null when the key is missing and empty when it is set blank; either case
            // leaves the manager connection off.
            string managerDbTypes = Configuration.GetSection("ManagerDBTypes").Value;
            if (managerDbTypes != "" && managerDbTypes != null)
            {
                hasManagerConnection = true;
                string connectionstring = AppSettingsHelper.ReadAppSetting<string>("ConnectionStrings:manager", null);
                // Encrypted defaults to false; when it is true, the stored connection string is
                // decrypted before the connection object is built.
                if (AppSettingsHelper.ReadAppSetting("Encrypted", false))
                {
                    connectionstring = AppSettingsHelper.GetDecryptedAppSetting(connectionstring);
                }
                // Only the exact value "MYSQL" selects MySQL; any other non-empty value, for
                // example "mysql" or "MSSQL", gives an MSSQL connection.
                this.managerSQL = managerDbTypes == "MYSQL" ? new MYSQL(connectionstring, serviceProvider) : new MSSQL(connectionstring, serviceProvider);
            }
            
        }

        /// <summary>
        ///     Logt den übergebenen User ein.
        /// </summary>
        public async Task<QueryResponse<object>> Login(LoginRequest loginData, bool isMailmanagement = false)
        {
            // A fixed desktop account is checked against a decrypted configuration value instead
            // of the database, so it skips the license and device checks and gets a single token
            // with user id -1 and no refresh token.
            if (loginData.username == "TicketsystemDesktop" && loginData.password == AppSettingsHelper.GetDecryptedAppSetting(Configuration.GetSection("Desktop_Api_Password").Value) )
            {
                var tokenstr = await Helper.generateToken(-1, "Ticketsystem", "Desktop", "TicketsystemDesktop", "TicketsystemDesktop", "TicketsystemDesktop", false, false, true, false);
                return new QueryResponse<object>(ResponseType.success, new { token = tokenstr });
            }

            // Uses the same hashing call that recoverPassword and updateCustomerCredentials use
            // when they store passwords, so the SQL comparison matches the stored hashes.
            List<SqlParameter> parameter = new List<SqlParameter>
            {
                new SqlParameter("@username", loginData.username),
                new SqlParameter("@password", Helper.createMD5Hash(loginData.password, true))
            };

            // The username is matched against the E_Mail column, and rows with Art 255 are
            // excluded; COALESCE turns a null Art into 0, so those rows stay in.
            var tableResult = await Sql.Select("Select ID, Vorname, Name, Anmeldename from mitarbeiter where E_Mail = @username and Passwort = @password and COALESCE(Art, 0) <> 255", parameter);
            if (!tableResult.Success)
            {
                return new QueryResponse<object>(false, ResponseType.databaseError, tableResult.Message);
            }
            // The prefix is used only in the login error message below.
            var mailPrefix = isMailmanagement ? "Ticketsystem: " : "";
            // Exactly one row is required, so both no match and two employees with the same e-mail
            // and hash end in the login error.
            if (tableResult.Data.Rows.Count == 1)
            {
                var result = tableResult.Data.Rows[0];
                int userId = result.DBValue("ID", 0);
                string firstName = result.DBValue<string>("Vorname");
                string lastName = result.DBValue<string>("Name");
                string userName = result.DBValue<string>("Anmeldename");
                Console.WriteLine("Username: "+userName);
                // Mailmanagement logins skip both license seat registration and device
                // registration.
                if (!isMailmanagement)
                {
                    // When Anmeldename is empty, the seat is registered under the e-mail the user
                    // typed instead.
                    var isValid = license.AddUser(userId, string.IsNullOrEmpty(userName) ? loginData.username : userName);
                    if (!isValid.Success)
                    {
                        // The failed license result itself becomes the response, with its type and
                        // data overwritten so the client receives listType "license".
                        isValid.ResponseType = ResponseType.licenseLimit;
                        isValid.Data = new { listType = "license" };
                        return isValid;
                    }
                }
                string deviceDescription = isMailmanagement ? "Mailmanagement" : loginData.deviceDescription;
                // A new UID is made for each login; it goes into both tokens, and renewToken later
                // reads it back to register the same device again.
                string uid = Guid.NewGuid().ToString();
                if (!isMailmanagement)
                {
                    var dataBaseResult = await license.addUserLoginToDataBase(userId, deviceDescription, uid);
                    if (!dataBaseResult.Success)
                    {
                        // A device registration failure keeps that call's response type and
                        // message and returns its data under listType "devices".
                        return new QueryResponse<object>(false, dataBaseResult.ResponseType, dataBaseResult.Message) { Data = new { listType = "devices", devices = dataBaseResult.Data } };
                    }
                }
                // The access token and the refresh token carry the same claims and differ only in
                // the eighth argument, which is true for the refresh token.
                string token = await Helper.generateToken(userId, firstName, lastName, loginData.username, deviceDescription, uid, false, false, false, isMailmanagement);
                string refreshToken = await Helper.generateToken(userId, firstName, lastName, loginData.username, deviceDescription, uid, true, false, false, isMailmanagement);
                return new QueryResponse<object>(ResponseType.success, new { token, refreshToken });
            }
            else
            {
                return new QueryResponse<object>(false, ResponseType.loginError, mailPrefix + " Anmeldename oder Passwort falsch. Bitte versuchen Sie es erneut.");
            }
        }

        /// <summary>
        /// Employees and mailmanagement users get their employee row checked again, then the
        /// license and device for non-mailmanagement users, and receive one new token with the same
        /// device UID; any other caller is treated as a customer contact.
        /// </summary>
        public async Task<QueryResponse<string>> renewToken()
        {
            int userId = Helper.getIdFromJWT();
            if (Helper.userIsInRole("employee") || Helper.userIsInRole("mailmanagement"))
            {
                string firstName = Helper.getFirstNameFromJWT();
                string lastName = Helper.getLastNameFromJWT();
                string userName = Helper.getUserNameFromJWT();
                string deviceUID = Helper.getDeviceUIDFromJWT();
                string deviceDescription = Helper.getDeviceDescriptionFromJWT();
                var userIdResult = await Sql.Select("Select ID, Anmeldename from Mitarbeiter where ID = @userid and COALESCE(Art, 0) <> 255", new List<SqlParameter>
                {
                    new SqlParameter("@userid", userId)
                });
                if (!userIdResult.Success)
                {
                    return new QueryResponse<string>(false, ResponseType.databaseError, userIdResult.Message);
                }
                // An account deleted or marked Art 255 since the token was issued is refused, even
                // though its token is still valid.
                if (userIdResult.Data.Rows.Count != 1)
                {
                    return new QueryResponse<string>(false, ResponseType.licenseLimit, "Sie besitzen leider keine Berechtigung mehr um auf diesen Inhalt zuzugreifen.");
                }
                if (!Helper.userIsInRole("mailmanagement"))
                {
                    // Unlike Login, this passes the database Anmeldename without falling back to
                    // the e-mail.
                    var resultAddUser = license.AddUser(userId, userIdResult.Data.Rows[0].DBValue<string>("Anmeldename"));
                    if (!resultAddUser.Success)
                    {
                        return new QueryResponse<string>(false, ResponseType.licenseLimit, resultAddUser.Message);
                    }
                    
                }

                if (!Helper.userIsInRole("mailmanagement"))
                {
                    // Registers the device UID taken from the token again, so the renewed session
                    // stays bound to the device of the original login.
                    var isValidRefreshToken = await license.addUserLoginToDataBase(userId, deviceDescription, deviceUID);
                    if (!isValidRefreshToken.Success)
                    {
                        return new QueryResponse<string>(false, isValidRefreshToken.ResponseType, isValidRefreshToken.Message);
                    }
                }
                string token = await Helper.generateToken(userId, firstName, lastName, userName, deviceDescription, deviceUID, false, false, false, Helper.userIsInRole("mailmanagement"));
                return new QueryResponse<string>(ResponseType.success, token);
            }
            // Customers are renewed only while their online account for the contact id from the
            // token is active.
            var customerIdResult = await Sql.Select("select ID from OnlineAccounts where AnsprechpartnerID = @userId and Aktiv = 1", new List<SqlParameter>
            {
                new SqlParameter("@userid", userId)
            });
            if (!customerIdResult.Success)
            {
                return new QueryResponse<string>(false, ResponseType.databaseError, customerIdResult.Message);
            }
            if (customerIdResult.Data.Rows.Count != 1)
            {
                return new QueryResponse<string>(false, ResponseType.licenseLimit, "Sie besitzen leider keine Berechtigung mehr um Auf diesen Inhalt zuzugreifen.");
            }
            // The fifth argument is true, the same value loginCustomer passes for its refresh
            // token.
            return new QueryResponse<string>(ResponseType.success, Helper.generateCustomerToken(userId, Helper.getUserNameFromJWT(), Helper.getFirstNameFromJWT(), Helper.getLastNameFromJWT(), true));
        }


        /// <summary>
        /// Looks up the e-mail among employees first and only then among active customer accounts,
        /// then mails a recovery token together with the given url.
        /// </summary>
        public async Task<QueryResponse<object>> sendPasswordRecoveryMail(string mail, string url)
        {
            List<SqlParameter> paramList = new List<SqlParameter> { new SqlParameter("@mail", mail) };
            var userIdResult = await Sql.Select("SELECT id, Name, Vorname from mitarbeiter where E_Mail = @mail", paramList);
            if (!userIdResult.Success)
            {
                return new QueryResponse<object>(false, ResponseType.databaseError, userIdResult.Message);
            }
            Person p;
            string token = "";
            // Employees take precedence: an address present in both tables resets the employee's
            // password.
            if (userIdResult.Data.Rows.Count == 0)
            {
                var resultCustomer = await Sql.Select("select a.id,a.Vorname,a.Name from ansprechpartner a join OnlineAccounts oa on oa.AnsprechpartnerID=a.ID where a.EMail=@mail and oa.Aktiv=1;", paramList);
                if (!resultCustomer.Success)
                {
                    return new QueryResponse<object>(false, ResponseType.databaseError, resultCustomer.Message);
                }
                if (resultCustomer.Data.Rows.Count == 0)
                {
                    return new QueryResponse<object>(false, ResponseType.loginError, "Die angegeben E-Mail-Adresse konnte leider nicht gefunden werden. Bitte versuchen Sie eine andere.");
                }
                p = new Person(resultCustomer.Data.Rows[0].DBValue("id", 0), resultCustomer.Data.Rows[0].DBValue<string>("Vorname"), resultCustomer.Data.Rows[0].DBValue<string>("Name"));
                // The customer recovery token is told apart from an employee one by the role that
                // recoverPassword checks for, which sends the update to OnlineAccounts.
                token = Helper.generateCustomerToken(p.id, mail, p.firstName, p.lastName, false, false, true);
            }
            else
            {
                p = new Person(userIdResult.Data.Rows[0].DBValue("id", 0), userIdResult.Data.Rows[0].DBValue<string>("Vorname"), userIdResult.Data.Rows[0].DBValue<string>("Name"));
                // The employee recovery token has the ninth argument set to true, with empty
                // username, device description and UID.
                token = await Helper.generateToken(p.id, p.firstName, p.lastName, "", "", "", false, true, false, false);
            }
            

            // A mail failure is passed back unchanged.
            var mailResult = await this.mail.sendPasswordRecoveryMail(url, token, mail);
            if (!mailResult.Success)
            {
                return mailResult;
            }
            return new QueryResponse<object>(ResponseType.success, "");
        }

        public async Task<QueryResponse<object>> recoverPassword(string newPassword)
        {
            // The token must carry the recovery claim as the string "true" and must not already be
            // in invalidTokens.
            if (Helper.getIsPasswordRecoveryFromJWT() != "true" || invalidTokens.Find(it => it == Helper.getTokenString()) != null)
            {
                return new QueryResponse<object>(false, ResponseType.notAuthorized, "Der übergeben Token ist nicht gültig für das Zurücksetzen eines Passworts.");
            }
            string password = Helper.createMD5Hash(newPassword, true);
            var paramList = new List<SqlParameter> { new SqlParameter("@userid", Helper.getIdFromJWT()), new SqlParameter("@password", password) };
            // The role in the token decides which table gets the new hash, the customer accounts
            // or the employees.
            if (Helper.userIsInRole("passwordRecoveryCustomer"))
            {
                if (!await Sql.UpdateOrDelete("update OnlineAccounts set Passwort = @password where AnsprechpartnerID = @userid", paramList))
                {
                    return new QueryResponse<object>(false, ResponseType.databaseError, "Unbekannter Fehler beim setzen des Passworts im SYRINEX-Ticketsytem");
                }
            }
            else
            {
                if (!await Sql.UpdateOrDelete("update mitarbeiter set Passwort = @password where ID = @userid", paramList))
                {
                    return new QueryResponse<object>(false, ResponseType.databaseError, "Unbekannter Fehler beim setzen des Passworts im SYRINEX-Ticketsytem");
                }
                // The manager copy runs after the main update; if it fails, the main password has
                // already changed, but the token is not yet recorded, so the same token can run
                // both updates again.
                if (hasManagerConnection)
                {
                    if (!await managerSQL.UpdateOrDelete("update mitarbeiter set Passwort = @password where Mitarbeiter = @userid", paramList))
                    {
                        return new QueryResponse<object>(false, ResponseType.databaseError, "Unbekannter Fehler beim setzen des Passworts im SYRINEX-Manager");
                    }
                }
                
            }
            // The token is marked as used only after every update has succeeded.
            invalidTokens.Add(Helper.getTokenString());
            return new QueryResponse<object>(ResponseType.info, "");
        }


        public async Task<QueryResponse<object>> loginCustomer(LoginRequest loginData)
        {
            // With the customer login feature off, the caller gets the same login error as for
            // wrong credentials.
            if (!license.isFeatureActive(Features.CustomerLogin))
            {
                return new QueryResponse<object>(false, ResponseType.loginError, "Anmeldename oder Passwort falsch. Bitter versuchen Sie es erneut.");
            }
            List<SqlParameter> parameter = new List<SqlParameter>
            {
                new SqlParameter("@username", loginData.username),
                new SqlParameter("@password", Helper.createMD5Hash(loginData.password, true))
            };
            var result = await Sql.Select("SELECT oa.ID,oa.AnsprechpartnerID,a.Vorname,a.Name FROM OnlineAccounts oa JOIN ansprechpartner a on a.ID=oa.AnsprechpartnerID WHERE oa.Anmeldename=@username AND oa.Passwort=@password AND oa.Aktiv=1;", parameter);
            if (!result.Success)
            {
                return new QueryResponse<object>(false, ResponseType.databaseError, result.Message);
            }
            // Credentials are checked before the WithLogin setting, so the message saying customer
            // login is deactivated only appears for a valid username and password.
            if (result.Data.Rows.Count == 1)
            {
                if (!CustomerLoginService.CustomerLoginSettings.WithLogin)
                {
                    return new QueryResponse<object>(false, ResponseType.parmeterError, "Der Betreiber der Seite hat die Anmeldung für Kunden deaktiviert. Bitte wenden Sie sich an den Betreiber der Seite.");
                }
                var resultData = result.Data.Rows[0];
                // The token subject is AnsprechpartnerID, not the OnlineAccounts ID the query also
                // returns; the refresh token differs only in the last argument, which is true.
                string token = Helper.generateCustomerToken(resultData.DBValue<int>("AnsprechpartnerID", 0), loginData.username, resultData.DBValue<string>("Vorname"), resultData.DBValue<string>("Name"), false);
                string refreshToken = Helper.generateCustomerToken(result.Data.Rows[0].DBValue<int>("AnsprechpartnerID", 0), loginData.username, resultData.DBValue<string>("Vorname"), resultData.DBValue<string>("Name"), true);
                return new QueryResponse<object>(ResponseType.success, new { token, refreshToken });
            }
            return new QueryResponse<object>(false, ResponseType.loginError, "Anmeldename oder Passwort falsch. Bitter versuchen Sie es erneut.");
        }

        /// <summary>
        /// Sets the username and password and reactivates the account for the contact id in the
        /// current token; only the reuse list is checked, and the token is then recorded so it
        /// works once.
        /// </summary>
        public async Task<QueryResponse<object>> updateCustomerCredentials(LoginRequest user)
        {
            if (invalidTokens.Find(it => it == Helper.getTokenString()) != null)
            {
                return new QueryResponse<object>(false, ResponseType.notAuthorized, "Der übergeben Token ist nicht gültig für das Setzen eines Passworts.");
            }
            List<SqlParameter> parameter = new List<SqlParameter>
            {
                new SqlParameter("@id", Helper.getIdFromJWT()),
                new SqlParameter("@username", user.username),
                new SqlParameter("@password", Helper.createMD5Hash(user.password, true))
            };
            // Aktiv is forced to 1, so this also turns on an inactive account for that contact.
            if (!await Sql.UpdateOrDelete("UPDATE OnlineAccounts set Anmeldename = @username, Passwort = @password, Aktiv = 1 where AnsprechpartnerID = @id", parameter))
            {
                return new QueryResponse<object>(false, ResponseType.databaseError, "Beim Speichern der Daten ist leider ein Fehler aufgetreten. Bitte versuchen Sie es später noch einmal.");
            }
            invalidTokens.Add(Helper.getTokenString());
            return new QueryResponse<object>(ResponseType.success, null);
        }
    }
}
