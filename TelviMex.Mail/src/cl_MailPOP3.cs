using TelviMex.Core;
using Limilabs.Client;
using Limilabs.Client.POP3;
using Limilabs.Mail;
using System;
using System.Collections.Generic;

namespace TelviMex.Mail
{
    /// <summary>
    /// The connection test logs in as the import does. As receiver of the import it lists every
    /// message on the server (by UIDL); the import leaves out the UIDs it already holds.
    /// </summary>
    public class cl_MailPOP3 : clMailsConverter, iSYRINEXMailReceiver
    {
        public bool VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            using (Pop3 pop = GetPOP3(Anmeldung))
            {
                return pop != null;
            }
        }
        private Pop3 GetPOP3(cl_Mail_Postfach anmeldung)
        {
            Pop3 pop = new Pop3();
            try
            {
                // A port of zero means the library's default port for SSL or plain connects.
                if (anmeldung.Posteingang.SSL == true)
                    pop.ConnectSSL(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port);
                else
                    pop.Connect(anmeldung.Posteingang.Server, anmeldung.Posteingang.Port);
                pop.UseBestLogin(anmeldung.Posteingang.Benutzer, anmeldung.Posteingang.Passwort);
                // Returns null when the login throws or leaves the client disconnected.
                if (pop.Connected == true)
                {
                    return pop;
                }
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            pop.Dispose();
            return null;



        }
        public cl_SYRINEXMail_Inhalt[] GetMails(cl_Mail_Postfach anmeldung)
        {
            try
            {
                List<cl_SYRINEXMail_Inhalt> ResultList = new List<cl_SYRINEXMail_Inhalt>();

                // A null from GetPOP3 makes GetAll throw, and the method then returns null.
                using (Pop3 pop = GetPOP3(anmeldung))
                {
                    // Every message on the server is downloaded on each call; there is no filter
                    // by a last UID.
                    foreach (string uid in pop.GetAll())
                    {
                        var eml = pop.GetMessageByUID(uid);
                        IMail email = new MailBuilder().CreateFromEml(eml);
                        ResultList.Add(MailtoSYRINEXMail(email, uid));
                    }
                }


                return ResultList.ToArray();
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }
            // Any failure, including a single bad message, is logged and discards the whole list;
            // null tells it from no mail.
            return null;
        }

        public string[] GetUIDS(cl_Mail_Postfach anmeldung, string LastUID, DateTime Startdatum = default)
        {
            using (Pop3 pop = GetPOP3(anmeldung))
                return pop?.GetAll().ToArray();
        }

        public cl_SYRINEXMail_Inhalt[] GetMails(cl_Mail_Postfach anmeldung, string[] UIDS)
        {
            using (Pop3 pop = GetPOP3(anmeldung))
                return pop == null ? null : UIDS.Select(uid => MailtoSYRINEXMail(new MailBuilder().CreateFromEml(pop.GetMessageByUID(uid)), uid)).ToArray();
        }

        public string GetMailBody(cl_Mail_Postfach anmeldung, long UID)
        {
            return GetMails(anmeldung, new[] { UID.ToString() })?[0].GesamteEmail.GetBodyAsHtml(true);
        }
    }
}
