/*
 * Loads a ticket with its sub-tickets and their details from db.Ticket. LoadTicket reads the
 * ticket header and, when an address ID is set, its address, then calls LoadTickets for the
 * sub-tickets. LoadTickets fetches either all sub-tickets of a ticket or one sub-ticket by its own
 * ID. For each it runs two queries for assigned employees and groups. Unless details are
 * suppressed, it also loads times through clZeitenLaden, texts through LoadTexts and activities
 * through LoadTaetigkeiten.
 */
using TelviMex.Basic;
using TelviMex.Core.Models;
using DevExpress.XtraRichEdit;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;

namespace TelviMex.Core
{
    public class clTicketLaden
    {
        /// <summary>
        /// A passed-in Ticket is filled in place and returned; with null, a new one is created. If
        /// no ticket row matches, the object comes back without any field set by this method.
        /// </summary>
        public clTemplateTicket LoadTicket(int TicketID, int TicketsID = 0, clTemplateTicket Ticket = null, bool UnterticketsOhneDetails = false)
        {
            if (Ticket == null)
            {
                Ticket = new clTemplateTicket();
            }

            // Load Ticket
            var loTable = db.Ticket.SQLausführen("Select ID,Status,Adresse,TicketNR,Bezeichnung,Abgeschlossen,Prioritaet from ticket where ID=" + TicketID.ToString());
            if (loTable.Rows.Count > 0)
            {
                var lr = loTable.Rows[0];
                Ticket.ID = Conversions.ToInteger(lr["ID"]);
                Ticket.Status = GetSafe.ToInt(lr["Status"]);
                Ticket.AdresseID = GetSafe.ToInt(lr["Adresse"]);
                Ticket.TicketNr = GetSafe.ToStr(lr["TicketNR"]);
                Ticket.Prioritaet = GetSafe.ToStr(lr["Prioritaet"]);
                // The address lookup is skipped for AdresseID zero or below, leaving
                // Ticket.Adresse as it was.
                if (Ticket.AdresseID > 0)
                {
                    // Load Adresse
                    var loTableAdresse = db.Ticket.SQLausführen("Select * from adressen where ID=" + Ticket.AdresseID.ToString());
                    if (loTableAdresse.Rows.Count > 0)
                    {
                        Ticket.Adresse = new clTemplateAdresse();
                        // The object returned by FillClass, cast back, is what ends up in
                        // Ticket.Adresse.
                        Ticket.Adresse = (clTemplateAdresse)SYRINEXHelper.FillClass(Ticket.Adresse, loTableAdresse, 0);
                    }
                }

                Ticket.Bezeichnung = GetSafe.ToStr(lr["Bezeichnung"]);
                Ticket.Abgeschlossen = GetSafe.ToBool(lr["Abgeschlossen"]);
                // TicketsID is passed through, so a nonzero value limits Unterticket to that
                // single sub-ticket.
                Ticket.Unterticket = this.LoadTickets(TicketID, TicketsID, UnterticketsOhneDetails);
            }

            return Ticket;
        }

