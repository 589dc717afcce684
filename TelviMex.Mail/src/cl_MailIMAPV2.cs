using TelviMex.Core;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TelviMex.Mail
{
    public partial class cl_MailIMAPV2 : clMailsConverter, iSYRINEXMailReceiver
    {
        /// <summary>
        /// Test login with MailKit; returns false on any exception, which is logged.
        /// </summary>
        private bool iSYRINEXMailReceiver_VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            bool blnResult = false;
            try
            {
                using (ImapClient imap = new ImapClient())
                {
                    imap.CheckCertificateRevocation = false;
                    imap.ServerCertificateValidationCallback = Validate;
                    if (Anmeldung.Posteingang.Server.ToLower().Contains("office365") == true)
                    {
                         
                        SYRINEXLog.Write($"IMAP ConnectSSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);
                        var oauth2 = new SaslMechanismOAuth2(Anmeldung.Emailadresse, Anmeldung.Posteingang.Passwort);
                        // For Office365 the host and port are fixed to outlook.office365.com:993,
                        // whatever is configured.
                        imap.Connect("outlook.office365.com", 993, SecureSocketOptions.SslOnConnect);
                        imap.Authenticate(oauth2);
                    }
                    else
                    {
                        if (Anmeldung.Posteingang.SSL == false)
                        {
                            SYRINEXLog.Write($"Imap Login ohne SSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);
                            imap.Connect(Anmeldung.Posteingang.Server, Anmeldung.Posteingang.Port, MailKit.Security.SecureSocketOptions.None);
                        }
                        else

                        {
                            SYRINEXLog.Write($"IMAP ConnectSSL {Anmeldung.Posteingang.Server}:{Anmeldung.Posteingang.Port}", this);
                            // With STARTTLS the port is a plain one, which an implicit TLS handshake cannot open.
                            imap.Connect(Anmeldung.Posteingang.Server, Anmeldung.Posteingang.Port, Anmeldung.Posteingang.STARTTLS ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.SslOnConnect);
                            
                        }
                        if (Anmeldung.Posteingang.STARTTLS == true)
                        {
                            SYRINEXLog.Write("STARTTLS=True", this);
                            // MailKit cannot upgrade a connection already opened, so it
                            // disconnects and reconnects with StartTls on the same port.
                            imap.Disconnect(true);
                            imap.Connect(Anmeldung.Posteingang.Server, Anmeldung.Posteingang.Port, MailKit.Security.SecureSocketOptions.StartTls);
                        }
                        imap.Authenticate(Anmeldung.Posteingang.Benutzer, Anmeldung.Posteingang.Passwort);
                    }

                    blnResult = imap.IsConnected;
                    SYRINEXLog.Write($"Erolgreich:{blnResult}", this);
                    imap.Disconnect(true);
                }
            }
            catch (Exception ex)
            {

                SYRINEXLog.Write(ex, this);
            }

            return blnResult;
        }

        bool iSYRINEXMailReceiver.VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            return iSYRINEXMailReceiver_VerbindungTesten(Anmeldung);
        }

        public string[]? GetUIDS(cl_Mail_Postfach anmeldung, string LastUID, DateTime Startdatum = new DateTime())
        {
            try
            {
                long lastUID = long.Parse(LastUID);
                List<string> mails = new List<string>();

                using (ImapClient imap = new ImapClient())
                {
                    imap.CheckCertificateRevocation = false;
                    imap.ServerCertificateValidationCallback = Validate;
                    ConnectAndAuthenticate(imap, anmeldung);

                    imap.Inbox.Open(FolderAccess.ReadOnly);
                    
                    // The messages after LastUID are listed, read or not, optionally delivered after
                    // Startdatum.
                    SearchQuery query = SearchQuery.Uids(new UniqueIdRange(new UniqueId((uint)lastUID + 1), UniqueId.MaxValue));
                    // DateTime.MinValue, the parameter default, means no date filter.
                    if (Startdatum != DateTime.MinValue)
                    {
                        query = query.And(SearchQuery.DeliveredAfter(Startdatum));
                    }

                    // "n:*" also matches the last message when its UID is below n.
                    foreach(UniqueId uid in imap.Inbox.Search(query).Where(u => u.Id > lastUID).ToList())
                    {
                        mails.Add(uid.Id.ToString());
                    }

                }
                return mails.ToArray();
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return null;
        }

        public cl_SYRINEXMail_Inhalt[]? GetMails(cl_Mail_Postfach anmeldung, string[] UIDs)
        {
            try
            {
                List<cl_SYRINEXMail_Inhalt> ResultList = new List<cl_SYRINEXMail_Inhalt>();

                using (ImapClient imap = new ImapClient())
                {
                    imap.CheckCertificateRevocation = false;
                    imap.ServerCertificateValidationCallback = Validate;
                    ConnectAndAuthenticate(imap, anmeldung);

                    // Ordner öffnen
                    imap.Inbox.Open(MailKit.FolderAccess.ReadOnly);

                  
                    foreach (string uidStr in UIDs)
                    {
                        // UIDs must fit in a uint; one bad entry aborts the whole batch and the
                        // method returns null.
                        UniqueId uid = new UniqueId(uint.Parse(uidStr));
                        var message = imap.Inbox.GetMessage(uid);
                       
                        var mail = ConvertMimeMessageToSYRINEXMail(message, uidStr);
                        ResultList.Add(mail);
                    }
                }

                return ResultList.ToArray();
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return null;
        }
        public string GetMailBody(cl_Mail_Postfach anmeldung, long UID_long)
        {
            try
            {
                using (ImapClient imap = new ImapClient())
                {
                    imap.CheckCertificateRevocation = false;
                    imap.ServerCertificateValidationCallback = Validate;
                    ConnectAndAuthenticate(imap, anmeldung);

                    // Ordner öffnen
                    imap.Inbox.Open(MailKit.FolderAccess.ReadOnly);

                    // The long is converted through text to uint, so values above uint.MaxValue
                    // throw and give an empty string.
                    UniqueId uid = new UniqueId(uint.Parse(UID_long.ToString()));
                    var message = imap.Inbox.GetMessage(uid);
                    // Only the plain-text body is returned; an HTML-only message gives null.
                    return message.TextBody;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            return string.Empty;
        }


        private void ConnectAndAuthenticate(ImapClient imap, cl_Mail_Postfach anmeldung)
        {
            // Office365 Sonderbehandlung
            if (anmeldung.Posteingang.Server.ToLower().Contains("office365"))
            {
                SYRINEXLog.Write($"IMAP ConnectSSL {anmeldung.Posteingang.Server}:{anmeldung.Posteingang.Port}", this);

                clOAUTH_Microsoft oAUTH = new clOAUTH_Microsoft();
              
                anmeldung = oAUTH.Login(anmeldung, onlyRefresh: true);
                
                var oauth2 = new SaslMechanismOAuth2(anmeldung.Emailadresse, anmeldung.Posteingang.Passwort);
                imap.Connect("outlook.office365.com", 993, SecureSocketOptions.SslOnConnect);
                imap.Authenticate(oauth2);
            }
            else
            {
                if (anmeldung.Posteingang.SSL)
                {
                    // With SSL and STARTTLS both set, STARTTLS is required: a server that offers
                    // none is refused rather than read unencrypted.
                    if (anmeldung.Posteingang.STARTTLS)
                        imap.Connect(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port, SecureSocketOptions.StartTls);
                    else
                        imap.Connect(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port, SecureSocketOptions.SslOnConnect);
                }
                else
                {
                    imap.Connect(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port, SecureSocketOptions.None);
                }

                imap.Authenticate(anmeldung.Posteingang.Benutzer, anmeldung.Posteingang.Passwort);
            }
        }

        /// <summary>
        /// Accepts only certificates with no policy errors at all.
        /// </summary>
        private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string hostname = certificate.Subject;
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            
            return false;
        }
    }
}
