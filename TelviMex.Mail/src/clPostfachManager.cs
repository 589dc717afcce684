using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TelviMex.Core;

namespace TelviMex.Mail
{
    /// <summary>
    /// Loads the mailboxes from the table Emailpostfach of the ticket database and picks the
    /// receiver that fetches mails for a mailbox.
    /// </summary>
    public class clPostfachManager
    {
        public iSYRINEXMailReceiver SYRINEXMailReceiver { get; private set; }

        public cl_Mail_Postfach GetPostfach(int ID)
        {
            return GetAllAccounts(0, false, ID).FirstOrDefault();
        }

        /// <summary>
        /// With a PostfachID only that mailbox, otherwise the mailboxes of the staff member and,
        /// with AuchGlobale, those that belong to no one.
        /// </summary>
        public cl_Mail_Postfach[] GetAllAccounts(int Mitarbeiter, bool AuchGlobale = false, int PostfachID = 0)
        {
            string where = PostfachID > 0 ? "ID=@ID" : AuchGlobale ? "Mitarbeiter=@Mitarbeiter or Mitarbeiter is null" : "Mitarbeiter=@Mitarbeiter";
            var dt = db.Ticket.SQLausführen("Select * from Emailpostfach where " + where + " order by Bezeichnung", new SqlParameter("@ID", PostfachID), new SqlParameter("@Mitarbeiter", Mitarbeiter));
            var liste = new List<cl_Mail_Postfach>();
            foreach (DataRow r in dt.Rows)
            {
                var p = new cl_Mail_Postfach()
                {
                    ID = GetSafe.ToInt(r["ID"]),
                    Bezeichnung = GetSafe.ToStr(r["Bezeichnung"]),
                    Emailadresse = GetSafe.ToStr(r["Emailadresse"]),
                    PosteingangProtokoll = (cl_Mail_Postfach.MailVerbindungsProtokoll)GetSafe.ToInt(r["Protokoll"]),
                    MailArchiv = GetSafe.ToStr(r["MailArchiv"]),
                    StandardEmailvorlage = GetSafe.ToInt(r["StandardEmailvorlage"]),
                    TicketDefaultArt = GetSafe.ToInt(r["TicketDefaultArt"]),
                    AutoImport = GetSafe.ToBool(r["AutoImport"]),
                    AutoResponseSenden = GetSafe.ToBool(r["AutoResponseSenden"]),
                    AutoResponseVorlageID = GetSafe.ToInt(r["AutoResponseVorlageID"]),
                    OAUTH2_ClientID = GetSafe.ToStr(r["OAUTH2_ClientID"]),
                    OAUTH2_TenantID = GetSafe.ToStr(r["OAUTH2_TenantID"]),
                };
                Serveranmeldung(p.Posteingang, r, "Eingang_");
                Serveranmeldung(p.Postausgang, r, "Ausgang_");
                // Stored rules replace the defaults of the constructor; without any the defaults stay.
                string regeln = GetSafe.ToStr(r["Regeln"]);
                if (regeln != "")
                    p.Regeln = (clRegel[])new XmlSerializer(typeof(clRegel[])).Deserialize(new StringReader(regeln));
                p.AutoImport_Mitarbeiter = GetSafe.ToIntArray(db.Ticket.SQLausführen("Select Mitarbeiter from Emailpostfach_Bearbeiter where Mitarbeiter is not null and Postfach=@Postfach", new SqlParameter("@Postfach", p.ID)));
                p.AutoImport_Gruppen = GetSafe.ToIntArray(db.Ticket.SQLausführen("Select Gruppe from Emailpostfach_Bearbeiter where Gruppe is not null and Postfach=@Postfach", new SqlParameter("@Postfach", p.ID)));
                p.Ordner = new clOrdnerVerwaltung().GetFolders(p);
                liste.Add(p);
            }
            return liste.ToArray();
        }

        private static void Serveranmeldung(cl_Mail_Serveranmeldung s, DataRow r, string Spalte)
        {
            s.Server = GetSafe.ToStr(r[Spalte + "Server"]);
            s.Port = GetSafe.ToInt(r[Spalte + "Port"]);
            s.Benutzer = GetSafe.ToStr(r[Spalte + "Benutzer"]);
            s.Passwort = GetSafe.ToStr(r[Spalte + "Passwort"]);
            s.SSL = GetSafe.ToBool(r[Spalte + "SSL"]);
            s.STARTTLS = GetSafe.ToBool(r[Spalte + "STARTTLS"]);
        }

        /// <summary>
        /// The rules as they are stored in Emailpostfach.Regeln.
        /// </summary>
        public string GetRegelnAsXML(clRegel[] Regeln)
        {
            var sw = new StringWriter();
            new XmlSerializer(typeof(clRegel[])).Serialize(sw, Regeln);
            return sw.ToString();
        }

        public bool VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            SetInterface(Anmeldung);
            return SYRINEXMailReceiver.VerbindungTesten(Anmeldung);
        }

        /// <summary>
        /// IMAP mailboxes are read by cl_MailIMAP, POP3 mailboxes by cl_MailPOP3.
        /// </summary>
        public void SetInterface(cl_Mail_Postfach Anmeldung)
        {
            SYRINEXMailReceiver = Anmeldung.PosteingangProtokoll == cl_Mail_Postfach.MailVerbindungsProtokoll.IMAP ? new cl_MailIMAP() : new cl_MailPOP3();
        }
    }
}
