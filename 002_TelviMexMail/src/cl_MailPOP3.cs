using TelviMex.Core;
using Limilabs.Client;
using Limilabs.Client.POP3;
using Limilabs.Mail;
using System;
using System.Collections.Generic;

namespace TelviMex.Mail
{
    /// <summary>
    /// Has no VerbindungTesten logic of its own; the connection test always reports false.
    /// </summary>
    public class cl_MailPOP3 : clMailsConverter
    {
        public bool VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            return false;
        }
        private Pop3 GetPOP3(cl_Mail_Postfach anmeldung)
        {
            try
            {
                Pop3 pop = new Pop3();
                // The configured port is not used; the library's default port for SSL or plain
                // connects applies.
                if (anmeldung.Posteingang.SSL == true)
                    pop.ConnectSSL(anmeldung.Posteingang.Server);
                else
                    pop.Connect(anmeldung.Posteingang.Server);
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

            }
            // Any failure, including a single bad message, discards the whole list and returns
            // null without logging.
            return null;
        }




    }
}
