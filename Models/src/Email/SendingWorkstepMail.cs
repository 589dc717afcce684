/*
 * Request model for sending a mail from a ticket workstep; GetWorkstepContent turns it into a
 * WorkstepContent whose HTML starts with a faded header listing the sender, subject and
 * recipients. To, Cc, Bcc and User must be set before that call, because it reads them directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Models.Super;
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Email
{
    public class SendingWorkstepMail
    {

        public SendingWorkstepMail()
        {
        }

        [SwaggerSchema(description: @"Id des Postfachs")]
        public int MailboxId { get; set; }
        [SwaggerSchema(description: @"Liste der Empfänger")]
        public List<string> To { get; set; }
        [SwaggerSchema(description: @"Liste der CC Empfänger")]
        public List<string> Cc { get; set; }
        [SwaggerSchema(description: @"Liste der BCC Empfänger")]
        public List<string> Bcc { get; set; }
        [SwaggerSchema(description: @"Betreff der E-Mail")]
        public string Subject { get; set; }
        [SwaggerSchema(description: @"HTML Inhalt der E-Mail")]
        public string Html { get; set; }
        [SwaggerSchema(description: @"Plain Text Inhalt der E-Mail")]
        public string PlainText { get; set; }
        [SwaggerSchema(description: @"Liste der Datei-Ids")]
        public List<int> FileIds { get; set; }
        [SwaggerSchema(description: @"Benutzer der die Mail sendet")]
        public Person User {get; set; }
        [SwaggerSchema(description: @"Id des Tickets")]
        public int TicketId { get; set; }
        [SwaggerSchema(description: @"Id des Arbeitsschrittes")]
        public int WorkstepId { get; set; }
        public WorkstepContent GetWorkstepContent(string mailFrom)
        {
            // Each address is HTML-encoded before joining, so ["a@x", "b&c@y"] becomes "a@x,
            // b&amp;c@y".
            var sendTo = string.Join(", ", To.Select(WebUtility.HtmlEncode));
            // The Cc and Bcc lines appear only when their lists are non-empty; the Cc line ends
            // with its own line break so that a following Bcc line starts on a new line.
            var sendCc = Cc.Count > 0 ? "Cc: " + string.Join(", ", Cc.Select(WebUtility.HtmlEncode)) + "<br />" : "";
            var sendBcc = Bcc.Count > 0 ? "Bcc: " + string.Join(", ", Bcc.Select(WebUtility.HtmlEncode)) : "";

            var header = "<div style='opacity: 0.5; margin-bottom: 30px'>" +
                        "Von: " + WebUtility.HtmlEncode(mailFrom) + " <br>" +
                        "Betreff: " + WebUtility.HtmlEncode(Subject) + "<br><br>" +
                        "An: " + sendTo + "<br>" +
                        sendCc +
                        sendBcc +
                        "</div>";

            // Only the header values are encoded; Html is appended as given.
            var htmlContent = header + Html;

            // plainText and the ticket and workstep ids are copied over, and from is built from
            // the sending user's first and last name joined by a space.
            return new WorkstepContent
            {
                HtmlText = htmlContent,
                plainText = PlainText,
                ticketId = TicketId,
                workstepId = WorkstepId,
                art = new Art(3, "Mail"),
                IsMail = true,
                from = new Art(0, this.User.firstName + " " + this.User.lastName)
            };
        }
    }
}
