/*
 * Sends mail over SMTP with the Limilabs client, either from a cl_SYRINEXMail_Inhalt record
 * converted by clMailsConverter or from a stored mail file read by clMailFromFile. Both public
 * entry points end in SendMail. SendMail uses OAuth2 for servers whose name contains "office365"
 * and the configured SSL, STARTTLS and login settings for all others. The result is a status
 * string: "Gesendet" on success or the exception message on failure.
 */
using System;
using System.Linq;
using Limilabs.Client.SMTP;
using Limilabs.Client.IMAP;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Client;
using System.Security.Authentication;
using System.Net.Security;
using TelviMex.Core;


namespace TelviMex.Mail
{
    public class cl_MailSMTP
    {
        /// <summary>
        /// The mailbox Bezeichnung becomes the sender's display name and Emailadresse its address.
        /// The ref record receives the built mail in GesamteEmail.
        /// </summary>
        public string EmailSenden(cl_Mail_Postfach Anmeldung, ref cl_SYRINEXMail_Inhalt mail)
        {

            clMailsConverter converter = new clMailsConverter();
            var email = converter.SYRINEXMailToiMail(ref mail, Anmeldung.Bezeichnung, Anmeldung.Emailadresse);

            return SendMail(Anmeldung, ref email);
        }

        public string SendMailFormFile(cl_Mail_Postfach Anmeldung, ref string Mailpfad)
        {
            var converter = new clMailFromFile();
            var email = converter.GetMailByFile(Mailpfad);
            return SendMail(Anmeldung, ref email);
        }

        private string SendMail(cl_Mail_Postfach Anmeldung, ref IMail email)
        {
            try
            {
                using (var smtp = new Limilabs.Client.SMTP.Smtp())
                {
                    smtp.ServerCertificateValidate += Validate;
                    // The match is a case-insensitive substring test on the server name. Such
                    // servers get a token from Login with onlyRefresh true, which reuses a
                    // remembered token or refreshes silently and never prompts. They connect on
                    // the default port with STARTTLS, ignoring the configured Port, SSL and
                    // STARTTLS settings.
                    if (Anmeldung.Postausgang.Server.ToLower().Contains("office365"))
                    {
                        var oauth = new clOAUTH_Microsoft();
                        // If Login failed, Benutzer holds the error text instead of a user name.
                        // The OAuth2 login then fails, and the catch below returns its message.
                        Anmeldung = oauth.Login(Anmeldung, true);
                        smtp.Connect(Anmeldung.Postausgang.Server);
                        smtp.StartTLS();
                        smtp.LoginOAUTH2(Anmeldung.Postausgang.Benutzer, Anmeldung.Postausgang.Passwort);
                    }
                    else
                    {
                        if (Anmeldung.Postausgang.SSL)
                        {
                            smtp.ConnectSSL(Anmeldung.Postausgang.Server, Anmeldung.Postausgang.Port);
                        }
                        else
                        {
                            // Plain connections are logged with server and port, so they can be
                            // traced.
                            SYRINEXLog.Write($"smtp Login ohne SSL {Anmeldung.Postausgang.Server}:{Anmeldung.Postausgang.Port}", this, false);
                            smtp.Connect(Anmeldung.Postausgang.Server, Anmeldung.Postausgang.Port);
                        }

                        if (Anmeldung.Postausgang.STARTTLS)
                        {
                            smtp.StartTLS();
                        }
                        // Without a user name the session stays unauthenticated.
                        if (!string.IsNullOrEmpty(Anmeldung.Postausgang.Benutzer))
                        {
                            smtp.UseBestLogin(Anmeldung.Postausgang.Benutzer, Anmeldung.Postausgang.Passwort);

                        }
                    }

                    smtp.SendMessage(email);
                    smtp.Close();
                }
                return "Gesendet";
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write("smtp Fehler: " + ex.Message, this, true);
                return ex.Message;
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the TLS check reported no policy errors, so any
        /// chain or name error rejects the connection.
        /// </summary>
        private void Validate(object sender, ServerCertificateValidateEventArgs e)
        {
            var s = e.Certificate.Subject;
            if (e.SslPolicyErrors == SslPolicyErrors.None)
            {
                e.IsValid = true;
            }
            else
            {
                e.IsValid = false;
            }
        }
    }

}
