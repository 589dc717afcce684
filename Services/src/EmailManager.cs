/*
 * Provides the mail features around tickets: it lists mailboxes and mail templates, renders a
 * template for a workstep, searches e-mail addresses and sends a workstep mail. GetMailboxes,
 * GetMailTemplates and sendMail first check two settings and return a Warning response before
 * touching data if either check fails; GetTemplate and getUserMailAdresses skip these checks. Data
 * comes from SQL selects through the injected ISQL and from MailboxManager, which each instance
 * creates for itself. Sending runs prepareMailSend, then sendMail, and only a mail that was sent
 * leads on to TicketManager.createNewWorkstepContent. Failures come back as QueryResponse values
 * with success false, and sendMail also catches exceptions from the send call, logs them and
 * returns their message.
 */
using System.Threading.Tasks;
using Models.Response;
using Models.Extentions;
using System.Data;
using System.Collections.Generic;
using Models.Email;
using System.Data.SqlClient;
using TelviMex.Mail;
using System;
using TelviMex.Basic;
using Microsoft.Extensions.Logging;

namespace Services
{
    public class EmailManager
    {
        public Models.Interfaces.ISQL SQL { get; }
        public TicketManager TicketManager { get; }
        public Mail Mail { get; }
        public AppSettingsHelper AppSettingsHelper { get; }
        public Helper Helper { get; }
        /// <summary>
        /// Unlike the other members this one has a setter, so the manager created in the
        /// constructor can be replaced after construction; GetMailboxes and sendMail read it on
        /// every call.
        /// </summary>
        public TelviMex.Mail.clPostfachManager MailboxManager { get; set; }
        public Microsoft.Extensions.Logging.ILogger<EmailManager> Logger { get; }

        public EmailManager(Models.Interfaces.ISQL sQL, TicketManager ticketManager, Mail mail, AppSettingsHelper appSettingsHelper, Helper helper, Microsoft.Extensions.Logging.ILogger<EmailManager> logger)
        {
            Logger = logger;
            SQL = sQL;
            TicketManager = ticketManager;
            Mail = mail;
            AppSettingsHelper = appSettingsHelper;
            Helper = helper;
            // Each EmailManager builds its own mailbox manager instead of receiving one through
            // the constructor.
            MailboxManager = new TelviMex.Mail.clPostfachManager();
        }

        public QueryResponse<List<Mailbox>> GetMailboxes()
        {
            // The desktop path is required only when not running standalone: an empty path with
            // Standalone:isStandalone false gives the warning, while isStandalone true passes even
            // with an empty path.
            if (string.IsNullOrEmpty(AppSettingsHelper.ReadAppSetting<string>("TicketsystemDesktopPath", "")) && !AppSettingsHelper.ReadAppSetting<bool>("Standalone:isStandalone", false))
            {
                return new QueryResponse<List<Mailbox>>(false, ResponseType.Warning, "Bitte geben Sie im Setup den Pfad zum Ticketsystem Desktop an.");
            }
            // This check runs in both modes, so a standalone setup still needs the static ticket
            // connection string to be set.
            if (string.IsNullOrEmpty(TelviMex.Basic.Daten.db.Ticket.ConnectionString))
            {
                return new QueryResponse<List<Mailbox>>(false, ResponseType.Warning, "Bitte geben Sie in der Desktop-Variente die Verbindungsdaten zur Ticketsystem Datenbank an.");
            }

            var postfaecher = new List<Mailbox>();
            // Accounts are fetched for the id returned by Helper.getIdFromJWT, so the list depends
            // on the caller's token.
            foreach (var pf in MailboxManager.GetAllAccounts(Helper.getIdFromJWT(), true, 0))
            {
                // TemplateId carries the mailbox's StandardEmailvorlage value, which matches the
                // template ids returned by GetMailTemplates.
                postfaecher.Add(new Mailbox()
                {
                    Id = pf.ID,
                    Description = pf.Bezeichnung,
                    TemplateId = pf.StandardEmailvorlage,
                });
            }

            return new QueryResponse<List<Mailbox>>(ResponseType.Success, postfaecher);
        }

