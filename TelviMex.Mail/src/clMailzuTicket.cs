using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using TelviMex.Core;
using TelviMex.Core.Models;

namespace TelviMex.Mail
{
    /// <summary>
    /// Files an imported mail into a ticket: a mail whose subject carries "[TicketNr.x-y]" (as
    /// MailErstellen writes it; y is empty for a work step without Nr) goes into that work step,
    /// any other mail of an AutoImport mailbox opens a new ticket.
    /// </summary>
    public class clMailzuTicket
    {
        public void PrüfeMail(cl_Mail_Postfach Postfach, cl_SYRINEXMail_Inhalt Mail)
        {
            var Ticket = new clTemplateTicket();
            var U = TicketSuchen(Ticket, Mail, Postfach);
            bool Neu = Ticket.ID == 0;
            // A mailbox without AutoImport opens no ticket, so nothing is built for such a mail.
            if (Neu && !Postfach.AutoImport)
                return;
            Füllen(Ticket, U, Mail, Postfach);
            if (MailZuTicket(ref Ticket) > 0 && Neu && Postfach.AutoResponseSenden)
                new clMailsSenden().SendMail(Postfach, new clTicketzuMail().MailErstellen(Ticket.Unterticket[0].ID, Postfach.AutoResponseVorlageID));
        }

        /// <summary>
        /// Fills Ticket with one work step holding the mail as text and its attachments. The rule
        /// JedeEmailAlsNeuesTicket skips the search for the ticket number.
        /// </summary>
        public clTemplateTicket MailZuTicket(ref clTemplateTicket Ticket, cl_SYRINEXMail_Inhalt Mail, cl_Mail_Postfach Postfach = null)
        {
            Füllen(Ticket, TicketSuchen(Ticket, Mail, Postfach), Mail, Postfach);
            return Ticket;
        }

        /// <summary>Sets Ticket.ID and the returned work step's ID from the subject's ticket number.</summary>
        private static clTemplateUnterticket TicketSuchen(clTemplateTicket Ticket, cl_SYRINEXMail_Inhalt Mail, cl_Mail_Postfach Postfach)
        {
            var U = new clTemplateUnterticket();
            var Nummer = Regex.Match(Mail.Bezeichnung ?? "", @"\[TicketNr\.([^\]]+)-(\d*)\]");
            if (Nummer.Success && !(Postfach != null && Postfach.Regel(cl_Mail_Postfach.RegelNamen.JedeEmailAlsNeuesTicket)))
            {
                var dt = db.Ticket.SQLausführen("Select t.ID, ts.ID as TicketsID from ticket t inner join tickets ts on ts.TICKETID = t.ID where t.TicketNr=@TicketNr and COALESCE(ts.Nr,'')=@Nr",
                    new SqlParameter("@TicketNr", Nummer.Groups[1].Value), new SqlParameter("@Nr", Nummer.Groups[2].Value));
                if (dt.Rows.Count > 0)
                {
                    Ticket.ID = GetSafe.ToInt(dt.Rows[0]["ID"]);
                    U.ID = GetSafe.ToInt(dt.Rows[0]["TicketsID"]);
                }
            }
            return U;
        }

        private static void Füllen(clTemplateTicket Ticket, clTemplateUnterticket U, cl_SYRINEXMail_Inhalt Mail, cl_Mail_Postfach Postfach)
        {
            if (Ticket.ID == 0)
            {
                Ticket.Bezeichnung = Mail.Bezeichnung;
                Ticket.Datum = Mail.EmpfangenAm;
                U.EmailEmpfaenger = Mail.absender;
                // The sender is looked up as address, then as contact person of an address.
                var dtAdresse = db.Ticket.SQLausführen("Select ID as Adresse, 0 as Ansprechpartner from adressen where EMail=@EMail union all Select Adresse, ID from ansprechpartner where EMail=@EMail",
                    new SqlParameter("@EMail", Mail.absender));
                if (dtAdresse.Rows.Count > 0)
                {
                    Ticket.AdresseID = GetSafe.ToInt(dtAdresse.Rows[0]["Adresse"]);
                    U.Ansprechpartner = GetSafe.ToInt(dtAdresse.Rows[0]["Ansprechpartner"]);
                }
                else if (Postfach != null && Postfach.Regel(cl_Mail_Postfach.RegelNamen.AdressenAnlegen))
                {
                    Ticket.AdresseID = GetSafe.ToInt(db.Ticket.SQLausführen("Insert Into adressen (Suchbegriff, EMail) VALUES (@EMail, @EMail)", new SqlParameter("@EMail", Mail.absender)).Rows[0][0]);
                }
                if (Postfach != null)
                {
                    U.Art = Postfach.TicketDefaultArt;
                    U.Mitarbeiter = Postfach.AutoImport_Mitarbeiter;
                    U.Gruppen = Postfach.AutoImport_Gruppen;
                }
            }

            U.Texte = new clTemplateTicketText[]
            {
                new clTemplateTicketText() { Datum = Mail.EmpfangenAm, VonHeader = string.Format("{0} / {1}", Mail.absender, Mail.EmpfangenAm), HTMLText = Mail.GesamteEmail.GetBodyAsHtml(true), PlainText = Mail.GesamteEmail.GetBodyAsText(false), MailID = Mail.DBID }
            };
            U.Anhaenge = Mail.GesamteEmail.NonVisuals.Select(a => new clTemplateTicketsAnhang() { Data = a.Data, Identifikation = a.FileName, Bezeichnung = a.FileName, Mail = Mail.DBID, AnhangInMail = true }).ToArray();
            Ticket.Unterticket = new clTemplateUnterticket[] { U };
        }

        /// <summary>
        /// Saves the filled ticket; returns its ID, 0 on failure.
        /// </summary>
        public int MailZuTicket(ref clTemplateTicket Ticket)
        {
            return new clTicketSpeichern().TicketSpeichern(ref Ticket);
        }
    }
}
