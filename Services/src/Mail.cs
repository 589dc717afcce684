using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Configuration;
using MimeKit;
using Models;
using Models.Response;

namespace Services
{
    /// <summary>
    /// Sends the server's own mails (password links, ticket releases, new ticket entries, test mail) over SMTP with
    /// the settings of the "Mail" section, which the mail settings endpoint rewrites.
    /// </summary>
    public class Mail
    {
        public EmailSettings MailSettings { get; set; }

        public Mail(IConfiguration configuration)
        {
            // Without a "Mail" section, default settings are used. The mail settings endpoint
            // later replaces MailSettings.
            MailSettings = configuration.GetSection("Mail").Get<EmailSettings>() ?? new EmailSettings();
        }

        public Task<QueryResponse<object>> sendPasswordRecoveryMail(string url, string token, string mail)
        {
            // The token is appended as ?token=, so url is expected to have no query string of its
            // own.
            return send(MailSettings, mail, "Passwort zurücksetzen", $"<p>Über den folgenden Link können Sie ein neues Passwort für das Ticketsystem festlegen:</p><p><a href=\"{url}?token={token}\">Passwort zurücksetzen</a></p>");
        }

        public Task<QueryResponse<object>> sendContactpersonPasswordMail(string url, string token, string mail)
        {
            return send(MailSettings, mail, "Ihr Zugang zum Ticketsystem", $"<p>Für Sie wurde ein Zugang zum Ticketsystem eingerichtet. Über den folgenden Link legen Sie Ihr Passwort fest:</p><p><a href=\"{url}?token={token}\">Passwort festlegen</a></p>");
        }

        public Task<QueryResponse<object>> sendContactpersonTicketReleaseMail(string url, string ticketDescription, string mail)
        {
            return send(MailSettings, mail, $"Ticket \"{ticketDescription}\" freigegeben", $"<p>Das Ticket \"{ticketDescription}\" wurde für Sie freigegeben:</p><p><a href=\"{url}\">{url}</a></p>");
        }

        public Task<QueryResponse<object>> sendContactpersonNewContentMail(string url, string ticketDescription, string mail)
        {
            return send(MailSettings, mail, $"Neuer Eintrag im Ticket \"{ticketDescription}\"", $"<p>Im Ticket \"{ticketDescription}\" gibt es einen neuen Eintrag für Sie:</p><p><a href=\"{url}\">{url}</a></p>");
        }

        public Task<QueryResponse<object>> sendTestMail(EmailSettings settings)
        {
            // The test mail goes to the sender address itself and uses the settings given, not the
            // saved ones.
            return send(settings, settings.Mailaddress, "Test-E-Mail", "<p>Die E-Mail-Einstellungen des Ticketsystems funktionieren.</p>");
        }

        private static async Task<QueryResponse<object>> send(EmailSettings settings, string to, string subject, string html)
        {
            try
            {
                var message = new MimeMessage();
                message.From.Add(new MailboxAddress(settings.Sender ?? "", settings.Mailaddress));
                message.To.Add(MailboxAddress.Parse(to));
                message.Subject = subject;
                message.Body = new BodyBuilder { HtmlBody = html }.ToMessageBody();

                using var client = new SmtpClient();
                // SSL means TLS right on connect. Otherwise STARTTLS is used when the server
                // offers it, else the connection stays plain.
                await client.ConnectAsync(settings.Server, settings.Port, settings.SSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable);
                // Without a password no login is tried, so the server must accept unauthenticated
                // sending.
                if (!string.IsNullOrEmpty(settings.Password))
                {
                    await client.AuthenticateAsync(settings.Mailaddress, settings.Password);
                }
                await client.SendAsync(message);
                // Passing true sends QUIT before closing.
                await client.DisconnectAsync(true);
                return new QueryResponse<object>(ResponseType.success, "");
            }
            catch (Exception ex)
            {
                // Every failure comes back as an error response with the exception message, so
                // send never throws.
                return new QueryResponse<object>(false, ResponseType.error, ex.Message);
            }
        }
    }
}
