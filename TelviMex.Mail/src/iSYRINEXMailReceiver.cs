/*
 * Contract for a mail fetcher: test a connection, list UIDs from a last UID and an optional start
 * date, fetch full mails for given UIDs, and fetch one body by numeric UID. MailimportList pairs a
 * server UID with a database ID.
 */
using System;

namespace TelviMex.Mail
{
    public
        interface iSYRINEXMailReceiver
    {
        public struct MailimportList
        {
            public string UID;
            public int DBID;
        }
        bool VerbindungTesten(cl_Mail_Postfach Anmeldung);
        /// <summary>
        /// Without a Startdatum argument the value is default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        string[] GetUIDS(cl_Mail_Postfach anmeldung, string LastUID, DateTime Startdatum = default);
        cl_SYRINEXMail_Inhalt[] GetMails(cl_Mail_Postfach anmeldung, string[] UIDS);
        string GetMailBody(cl_Mail_Postfach anmeldung, long UID);
    }

}