        public async Task<QueryResponse<List<MailTemplate>>> GetMailTemplates()
        {
            if (string.IsNullOrEmpty(AppSettingsHelper.ReadAppSetting<string>("TicketsystemDesktopPath", "")) && !AppSettingsHelper.ReadAppSetting<bool>("Standalone:isStandalone", false))
            {
                return new QueryResponse<List<MailTemplate>>(false, ResponseType.Warning, "Bitte geben Sie im Setup den Pfad zum Ticketsystem Desktop an.");
            }
            if (string.IsNullOrEmpty(TelviMex.Basic.Daten.db.Ticket.ConnectionString))
            {
                return new QueryResponse<List<MailTemplate>>(false, ResponseType.Warning, "Bitte geben Sie in der Desktop-Variente die Verbindungsdaten zur Ticketsystem Datenbank an.");
            }

            // Only the list fields are loaded here; the HTML body is fetched later and per
            // template by GetTemplate. Rows come back in Nr order.
            QueryResponse<DataTable> response = await SQL.Select("select ID, Bezeichnung, Betreff from Mail_Vorlagen order by Nr asc", new List<SqlParameter>());
            if (!response.Success)
            {
                // The SQL layer's response type and message are passed through unchanged, so the
                // caller sees the original failure reason.
                return new QueryResponse<List<MailTemplate>>(false, response.ResponseType, response.Message);
            }

            var templates = new List<MailTemplate>();
            foreach (DataRow dr in response.Data.Rows)
            {
                templates.Add(new MailTemplate()
                {
                    Id = dr.DBValue<int>("ID", 0),
                    Description = dr.DBValue<string>("Bezeichnung"),
                    Subject = dr.DBValue<string>("Betreff"),
                });
            }

            return new QueryResponse<List<MailTemplate>>(ResponseType.Success, templates);
        }

        /// <summary>
        /// Runs neither settings check, so it depends on the SQL layer and buildMailBody to fail on
        /// their own if the setup is incomplete.
        /// </summary>
        public async Task<QueryResponse<string>> GetTemplate(int id, int workstepId)
        {
            var sqlResponse = await SQL.Select("select InhaltHTML from Mail_Vorlagen where ID = @id", new List<SqlParameter>()
            {
                new SqlParameter("@id", id)
            });

            if (!sqlResponse.Success)
            {
                return new QueryResponse<string>(false, sqlResponse.ResponseType, sqlResponse.Message);
            }
            // An unknown template id is reported as NoContent rather than as an error.
            if (sqlResponse.Data.Rows.Count == 0)
            {
                return new QueryResponse<string>(false, ResponseType.NoContent, "Die angegebene Vorlage wurde nicht gefunden.");
            }

            var contentHtml = sqlResponse.Data.Rows[0].DBValue<string>("InhaltHTML");
            var ticketToMail = new clTicketzuMail();
            // The raw template HTML and the workstep id go to buildMailBody, and its output is
            // returned as the finished mail body.
            var html = ticketToMail.buildMailBody(workstepId, contentHtml, false, true);

            return new QueryResponse<string>(ResponseType.Success, html);
        }

