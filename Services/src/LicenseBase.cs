/*
 * Tracks the devices each user has signed in from in the App_Anmeldungen table and caps them at
 * three per user. addUserLoginToDataBase registers a device; when the cap is reached it returns
 * the current list so the caller can remove one with removeDeviceFromDB. removeDeviceFromDbByUid
 * removes the device named in the current token. Once the user has no devices left, it calls the
 * virtual releaseLicense, which License and LicenseStripe override. isMSSQL, taken from the
 * TicketsystemDBTypes setting, is passed along whenever a count is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Models.Extentions;
using Models.Licence;
using Models.Response;
using Models.Interfaces;

namespace Services
{
    public abstract class LicenseBase
    {
        public IConfiguration Configuration { get; }
        public ISQL Sql { get; }
        public Helper Helper { get; }

        /// <summary>
        /// True only when the setting is exactly MSSQL; a missing setting or any other value gives
        /// false.
        /// </summary>
        private bool isMSSQL { get; set; }

        public LicenseBase(IConfiguration configuration, ISQL sql, Helper helper)
        {
            Configuration = configuration;
            Sql = sql;
            Helper = helper;
            isMSSQL = configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
        }

        /// <summary>
        /// If the pair of user and device UID already exists, the call succeeds without change. If
        /// the user already has three or more devices, it fails and carries all of their logins.
        /// Otherwise a row is inserted with the server's local time.
        /// </summary>
        public async Task<QueryResponse<LicenseLogin[]>> addUserLoginToDataBase(int userId, string deviceDescription, string generatedUID)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@userId", userId),
                new SqlParameter("@deviceUID", generatedUID),
            };
            var countResponse = await Sql.Select("select Cast(count(ID) as int) as count from App_Anmeldungen aa where deviceUID = @deviceUID and Mitarbeiter = @userId", paramList);

            if (!countResponse.Success)
            {
                return new QueryResponse<LicenseLogin[]>(false, countResponse.Message);
            }

            // Only a count of exactly 1 returns early; 0 falls through to the cap check, and so
            // would a duplicated pair counting 2.
            if (countResponse.Data.Rows[0].DBValue<int, long>("count", !isMSSQL, 0) == 1)
            {
                return new QueryResponse<LicenseLogin[]>(true);
            }

            // Reuses paramList, which still holds @deviceUID although only @userId is referenced
            // here.
            var tableResponse = await Sql.Select("select ID, Geraetebezeichnung, Datum from App_Anmeldungen aa where Mitarbeiter = @userId", paramList);
            if (!tableResponse.Success)
            {
                return new QueryResponse<LicenseLogin[]>(false, tableResponse.Message);
            }

            // With three rows the user is refused and gets all three back; with two, the insert
            // below makes it three, so the next new device is refused.
            if (tableResponse.Data.Rows.Count >= 3)
            {
                List<LicenseLogin> tempList = new List<LicenseLogin>();

                foreach (DataRow row in tableResponse.Data.Rows)
                {
                    tempList.Add(new LicenseLogin(row.DBValue<int>("ID"), row.DBValue<string>("Geraetebezeichnung"), row.DBValue<DateTime>("Datum")));
                }
                return new QueryResponse<LicenseLogin[]>(false, ResponseType.misc, "Es sind bereits 3 Geräte mit diesem Benutzer verknüpft. ")
                {
                    Data = tempList.ToArray()
                };
            }

            paramList.Add(new SqlParameter("@deviceDescription", deviceDescription));
            paramList.Add(new SqlParameter("@date", DateTime.Now));
            int insertInt = await Sql.Insert("insert into App_Anmeldungen  (Mitarbeiter, Geraetebezeichnung, deviceUID, Datum) values (@userId, @deviceDescription, @deviceUID, @date)", paramList);
            if (insertInt == -1)
            {
                return new QueryResponse<LicenseLogin[]>(false, ResponseType.error, "Unerwarteter Fehler beim Anlegen einer neuen Benutzerlizenz. Bitte versuchen Sie es erneut.");
            }

            return new QueryResponse<LicenseLogin[]>(true);
        }

        public async Task<QueryResponse<object>> removeDeviceFromDB(int id)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@id", id));

            if (await Sql.UpdateOrDelete("delete from App_Anmeldungen where id = @id", paramList))
            {
                return new QueryResponse<object>(ResponseType.success, "");

            }
            return new QueryResponse<object>(false, ResponseType.error, "Das Geräte konnte aus unerwarteten Gründen nicht gelöscht werden. Bitte versuchen Sie es später noch einmal.");
        }

        /// <summary>
        /// Device UID and user id come from the current request's token, so this needs configJwt
        /// and an active request. The delete matches on UID alone, and nothing else runs if it
        /// fails. The user's remaining rows are then counted, and at zero the licence is released.
        /// A count that cannot be read yields failure although the row is already gone.
        /// </summary>
        public async Task<QueryResponse<object>> removeDeviceFromDbByUid()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@uid", Helper.getDeviceUIDFromJWT()));

            if (await Sql.UpdateOrDelete("delete from App_Anmeldungen where deviceUID = @uid", paramList))
            {
                paramList.Add(new SqlParameter("@userId", Helper.getIdFromJWT()));
                var countResponse = await Sql.Select("select count(ID) as count from App_Anmeldungen aa WHERE Mitarbeiter = @userId", paramList);
                if (!countResponse.Success)
                {
                    return new QueryResponse<object>(false, countResponse.Message);
                }

                if (countResponse.Data.Rows[0].DBValue<int, long>("count", !isMSSQL, 0) == 0)
                {
                    if (!this.releaseLicense(Helper.getIdFromJWT(), Helper.getUserNameFromJWT()))
                    {
                        return new QueryResponse<object>(false, ResponseType.error, "Unerwarteter Fehler beim Freigeben der Lizenz des Benutzers");
                    }
                }
                return new QueryResponse<object>(ResponseType.success, "");

            }
            return new QueryResponse<object>(false, ResponseType.error, "Das Geräte konnte aus unerwarteten Gründen nicht gelöscht werden. Bitte versuchen Sie es später noch einmal.");
        }

        public virtual bool releaseLicense(int userId, string userName)
        {
            return true;
        }
    }
}