        public clTemplateUnterticket[] LoadTickets(int TicketID, int TicketsID = 0, bool OhneDetails = false)
        {
            List<clTemplateUnterticket> liste = new List<clTemplateUnterticket>();
            // Ticket_Art is joined twice: once on Typ for the type name and once as KonArt on
            // Kontaktart, so both names come from the same table.
            string loSql = "Select ts.*,ap.Vorname as ApVorname, ap.[Name] as ApName,ta.Bezeichnung as ArtBezeichnung,KonArt.Bezeichnung as KontaktartBezeichnung from tickets ts " +
                "left outer Join ansprechpartner ap on ts.Ansprechpartner = ap.ID " +
                "left outer Join Ticket_Art ta on ts.Typ = ta.ID " +
                "left outer Join Ticket_Art KonArt on KonArt.ID = ts.Kontaktart ";
            // TicketsID 0 selects all sub-tickets of TicketID; any other value ignores TicketID.
            // For example, LoadTickets(7, 42) returns only sub-ticket 42.
            if (TicketsID == 0)
            {
                loSql = loSql + $"where ts.TICKETID={TicketID}";
            }
            else
            {
                loSql = loSql + $"where ts.ID={TicketsID}";
            }

            var loTable = db.Ticket.SQLausführen(loSql);

            foreach (System.Data.DataRow lR in loTable.Rows)
            {
                var unterticket = new clTemplateUnterticket();

                unterticket.ID = GetSafe.ToInt(lR["ID"]);
                unterticket.Bezeichnung = GetSafe.ToStr(lR["Bezeichnung"]);
                unterticket.Kontaktart = GetSafe.ToInt(lR["Kontaktart"]);
                unterticket.KontaktartBezeichnung = GetSafe.ToStr(lR["KontaktartBezeichnung"]);
                unterticket.Art = GetSafe.ToInt(lR["Typ"]);
                unterticket.ArtBezeichnung = GetSafe.ToStr(lR["ArtBezeichnung"]);
                unterticket.Status = GetSafe.ToInt(lR["Status"]);
                unterticket.Berechnen = GetSafe.ToInt(lR["Berechnen"]);
                unterticket.BerechnenProzent = GetSafe.ToInt(lR["Berechnen_prozent"]);
                unterticket.Nummer = GetSafe.ToInt(lR["Nr"]);
                // Employees and groups are separate ticket_bearbeiter rows; each query keeps only
                // the rows where its own column is set.
                unterticket.Mitarbeiter = GetSafe.ToIntArray(db.Ticket.SQLausführen($"Select Mitarbeiter from ticket_bearbeiter where Tickets = {unterticket.ID} And Mitarbeiter Is Not null"));
                unterticket.Gruppen = GetSafe.ToIntArray(db.Ticket.SQLausführen($"Select Gruppe from ticket_bearbeiter where Tickets = {unterticket.ID} And Gruppe Is Not null"));
                unterticket.LastUpdate = GetSafe.ToDate(lR["LastUpdate"]);
                unterticket.Termin = GetSafe.ToDate(lR["Erinnerung"]);

                // OhneDetails skips times, texts and activities, leaving those properties unset.
                // Employees, groups and the contact person are still loaded.
                if (!OhneDetails)
                {
                    var loZeitenOeffnen = new clZeitenLaden();
                    unterticket.Zeiten = loZeitenOeffnen.LoadTimesTickets(unterticket.ID);
                    unterticket.Texte = this.LoadTexts(unterticket.ID);

                    unterticket.Taetigkeiten = this.LoadTaetigkeiten(unterticket.ID);
                }

                // The contact person is built for every row, even when the left join found none,
                // from whatever GetSafe returns for the missing columns.
                unterticket.AnsprechpartnerFull = new clTemplateAnsprechpartner(GetSafe.ToInt(lR["Ansprechpartner"]), GetSafe.ToStr(lR["ApVorname"]), GetSafe.ToStr(lR["ApName"]));

                liste.Add(unterticket);
            }

            return liste.ToArray();
        }

        public clTemplateTicketText[] LoadTexts(int Tickets)
        {
            // Only texts not marked deleted and with Art below 4 are returned, newest first.
            var sql = "Select tt.*,m.ID as MitarbeiterID, m.Vorname, m.Name from TicketTexteHTML tt left outer Join mitarbeiter m on tt.Mitarbeiter = m.ID where (tt.Geloescht is null or tt.Geloescht = 0) " +
                $"and tt.TicketsID={Tickets} and tt.Art < 4 " +
                "order by tt.Datum DESC";
            var textes = db.Ticket.SQLausführen(sql);

            List<clTemplateTicketText> textList = new List<clTemplateTicketText>();

            foreach (System.Data.DataRow row in textes.Rows)
            {
                var ltb = new clTemplateTicketText();
                ltb.VonHeader = GetSafe.ToStr(row["Von"]);
                ltb.HTMLText = GetSafe.ToStr(row["HTMLText"]);
                ltb.PlainText = GetSafe.ToStr(row["PlainText"]);
                // When only HTML is stored, the plain text is taken from a DevExpress
                // RichEditDocumentServer loaded with that HTML. The server is disposed right after
                // reading Text.
                if (!string.IsNullOrEmpty(ltb.HTMLText) & string.IsNullOrEmpty(ltb.PlainText))
                {
                    RichEditDocumentServer doc = new RichEditDocumentServer();
                    doc.HtmlText = ltb.HTMLText;
                    ltb.PlainText = doc.Text;
                    doc.Dispose();
                }

                ltb.Datum = GetSafe.ToDate(row["Datum"]);
                // The whole row is handed over; the join adds MitarbeiterID, Vorname and Name for
                // the author.
                ltb.MitarbeiterOb = new clTemplateMitarbeiter(row);
                textList.Add(ltb);
            }

            return textList.ToArray();
        }

        public clTemplateTaetigkeiten[] LoadTaetigkeiten(int Tickets)
        {
            // Activities come back in database order; Sort is copied but not applied to the order
            // here.
            var lvTable = db.Ticket.SQLausführen("Select * from Taetigkeiten where TicketsID = " + Tickets.ToString());
            List<clTemplateTaetigkeiten> liste = new List<clTemplateTaetigkeiten>();
            foreach (System.Data.DataRow lR in lvTable.Rows)
            {
                var t = new clTemplateTaetigkeiten();
                t.Bezeichnung = GetSafe.ToStr(lR["Bezeichnung"]);
                t.Abgeschlossen = GetSafe.ToBool(lR["Abgeschlossen"]);
                t.Sort = GetSafe.ToInt(lR["Sort"]);
                var lvZeiten = new clZeitenLaden();
                // Times are loaded per activity by its ID, so each activity adds one more lookup
                // through clZeitenLaden.
                t.Zeiten = lvZeiten.LoadTimesTaetigkeiten(Conversions.ToInteger(lR["ID"]));
                liste.Add(t);
            }

            return liste.ToArray();
        }
    }
}