        public async Task<QueryResponse<List<UserMailAdress>>> getUserMailAdresses(string searchText)
        {
            var offset = 0;
            // A single parameter list serves all three queries below. The search text is wrapped
            // in wildcards, so "mei" becomes "%mei%" and matches anywhere in the address or in
            // "Vorname Name". Because offset stays 0 and limit is 5, each query returns at most
            // its first five matches.
            var parameters = new List<SqlParameter>()
            {
                new SqlParameter("@searchText", "%" + searchText + "%"),
                new SqlParameter("@limit", 5),
                new SqlParameter("@offset", offset),
            };
            var userMailAdresses = new List<UserMailAdress>();


            //erst mitarbeiter
            QueryResponse<DataTable> responseMitarbeiter = await SQL.Select("Select ID, Vorname, Name, E_Mail from mitarbeiter where (E_Mail like @searchText or CONCAT(Vorname, ' ', Name) like @searchText) and COALESCE(E_Mail, '') <> '' order by E_Mail OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", parameters);

            // Any failing query ends the search and drops the rows already collected from earlier
            // tables.
            if (!responseMitarbeiter.Success)
            {
                return new QueryResponse<List<UserMailAdress>>(false, responseMitarbeiter.ResponseType, responseMitarbeiter.Message);
            }

            foreach (DataRow dr in responseMitarbeiter.Data.Rows)
            {
                userMailAdresses.Add(new UserMailAdress()
                {
                    id = dr.DBValue<int>("ID", 0),
                    firstName = dr.DBValue<string>("Vorname"),
                    lastName = dr.DBValue<string>("Name"),
                    Email = dr.DBValue<string>("E_Mail"),
                });
            }

            //dann ansprechpartner
            QueryResponse<DataTable> responseAnsprechpartner = await SQL.Select("Select ID, Vorname, Name, EMail from ansprechpartner where (EMail like @searchText or CONCAT(Vorname, ' ', Name) like @searchText) and COALESCE(EMail, '') <> '' order by EMail OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", parameters);

            // Contacts are searched second, with the same filter and limit but the column EMail
            // instead of E_Mail.
            if (!responseAnsprechpartner.Success)
            {
                return new QueryResponse<List<UserMailAdress>>(false, responseAnsprechpartner.ResponseType, responseAnsprechpartner.Message);
            }

            foreach (DataRow dr in responseAnsprechpartner.Data.Rows)
            {
                userMailAdresses.Add(new UserMailAdress()
                {
                    id = dr.DBValue<int>("ID", 0),
                    firstName = dr.DBValue<string>("Vorname"),
                    lastName = dr.DBValue<string>("Name"),
                    Email = dr.DBValue<string>("EMail"),
                });
            }


            //dann kunden
            QueryResponse<DataTable> responseKunden = await SQL.Select("Select ID, Vorname, Name, EMail from adressen where (EMail like @searchText or CONCAT(Vorname, ' ', Name) like @searchText)  and COALESCE(EMail, '') <> '' order by EMail OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY", parameters);

            // Customer addresses are searched last, so their matches come after employees and
            // contacts in the result list.
            if (!responseKunden.Success)
            {
                return new QueryResponse<List<UserMailAdress>>(false, responseKunden.ResponseType, responseKunden.Message);
            }

            foreach (DataRow dr in responseKunden.Data.Rows)
            {
                userMailAdresses.Add(new UserMailAdress()
                {
                    id = dr.DBValue<int>("ID", 0),
                    firstName = dr.DBValue<string>("Vorname"),
                    lastName = dr.DBValue<string>("Name"),
                    Email = dr.DBValue<string>("EMail"),
                });
            }

            // The list holds up to 15 entries, ordered by table and then by e-mail within each
            // table. Entries are not merged, so an address stored in two tables appears twice.
            return new QueryResponse<List<UserMailAdress>>(ResponseType.Success, userMailAdresses);
        }

