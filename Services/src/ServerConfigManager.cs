/*
 * Validates and writes server configuration through one shared Models.Settings.Settings object.
 * Each setter replaces one section of it and then persists the whole object with saveSettings.
 * checkPermissionToAppsettings probes whether the settings file can be read and then written,
 * returning a QueryResponse with a German message for the step that failed. setConnectionString
 * first proves the database is reachable through the matching ISQL class, and for the ticket
 * system also checks the executable's folder, before storing anything. Exceptions in the setters
 * outside these checks are not caught and reach the caller.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Models;
using Models.Response;
using Models.Settings;
using Newtonsoft.Json;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Models.Interfaces;

namespace Services
{
    public class ServerConfigManager
    {
        /// <summary>
        /// Shared by all methods and changed in place, so each save also writes any changes left by
        /// earlier calls.
        /// </summary>
        private Models.Settings.Settings _settings;

        public ILogger<ServerConfigManager> Logger { get; }
        public IServiceProvider ServiceProvider { get; }

        public ServerConfigManager(ILogger<ServerConfigManager> logger, IServiceProvider serviceProvider)
        {
            Logger = logger;
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Reading is tested before writing; a read failure returns at once without trying the
        /// write. Each failure is logged with its exception and returned with a message naming the
        /// missing read or write right.
        /// </summary>
        public async Task<QueryResponse<object>> checkPermissionToAppsettings()
        {
            try
            {
                // _settings is never assigned in this class, so every method depends on it
                // being set before use.
                _settings.loadSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Laden von appsettings");
                return new QueryResponse<object>(false, ResponseType.Exception, "Leider konnte die \"appsettings.json\" nicht geladen werden. Dies kann daran liegen, dass der Benutzer keine Leserechte auf diese Datei hat. ");
            }
            
            try
            {
                await _settings.saveSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Schreiben von appsettings");
                return new QueryResponse<object>(false, ResponseType.Exception, "Leider kann die \"appsettings.json\" nicht beschrieben werden. Dies kann daran liegen, dass der Benutzer keine Schreibrechte auf diese Datei hat. ");
            }

            return new QueryResponse<object>(true, ResponseType.Success);
        }

        /// <summary>
        /// Stores the key as given, with no check, and saves the whole settings object.
        /// </summary>
        public async Task setLicense(string licenseKey)
        {
            _settings.LicenseKey = licenseKey;
            await _settings.saveSettings();
        }

        /// <summary>
        /// Any sqlType other than the exact string MYSQL, including null or lower-case mysql,
        /// selects SQL Server.
        /// </summary>
        public async Task<QueryResponse<object>> setConnectionString(bool isTicketsystem, string connectionString, string sqlType, string ticketDirectoryPath = "")
        {
            ISQL databaseInterface = null;
            if (sqlType == "MYSQL")
                databaseInterface = new MYSQL(connectionString, ServiceProvider);
            else
                databaseInterface = new MSSQL(connectionString, ServiceProvider);

            // The given string is tested before anything is stored, so a failed check leaves the
            // settings unchanged.
            if (await databaseInterface.CheckConnection() == false)
                return new QueryResponse<object>(false, ResponseType.ConnectionString, "Es Konnte leider keine Verbindung mit der Datenbank hergestellt werden. Bitte versuchen Sie andere Einstellungen.");

            if (isTicketsystem)
            {
                // ticketDirectoryPath must name the folder that holds the executable, since the
                // file name is appended with a backslash; a wrong path returns without storing the
                // already verified connection string.
                if (!File.Exists(ticketDirectoryPath + "\\TelviMex.exe"))
                    return new QueryResponse<object>(false, ResponseType.ConnectionString, "Der von Ihnen eingegeben Pfad zum SYRINEX-Ticketsystem schein falsch zu sein. Bitte stellen Sie sicher, dass Sie den Pfad zum Ordner angeben, wo sich die EXE befindet.");

                _settings.TicketsystemDBTypes = sqlType;
                // ConnectionStrings is read, changed and assigned back, so the change takes effect
                // whether the property returns the stored object or a copy.
                var connectionStrings = _settings.ConnectionStrings;
                connectionStrings.ticketsystem = connectionString;
                _settings.ConnectionStrings = connectionStrings;
                _settings.TicketsystemDesktopPath = ticketDirectoryPath;
            }
            else
            {
                _settings.ManagerDBTypes = sqlType;
                var connectionStrings = _settings.ConnectionStrings;
                connectionStrings.manager = connectionString;
                _settings.ConnectionStrings = connectionStrings;
            }

            await _settings.saveSettings();

            return new QueryResponse<object>(ResponseType.Success);
        }

        public async Task setServerFinding(ServerFinding serverFinding)
        {
            // FindAutomatically is forced to true whatever the caller sent, and lower-case umlauts
            // are spelled out, e.g. Büro-PC becomes Buero-PC. Upper-case Ä, Ö, Ü and ß stay as
            // they are, and a null name throws.
            serverFinding.FindAutomatically = true;
            serverFinding.ServerName = serverFinding.ServerName.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue");
            serverFinding.DomainName = serverFinding.DomainName.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue");

            _settings.ServerFinding = serverFinding;
            await _settings.saveSettings();
        }
        
        /// <summary>
        /// Replaces the whole section with the given object and saves it without validation.
        /// </summary>
        public async Task setUrls(WebConfig webConfig)
        {
            _settings.Webconfig = webConfig;
            await _settings.saveSettings();
        }
        
        /// <summary>
        /// Replaces the whole JWT section and saves it without validation; the new values only
        /// reach code that reads them from the settings afterwards.
        /// </summary>
        public async Task setJwt(JwtConfig jwtConfig)
        {
            _settings.JwtConfig = jwtConfig;
            await _settings.saveSettings();
        }
    }
}
