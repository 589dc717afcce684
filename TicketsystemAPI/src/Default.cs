/*
 * Serves the base api routes that describe this installation: a company identifier derived from
 * the license, the client configuration, and the ticket report HTML template. Settings come from
 * two sources, the bound IConfiguration and AppSettingsHelper, while ILicense decides which
 * features are available. The report endpoint reads files from the Assets folder and puts the logo
 * into the template before returning it.
 */
using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Response;
using Models.User;
using Models.Interfaces;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using Models.Mailmanagement;
using System.IO;

namespace TicketsystemAPI.Controllers
{
    [ApiVersion("1.0")]
    [ApiController]
    [Route("api")]
    public class Default : ControllerBase
    {
        public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; }

        public ILicense License { get; }
        public AppSettingsHelper AppSettingsHelper { get; }

        public Default(Microsoft.Extensions.Configuration.IConfiguration configuration, ILicense license, AppSettingsHelper appSettingsHelper)
        {
            License = license;
            AppSettingsHelper = appSettingsHelper;
            Configuration = configuration;
        }


        /// <summary>
        /// Gibt Identifier der hinterlegten Lizenz zurück
        /// </summary>
        /// <returns>CompanyIdentifier</returns>
        [SwaggerOperation(Summary = "Gibt Identifier der hinterlegten Lizenz zurück", Tags = new[] { "Standart" })]
        [SwaggerResponse(200, "identifier des Lizenzschlüssels", typeof(CompanyIdentifier))]
        [Route("")]
        [HttpGet]
        public IActionResult deafult()
        {
            // Check lincense key
            string licenseKey = AppSettingsHelper.ReadAppSetting<string>("LicenseKey", "");
            // A configured license key takes precedence, and the Stripe customer id from the
            // standalone settings is used only when the key is missing or empty. Either value is
            // MD5-hashed, so callers receive a stable identifier and never the raw key.
            if (!string.IsNullOrEmpty(licenseKey))
            {
                //Has licensekey
                return Ok(new CompanyIdentifier { companyIdentifier = Helper.createMD5Hash(licenseKey) });
            }
            else
            {
                //no licensekey
                string stripeCustomer = AppSettingsHelper.ReadAppSetting<string>("Standalone:Stripe:customer", "");
                return Ok(new CompanyIdentifier { companyIdentifier = Helper.createMD5Hash(stripeCustomer) });
            }

        }


        /// <summary>
        /// Gibt alle eingetragenen Kunden-URLs zurück
        /// </summary>
        /// <returns>WebConfig</returns>
        [SwaggerOperation(Summary = "Gibt alle eingetragenen Kunden-URLs zurück", Tags = new[] { "Standart" })]
        [SwaggerResponse(200, " Kunden-URLs", typeof(WebConfig))]
        [Route("config")]
        [HttpGet]
        public IActionResult getWebSettings()
        {
            WebConfig config = new WebConfig();

            // Binding non-public properties lets the Konfiguration section fill WebConfig members
            // that have non-public setters; anything assigned below overwrites a bound value of
            // the same name.
            Configuration.GetSection("Konfiguration").Bind(config, c => c.BindNonPublicProperties = true);

            // Version data is fixed in code rather than read from configuration.
            config.Version = "1.10.1";
            config.VersionCode = "181224";
            config.Compatible_app_versions = new List<String>(new String[] { "1.10.1", "1.10.0", "1.9.0" });

            config.isStandalone = AppSettingsHelper.ReadAppSetting<bool>("Standalone:isStandalone", false);
            // Only presence is reported: a non-empty manager connection string or desktop path
            // sets the flag, and the values themselves are not sent.
            config.hasManagerConnection = !string.IsNullOrEmpty(Configuration.GetValue<string>("ConnectionStrings:manager"));
            config.hasDesktopPfad = !string.IsNullOrEmpty(AppSettingsHelper.ReadAppSetting<string>("TicketsystemDesktopPath", ""));
            config.OpenAiActive = PublicSettings.Instance.OpenAI.Aktiviert;

            //Kunden-Login
            config.CustomerMailSend = AppSettingsHelper.ReadAppSetting<CustomerLoginMailSendState>("CustomerLogin:SendMail", CustomerLoginMailSendState.OFF);
            // In standalone mode the licensed CustomerLogin feature alone decides; otherwise
            // CustomerLogin:withLogin must also be true. Example: not standalone, feature
            // licensed, withLogin unset gives false, because GetValue<bool> then yields false.
            config.hasCustomerLogin = config.isStandalone ? License.isFeatureActive(Features.CustomerLogin) : (Configuration.GetValue<bool>("CustomerLogin:withLogin") && License.isFeatureActive(Features.CustomerLogin));

            return Ok(config);
        }

        /// <summary>
        /// Gibt einen Ticketreport-Template zurück
        /// </summary>
        /// <returns>string</returns>
        [SwaggerOperation(Summary = "Gibt einen Ticketreport-Template zurück", Tags = new[] { "Standart" })]
        [SwaggerResponse(200)]
        [Route("ticketreport")]
        [HttpGet]
        public async System.Threading.Tasks.Task<IActionResult> getTicketReportTemplate()
        {
            // The path is built from AppContext.BaseDirectory, not the working directory, so
            // Assets must sit beside the application binaries.
            var htmlFilePath = Path.Combine(AppContext.BaseDirectory, "Assets", "ticket_report_template.html");

            // Datei existiert nicht, Fehler zurückgeben
            if (!System.IO.File.Exists(htmlFilePath))
            {
                return new QueryResponse<object>(false, ResponseType.runtimeError, $"Die Template-Datei konnte leider nicht gefunden werden. Bitte wenden Sie sich an den Administrator. ({htmlFilePath})").handleQueryResponse();
            }

            // inhalt auslesen und senden
            var html = await System.IO.File.ReadAllTextAsync(htmlFilePath);


            var logoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "logo.png");

            // Datei existiert nicht, Fehler zurückgeben
            if (!System.IO.File.Exists(logoPath))
            {
                // The template has already been read, but a missing logo still ends the request
                // with a runtime error, so both files are required for success.
                return new QueryResponse<object>(false, ResponseType.runtimeError, $"Das Logo Ihres Unternehemens konnte leider nicht gefunden werden. Bitte wenden Sie sich an den Administrator.").handleQueryResponse();
            }

            var fileBytes = await System.IO.File.ReadAllBytesAsync(logoPath);
            var base64 = Convert.ToBase64String(fileBytes);
            // Every {{LOGOPATH}} placeholder becomes a base64 PNG data URI, so the returned HTML
            // needs no separate image request.
            html = html.Replace("{{LOGOPATH}}", "data:image/png;base64," + base64);

            // The HTML is wrapped in an anonymous object, so the payload carries it under an html
            // property rather than as a bare string.
            return new QueryResponse<object>(ResponseType.success, new { html }).handleQueryResponse();
        }
    }
}