        /// <summary>
        /// Sending comes first: if it fails, no workstep content is created. If content creation
        /// fails afterwards, the mail has already gone out.
        /// </summary>
        public async Task<QueryResponse<Models.WorkstepContent>> prepareMailSend(SendingWorkstepMail email)
        {
            var mail = await sendMail(email);
            if (!mail.Success)
            {
                return new QueryResponse<Models.WorkstepContent>(false, mail.ResponseType, mail.Message);
            }

            new TelviMex.Mail.clMailzuTicket();

            // The workstep content is built from the request plus the Emailadresse of the mailbox
            // the mail was sent from, which sendMail returns on success.
            return await TicketManager.createNewWorkstepContent(email.GetWorkstepContent(mail.Data.Emailadresse));
        }
        /// <summary>
        /// Returns the mailbox that was used, so the caller can read its address. It runs the same
        /// two setting checks as the listing methods.
        /// </summary>
        private async Task<QueryResponse<cl_Mail_Postfach>> sendMail(SendingWorkstepMail email)
        {
            if (string.IsNullOrEmpty(AppSettingsHelper.ReadAppSetting<string>("TicketsystemDesktopPath", "")) && !AppSettingsHelper.ReadAppSetting<bool>("Standalone:isStandalone", false))
            {
                return new QueryResponse<cl_Mail_Postfach>(false, ResponseType.Warning, "Bitte geben Sie im Setup den Pfad zum Ticketsystem Desktop an.");
            }
            if (string.IsNullOrEmpty(TelviMex.Basic.Daten.db.Ticket.ConnectionString))
            {
                return new QueryResponse<cl_Mail_Postfach>(false, ResponseType.Warning, "Bitte geben Sie in der Desktop-Variente die Verbindungsdaten zur Ticketsystem Datenbank an.");
            }


            // An unknown MailboxId is reported as NoContent before any attachment lookup or
            // sending.
            var postfach = this.MailboxManager.GetPostfach(email.MailboxId);
            if (postfach == null)
            {
                return new QueryResponse<cl_Mail_Postfach>(false, ResponseType.NoContent, "Das angegebene Postfach wurde nicht gefunden.");
            }

            var filePaths = new List<string>();
            // Attachments are looked up only when file ids were given. The ids are joined with
            // commas, so [3, 7] becomes "3,7" and is placed inside the IN list.
            if (email.FileIds.Count > 0)
            {
                var ids = string.Join(",", email.FileIds);
                // Only rows of type 'Datei' are selected, so article rows and ids that do not
                // exist are left out without an error. Identifikation holds the stored file path.
                QueryResponse<DataTable> fileResponse = await SQL.Select("select Identifikation from ticket_anhaenge where Bezeichnung = 'Datei' and ID in (" + ids + ")", new List<SqlParameter>());
                if (!fileResponse.Success)
                {
                    return new QueryResponse<cl_Mail_Postfach>(false, fileResponse.ResponseType, fileResponse.Message);
                }

                foreach (DataRow fr in fileResponse.Data.Rows)
                {
                    filePaths.Add(fr.DBValue<string>("Identifikation"));
                }
            }

            var mailContent = new cl_SYRINEXMail_Inhalt();
            // Each recipient list is joined with semicolons, so ["a@x", "b@x"] gives "a@x;b@x" and
            // an empty list gives an empty string.
            mailContent.Empfaenger = string.Join(";", email.To);
            mailContent.CC = string.Join(";", email.Cc);
            mailContent.BCC = string.Join(";", email.Bcc);
            mailContent.Bezeichnung = email.Subject;
            // The mail is recorded with the same id from the token that GetMailboxes uses.
            mailContent.MitarbeiterID = Helper.getIdFromJWT();
            mailContent.HTMLInhalt = email.Html;
            mailContent.PlainText = email.PlainText;
            mailContent.Anhaenge = filePaths.ToArray();
            mailContent.HatAnhaenge = true;

            clSYRINEXMail clMail = new clSYRINEXMail();
            try
            {
                // Success is recognised only by the exact return text "Gesendet"; any other text
                // is treated as the error message and returned as is.
                var response = clMail.SendMail(postfach, mailContent);
                if (response == "Gesendet")
                {
                    return new QueryResponse<cl_Mail_Postfach>(ResponseType.Success, postfach);
                }
                else
                {
                    return new QueryResponse<cl_Mail_Postfach>(false, ResponseType.Error, response);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the send call are logged with their stack and turned into an
                // Error response, so prepareMailSend never sees them thrown.
                Logger.LogError(e, e.Message);

                return new QueryResponse<cl_Mail_Postfach>(false, ResponseType.Error, e.Message);
            }
        }
    }
}
