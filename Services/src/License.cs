/*
 * Books, frees and checks user licences through the licence manager library, using the key from
 * the LicenseKey configuration entry. Each operation creates its own manager in a using block,
 * attaches an OnResult handler that logs reported error text, and then calls BookLicense,
 * FreeLicense or GetLicense. AddUser and isFeatureActive turn any exception into a failed response
 * or false. releaseLicense lets exceptions reach its caller, which in LicenseBase is
 * removeDeviceFromDbByUid when a user's last device is removed.
 */
using ObdaLia;
using ObdaLia.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models.Licence;
using Models.Response;
using System;
using System.Collections.Generic;
using Models.Interfaces;

namespace Services
{
    public class License : LicenseBase, ILicense
    {
        /// <summary>
        /// These hide the base-class properties but receive the same objects, so code typed as
        /// LicenseBase or as License sees identical values.
        /// </summary>
        public new IConfiguration Configuration { get; }
        public ILogger<License> Logger { get; }
        public new ISQL Sql { get; }
        public new Helper Helper { get; }
        public IWebHostEnvironment Env { get; }

        private bool isMSSQL { get; set; }

        public License(IConfiguration configuration, ILogger<License> logger, ISQL sql, Helper helper, IWebHostEnvironment env) : base(configuration, sql, helper)
        {
            Configuration = configuration;
            Logger = logger;
            Sql = sql;
            Helper = helper;
            Env = env;
            isMSSQL = configuration.GetSection("TicketsystemDBTypes").Value == "MSSQL";
        }

        public QueryResponse<object> AddUser(int userId, string userName)
        {
            try
            {
                using (var licenseManager = LicenseManager.Create(null))
                {
                    string errorText = "";
                    Console.WriteLine("Username in AddUser: " + userName);

                    // The lambda writes into errorText, so the response carries the library's
                    // message only if the event fires before the response is built; the success
                    // flag comes from BookLicense itself.
                    licenseManager.OnResult += new EventHandler<LicenseResult>((sender, e) => {
                        if (!string.IsNullOrEmpty(e.Errortext))
                        {
                            Logger.LogError(e.Errortext, e);
                            errorText = "LizenzDLL: " + e.Errortext;
                        }
                    });

                    var license = GetLicense();
                    var success = licenseManager.BookLicense(license, userName, Environment.MachineName, userId.ToString());

                    return new QueryResponse<object>(success, errorText);
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a failed response with a prefix that sets them apart from
                // errors reported through OnResult.
                return new QueryResponse<object>(false, "LizenzDLLCatch: " + ex.Message);
            }
        }

        /// <summary>
        /// A new licence object is built on every call from the configured key and fixed arguments.
        /// </summary>
        private ObdaLia.Models.License GetLicense()
        {
            return new ObdaLia.Models.License(Configuration.GetSection("LicenseKey").Value, "6969", "1", true);
        }

        public override bool releaseLicense(int userId, string userName)
        {
            using (var licenseManager = LicenseManager.Create(null))
            {
                var license = GetLicense();

                licenseManager.OnResult += new EventHandler<LicenseResult>((sender, e) => {
                    if (!string.IsNullOrEmpty(e.Errortext)) Logger.LogError(e.Errortext, e);
                });

                return licenseManager.FreeLicense(license, userName, Environment.MachineName, userId.ToString());
            }
        }

        public bool isFeatureActive(Features feature)
        {
            try
            {
                using (var licenseManager = LicenseManager.Create(null))
                {
                    var license = GetLicense();
                    List<GetLicenseResult> licenseResults = licenseManager.GetLicense(license);

                    if (licenseResults.Count == 0)
                    {
                        Logger.LogWarning("isFeatureActive: licenseManager.GetLicense( ) hat ein leeres Array zurückgegeben");
                        return false;
                    }
                    else
                    {
                        // The bit number is the member's position in Enum.GetValues, which is
                        // ordered by underlying value, not the value itself; for members A = 0 and
                        // B = 5, B checks bit 1. Only the first result's FeatureMAP1 is consulted.
                        int featureNumber = Array.IndexOf(Enum.GetValues(feature.GetType()), feature);
                        return licenseManager.CheckBitSet(licenseResults[0].FeatureMAP1, featureNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("FeatureActiveCatch: " + ex.Message, ex);
                return false;
            }
        }
    }
}
