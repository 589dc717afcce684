/*
 * Builds outgoing mail contents for a sub-ticket. It loads a mail template from the database,
 * fills the template's bracketed placeholders with ticket, time, contact and history data, and
 * collects recipients and attachment paths. MailErstellen loads the sub-ticket and parent ticket
 * rows into fields, then calls buildMailBody for the template subject as plain text and for the
 * HTML body. buildMailBody reads the NeueEmail and TicketTextID fields, which MailErstellenFürMail
 * sets before delegating, and it reuses the dt_ticket field once that field is filled.
 * get_gesamtzeit totals recorded durations rounded up to a billing interval. The GetNewMail and
 * GetEMailAnswere methods fill a template with a message and an employee name only, without
 * reading ticket data.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;
using TelviMex.Core;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit;

namespace TelviMex.Mail
{
    /// <summary>
    /// Instance fields carry state between calls, so a reused instance keeps the flags and the
    /// parent ticket row from earlier calls.
    /// </summary>
    public class clTicketzuMail
    {
        /// <summary>
        /// Sub-ticket row loaded by the latest MailErstellen call; buildMailBody queries its own
        /// copy instead of reading this field.
        /// </summary>
        DataTable dt_tickets;
        /// <summary>
        /// Parent ticket row. MailErstellen always reloads it, but buildMailBody loads it only
        /// while it is null, so a direct buildMailBody call on a reused instance uses the ticket
        /// from the first call.
        /// </summary>
        DataTable dt_ticket;
        /// <summary>
        /// When false, which is the default, buildMailBody fills [Mitarbeiter_Antwort] with the
        /// stored ticket text; when true, that placeholder is left untouched.
        /// </summary>
        bool NeueEmail;
        /// <summary>
        /// Zero by default, which makes buildMailBody skip the ticket text lookup; the value is
        /// also passed to AllesNeuAufBauen for the [Problem_Beschreibung] history.
        /// </summary>
        int TicketTextID;
        private string Betreff = "";

        /// <summary>
        /// Stores the new-mail flag and ticket text ID, then builds the mail with the sub-ticket's
        /// own recipients and with the flagged attachments included. The stored values stay set for
        /// later calls on the same instance.
        /// </summary>
        public cl_SYRINEXMail_Inhalt MailErstellenFürMail(int unterticket, int MailVorlageID, int TicketText, bool _NeueMail)
        {
            // These assignments must come before MailErstellen, because buildMailBody reads both
            // fields while it fills the body.
            NeueEmail = _NeueMail;
            TicketTextID = TicketText;

            return MailErstellen(unterticket, MailVorlageID, false, true, false);
        }

        /// <summary>
        /// Rows[0] is read without a count check for the sub-ticket, its parent ticket and the
        /// template, so each must exist; an empty result throws IndexOutOfRangeException.
        /// AnBearbeiter switches recipients to the assigned employees, and AnhängeNie suppresses
        /// all attachments.
        /// </summary>
        public cl_SYRINEXMail_Inhalt MailErstellen(int unterticket, int MailVorlageID, bool AnBearbeiter = false, bool AnhängeImmer = false, bool AnhängeNie = false)
        {
            // The parent ticket is found through the sub-ticket's TICKETID column. The dt_ticket
            // field is overwritten here, so the following buildMailBody calls use this ticket
            // rather than an older one.
            dt_tickets = db.Ticket.SQLausführen("Select * from tickets where ID=" + unterticket.ToString(), false);
            dt_ticket = db.Ticket.SQLausführen($"Select * from ticket where ID={dt_tickets.Rows[0]["TICKETID"]}", false);

            cl_SYRINEXMail_Inhalt MailInhalt = new cl_SYRINEXMail_Inhalt();

            // Empfänger
            if (AnBearbeiter)
            {
                // Recipients are the e-mail addresses of the employees assigned to this sub-ticket
                // through ticket_bearbeiter; CC stays unset in this branch.
                DataTable dtmitarbeiter = db.Ticket.SQLausführen("select mb.E_Mail from ticket_bearbeiter tb inner join mitarbeiter mb on tb.Mitarbeiter = mb.ID where Tickets = " + unterticket.ToString(), false);
                for (int i = 0; i <= dtmitarbeiter.Rows.Count - 1; i++)
                {
                    // Employees with no address (DBNull) are skipped rather than converted to an
                    // empty entry.
                    if (!(dtmitarbeiter.Rows[i][0] is DBNull))
                    {
                        string MitarbeiterEmail = dtmitarbeiter.Rows[i][0].ToString();
                        if (MitarbeiterEmail.Contains("@") & MitarbeiterEmail.Contains("."))
                        {
                            MailInhalt.Empfaenger = MailInhalt.Empfaenger + MitarbeiterEmail + ";";
                        }
                    }
                }
            }
            else
            {
                // Otherwise recipient and CC are copied verbatim from the sub-ticket columns; a
                // null column leaves the property at its default value.
                if (!(dt_tickets.Rows[0]["Email_empfaenger"] is DBNull))
                {
                    MailInhalt.Empfaenger = Conversions.ToString(dt_tickets.Rows[0]["Email_empfaenger"]);
                }
                if (!(dt_tickets.Rows[0]["Email_CC"] is DBNull))
                {
                    MailInhalt.CC = Conversions.ToString(dt_tickets.Rows[0]["Email_CC"]);
                }
            }

            // Template laden
            DataTable dt = db.Ticket.SQLausführen("Select * from Mail_Vorlagen where ID=" + MailVorlageID.ToString(), false);
            // The template body stays an empty string when InhaltHTML is null. buildMailBody then
            // works on an empty document.
            string HMTLTemplate = "";
            if (!(dt.Rows[0]["InhaltHTML"] is DBNull))
            {
                HMTLTemplate = dt.Rows[0]["InhaltHTML"].ToString();
            }

            // Betreff ersetzen
            string Betreff = $"[TicketNr.{dt_ticket.Rows[0]["TicketNr"]}-{dt_tickets.Rows[0]["Nr"]}] {dt_ticket.Rows[0]["Bezeichnung"]}";
            // The default subject is built from the ticket number, the sub-ticket Nr and the
            // ticket title; ticket 1234, Nr 2 and title "Drucker" give "[TicketNr.1234-2]
            // Drucker". A non-empty template subject replaces that default and is run through
            // buildMailBody with as_txt so its placeholders are filled and plain text comes back.
            if (!string.IsNullOrEmpty(GetSafe.ToStr(dt.Rows[0]["Betreff"])))
            {
                Betreff = dt.Rows[0]["Betreff"].ToString();
                Betreff = buildMailBody(unterticket, Betreff, as_txt:true);
            }

            MailInhalt.Bezeichnung = Betreff;

            // Absender
            string absender = "";
            // The sender stays empty unless the template's Absender column is both non-null and
            // non-empty.
            if (!(dt.Rows[0]["Absender"] is DBNull) && !string.IsNullOrEmpty(dt.Rows[0]["Absender"].ToString()))
            {
                absender = dt.Rows[0]["Absender"].ToString();
            }


            // Mail zusammenbauen
            MailInhalt.HTMLInhalt = buildMailBody(unterticket, HMTLTemplate, as_txt:false);

            // Tickets die mitgesendet werden sollen
            DataTable dtAnhaenge = db.Ticket.SQLausführen("Select * from Ticket_Anhaenge where Tickets_ID=" + unterticket.ToString() + " and Mail_EntryID is null and Bezeichnung IN ('Datei','Formular') and SendWithNextEmail=1", false);
            // Candidate attachments belong to this sub-ticket, are not yet linked to a mail
            // (Mail_EntryID null), are of type Datei or Formular, and are flagged
            // SendWithNextEmail. Identifikation holds the file path.
            var verfuegbareAnhaenge = new System.Collections.Generic.List<string>();
            var nichtVerfuegbareAnhaenge = new System.Collections.Generic.List<string>();

            // With AnhängeNie set, or with no candidate rows, both lists stay empty and the mail
            // gets zero-length attachment arrays.
            if (dtAnhaenge.Rows.Count > 0 & !AnhängeNie)
            {
                if (AnhängeImmer)
                {
                    for (int i = 0, loopTo = dtAnhaenge.Rows.Count - 1; i <= loopTo; i++)
                    {
                        string filePath = Conversions.ToString(dtAnhaenge.Rows[i]["Identifikation"]);
                        // File.Exists returns false for empty paths and for paths the process
                        // cannot access. Such entries land in the unavailable list, so the caller
                        // can report them instead of sending them.
                        if (File.Exists(filePath))
                        {
                            verfuegbareAnhaenge.Add(Conversions.ToString(dtAnhaenge.Rows[i]["Identifikation"]));
                        }
                        else
                        {
                            nichtVerfuegbareAnhaenge.Add(filePath);
                        }
                    }
                }
                else
                {
                    for (int i = 0, loopTo1 = dtAnhaenge.Rows.Count - 1; i <= loopTo1; i++)
                    {
                        string filePath = Conversions.ToString(dtAnhaenge.Rows[i]["Identifikation"]);
                        if (File.Exists(filePath))
                        {
                            verfuegbareAnhaenge.Add(Conversions.ToString(dtAnhaenge.Rows[i]["Identifikation"]));
                        }
                        else
                        {
                            nichtVerfuegbareAnhaenge.Add(filePath);
                        }
                    }
                }
            }
            // Both arrays are always assigned, even when empty, so callers of this method never
            // receive null attachment lists.
            MailInhalt.Anhaenge = verfuegbareAnhaenge.ToArray();
            MailInhalt.AnhaengeNichtVerfuegbar = nichtVerfuegbareAnhaenge.ToArray();
            MailInhalt.absender = absender;
            return MailInhalt;
        }

        /// <summary>
        /// Nimmt in einem "Mail-Vorlage-Template" für die gegebene UnterTicket_ID alle Felder die mit Eckigen klammer [] markiert sind heraus und benutzt sie entsprechend
        /// </summary>
        public string buildMailBody(int unterticket, string vorlage_HTML, bool as_txt = false, bool InlineCss = false)
        {
            // Returns "" when the sub-ticket does not exist. Otherwise it fills placeholders in a
            // fixed order: history blocks first, then employee, ticket, time, status and contact
            // fields. It returns plain text when as_txt is set and cleaned HTML otherwise. Unknown
            // bracket texts stay in the result unchanged.
            var dbTicket = db.Ticket;

            // This server only supplies the HTML export options, including InlineCss. The options
            // are copied to the other servers so that every HTML produced here uses the same
            // settings.
            RichEditDocumentServer richEditDokumentServer = new RTF2HTML().GetRichEditDocumentServer(InlineCss: InlineCss);
            // Despite its name, this server holds the stored ticket text for
            // [Mitarbeiter_Antwort], not the template.
            RichEditDocumentServer rtbVorlage = new();
            rtbVorlage.Options.Export.Html.CopyFrom(richEditDokumentServer.Options.Export.Html);

            // The sub-ticket is queried again instead of reading dt_tickets, so the method also
            // works when called directly without MailErstellen.
            DataTable dt = dbTicket.SQLausführen("Select * from tickets where ID=" + unterticket.ToString(), false);
            if (dt.Rows.Count == 0) return "";
            
            // Loaded only when still null; see the dt_ticket field for the effect on reused
            // instances.
            if (dt_ticket == null)
            {
                dt_ticket = dbTicket.SQLausführen($"Select * from ticket where ID={dt.Rows[0]["TICKETID"]}", false);
            }

            // This server holds the template. Every replacement below edits its Document, and its
            // content is what the method returns.
            RichEditDocumentServer rtbPlatzhalter = new RichEditDocumentServer();
            rtbPlatzhalter.Options.Export.Html.CopyFrom(richEditDokumentServer.Options.Export.Html);
            rtbPlatzhalter.HtmlText = vorlage_HTML;
            clFont.SetFontToRichEdit(rtbPlatzhalter);
            Document rtbVorlagenDoc = rtbPlatzhalter.Document;

            // Jetziger Verlauf wird an die Stelle [Problem_Beschreibung] geschrieben
            DocumentRange[] myRanges = rtbVorlagenDoc.FindAll("[Problem_Beschreibung]", SearchOptions.None);
            // Only the first [Problem_Beschreibung] is replaced, with the history rebuilt by
            // AllesNeuAufBauen for this sub-ticket and TicketTextID. The range is deleted first
            // and the HTML is inserted at its former start. An insert failure is logged, and the
            // placeholder then stays removed with nothing in its place.
            if (myRanges.Length > 0)
            {
                rtbVorlagenDoc.Delete(myRanges[0]);
                var verlaufText = new cl_TicketTexteFunktionen().AllesNeuAufBauen(unterticket, false, true, false, "", true, TicketTextID);
                try
                {
                    rtbVorlagenDoc.InsertHtmlText(myRanges[0].Start, verlaufText);
                }
                catch (Exception ex)
                {
                    SYRINEXLog.Write(ex, "buildMailBody");
                }
            }

            // Problem Text
            if(TicketTextID > 0)
            {
                // The stored text prefers HTMLText and falls back to PlainText. Plain text is also
                // loaded through HtmlText. When both columns are null the server receives an empty
                // string.
                var dtTicketText = dbTicket.SQLausführen($"Select * from TicketTexteHTML where ID={TicketTextID}", false);
                if(dtTicketText.Rows.Count > 0)
                {
                    string fileContent = "";
                    if (dtTicketText.Rows[0]["HTMLText"] != DBNull.Value)
                    {
                        fileContent = dtTicketText.Rows[0]["HTMLText"].ToString();
                    }
                    else if(dtTicketText.Rows[0]["PlainText"] != DBNull.Value)
                    {
                        fileContent = dtTicketText.Rows[0]["PlainText"].ToString();
                    }
                    rtbVorlage.HtmlText = fileContent;
                }
            }

            // Mitarbeiter AW
            if (!NeueEmail)
            {
                // The answer is inserted only when the stored text is non-empty. With TicketTextID
                // 0 nothing is loaded, so [Mitarbeiter_Antwort] stays literally in the output.
                myRanges = rtbVorlagenDoc.FindAll("[Mitarbeiter_Antwort]", SearchOptions.None);
                if (myRanges.Length > 0 && !string.IsNullOrEmpty(rtbVorlage.Text))
                {
                    string _Text = new RTF2HTML().GetCleanHTML(rtbVorlage);
                    rtbVorlagenDoc.Delete(myRanges[0]);
                    rtbVorlagenDoc.InsertHtmlText(myRanges[0].Start, _Text);
                }
            }

            // KompletterVerlauf
            if ((rtbVorlagenDoc.FindAll("[KompletterVerlauf]", SearchOptions.None).Length > 0 | rtbVorlagenDoc.FindAll("[KompletterVerlaufMitHeader]", SearchOptions.None).Length > 0 | rtbVorlagenDoc.FindAll("[KompletterVerlauf_OhneEigeneEmails]", SearchOptions.None).Length > 0 | rtbVorlagenDoc.FindAll("[KompletterVerlaufMitHeader_OhneEigeneEmails]", SearchOptions.None).Length > 0 | rtbVorlagenDoc.FindAll("[KVMGruppenHeader_OhneEigeneEmails]", SearchOptions.None).Length > 0))
            {
                // Five history variants are checked in this order: plain; with header; without own
                // e-mails; with header and without own e-mails; and the group-header form, which
                // also looks up a group name. The first variant found sets the flags, and only its
                // first occurrence is replaced; other variants stay in the text.
                bool _header = false;
                bool _ohneAuto = false;
                string gruppenHeader = "";
                myRanges = rtbVorlagenDoc.FindAll("[KompletterVerlauf]", SearchOptions.None);
                if (myRanges.Length == 0)
                {
                    myRanges = rtbVorlagenDoc.FindAll("[KompletterVerlaufMitHeader]", SearchOptions.None);
                    _header = myRanges.Length > 0;
                }
                if (myRanges.Length == 0)
                {
                    myRanges = rtbVorlagenDoc.FindAll("[KompletterVerlauf_OhneEigeneEmails]", SearchOptions.None);
                    if (myRanges.Length > 0)
                    {
                        _ohneAuto = true;
                    }
                    else
                    {
                        myRanges = rtbVorlagenDoc.FindAll("[KompletterVerlaufMitHeader_OhneEigeneEmails]", SearchOptions.None);
                        if (myRanges.Length > 0)
                        {
                            _header = true;
                            _ohneAuto = true;
                        }
                        else
                        {
                            myRanges = rtbVorlagenDoc.FindAll("[KVMGruppenHeader_OhneEigeneEmails]", SearchOptions.None);
                            if (myRanges.Length > 0)
                            {
                                _header = true;
                                _ohneAuto = true;

                                // The group name comes from the first group assigned to this
                                // sub-ticket and stays empty when none is assigned.
                                var dtgruppe = dbTicket.SQLausführen("select g.Bezeichnung from ticket_bearbeiter tb Inner join gruppen g on tb.Gruppe = g.ID where tb.Gruppe is not null and tb.Tickets=" + unterticket.ToString(), false);
                                if (dtgruppe.Rows.Count > 0)
                                {
                                    gruppenHeader = GetSafe.ToStr(dtgruppe.Rows[0]["Bezeichnung"]);
                                }
                            }
                        }
                    }
                }
                                
                if (myRanges.Length > 0)
                {
                    rtbVorlagenDoc.Delete(myRanges[0]);
                    // For an ID of 0 or less the placeholder is only deleted and no history is
                    // inserted.
                    if (unterticket > 0)
                    {
                        var _Text = new cl_TicketTexteFunktionen().AllesNeuAufBauen(unterticket, true, _header, _ohneAuto, gruppenHeader, false, 0);
                        rtbVorlagenDoc.InsertHtmlText(myRanges[0].Start, _Text);
                    }
                }
            }


            // KompletterTicketVerlauf
            if (rtbVorlagenDoc.FindAll("[KompletterTicketVerlauf]", SearchOptions.None).Length > 0 | rtbVorlagenDoc.FindAll("[KompletterTicketVerlaufMitHeader]", SearchOptions.None).Length > 0)
            {
                bool _header = false;
                myRanges = rtbVorlagenDoc.FindAll("[KompletterTicketVerlauf]", SearchOptions.None);
                // The enclosing condition guarantees one of the two placeholders exists, so
                // falling back to the header form can set _header without checking.
                if (myRanges.Length == 0)
                {
                    myRanges = rtbVorlagenDoc.FindAll("[KompletterTicketVerlaufMitHeader]", SearchOptions.None);
                    _header = true;
                }
                if (myRanges.Length > 0)
                {
                    // All sub-tickets of the parent ticket are listed newest ID first. Each
                    // history is appended as HTML followed by a line break, and the combined HTML
                    // replaces the first placeholder occurrence.
                    DataTable dtUntertickets = dbTicket.SQLausführen("Select ID from Tickets " + "where TicketID= " + dt.Rows[0]["TicketID"] + " Order By ID Desc", false);
                    RichEditDocumentServer rtbGroup = new RichEditDocumentServer();
                    foreach (System.Data.DataRow r in dtUntertickets.Rows)
                    {
                        var _Text = new cl_TicketTexteFunktionen().AllesNeuAufBauen(Conversions.ToInteger(r["ID"]), true, _header, false, "", false, 0);
                        rtbGroup.Document.AppendHtmlText(_Text);
                        rtbGroup.Document.AppendText(Environment.NewLine);
                    }
                    rtbVorlagenDoc.Delete(myRanges[0]);
                    rtbVorlagenDoc.InsertHtmlText(myRanges[0].Start, rtbGroup.HtmlText);
                }
            }

            // Mitarbeiter Daten
            string MitarbeiterName = "";
            // The employee name is first name, a space and last name: first name F with last name
            // L gives "F L", and a null first name gives " L". The employee row is read as
            // Rows[0], so the referenced ID must exist.
            if (!(dt.Rows[0]["Bearbeiter"] == DBNull.Value) & !string.IsNullOrEmpty(dt.Rows[0]["Bearbeiter"].ToString()))
            {
                DataTable dtMitarbeiter = dbTicket.SQLausführen("Select Vorname,Name from mitarbeiter where ID=" + dt.Rows[0]["Bearbeiter"], false);
                if (dtMitarbeiter.Rows[0][0] != DBNull.Value)
                {
                    MitarbeiterName = dtMitarbeiter.Rows[0][0].ToString();
                }
                if (dtMitarbeiter.Rows[0][1] != DBNull.Value)
                {
                    MitarbeiterName = MitarbeiterName + " " + dtMitarbeiter.Rows[0][1].ToString();
                }
            }
            // Replaces every occurrence. Without an assigned employee the placeholder is removed
            // and nothing is put in its place.
            rtbVorlagenDoc.ReplaceAll("[Mitarbeiter_Name]", MitarbeiterName, SearchOptions.None);

            // Tickets | SubTickets Daten

            try //ticketid
            {
                // Each field replacement sits in its own empty catch, so a missing row or column
                // leaves that placeholder unchanged and the next one is still processed.
                rtbVorlagenDoc.ReplaceAll("[TICKETID]", dt_ticket.Rows[0]["ID"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            try //ticketnummer
            {
                rtbVorlagenDoc.ReplaceAll("[Ticketnummer]", dt_ticket.Rows[0]["TicketNr"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            try //ticketbetreff
            {
                rtbVorlagenDoc.ReplaceAll("[TICKETBETREFF]", dt_ticket.Rows[0]["Bezeichnung"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            try //arbeitsschrittnummer
            {
                rtbVorlagenDoc.ReplaceAll("[SUBTICKETNR]", dt.Rows[0]["Nr"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            try //arbeitsschrittnummer
            {
                rtbVorlagenDoc.ReplaceAll("[Arbeitsschritt_Nr]", dt.Rows[0]["Nr"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            try //subticketname
            {
                // A null sub-ticket name is written back as "" into the local row before
                // replacing. The placeholder therefore becomes empty instead of failing.
                if (dt.Rows[0]["Bezeichnung"] == DBNull.Value)
                {
                    dt.Rows[0]["Bezeichnung"] = "";
                }
                rtbVorlagenDoc.ReplaceAll("[Arbeitsschritt_Bezeichnung]", dt.Rows[0]["Bezeichnung"].ToString(), SearchOptions.None);
            }
            catch
            {
            }
            myRanges = rtbVorlagenDoc.FindAll("[ZEITSUBTICKET]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // Any art other than "ticket" makes get_gesamtzeit filter by sub-ticket. Cutting
                // the text at its last colon drops the seconds: 02:45:00 becomes "02:45", and
                // 1.03:30:00 becomes "1.03:30".
                TimeSpan gesamt = get_gesamtzeit(dt.Rows[0]["ID"].ToString(), "tickets");
                string zeit = gesamt.ToString();
                if (zeit.LastIndexOf(":") > 0)
                {
                    zeit = zeit.Remove(zeit.LastIndexOf(":"));
                }
                try
                {
                    rtbVorlagenDoc.ReplaceAll("[ZEITSUBTICKET]", zeit, SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[ZEITGESAMT]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // The whole ticket's total keeps the seconds, so it reads like "02:45:00".
                TimeSpan gesamt = get_gesamtzeit(dt_ticket.Rows[0]["ID"].ToString(), "ticket");
                try
                {
                    rtbVorlagenDoc.ReplaceAll("[ZEITGESAMT]", gesamt.ToString(), SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[ZEITLISTE_ALT]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // Produces one line per closed time entry, in start order: short date, start time,
                // end time and the raw Dauer value. Entries without Datum_bis are skipped.
                DataTable zeiten = dbTicket.SQLausführen("select * from ticket_zeiten where Ticket_ID = " + dt_ticket.Rows[0]["ID"].ToString() + " order by Datum_von", false);
                string zeitenl = "";
                for (int i = 0, loopTo2 = zeiten.Rows.Count - 1; i <= loopTo2; i++)
                {
                    if (zeiten.Rows[i]["Datum_bis"] != DBNull.Value)
                    {
                        DateTime datum_von = Conversions.ToDate(zeiten.Rows[i]["Datum_von"]);
                        DateTime datum_bis = Conversions.ToDate(zeiten.Rows[i]["Datum_bis"]);
                        zeitenl = zeitenl + datum_von.ToShortDateString() + " " + datum_von.ToShortTimeString() + " - " + datum_bis.ToShortTimeString() + " " + zeiten.Rows[i]["Dauer"] + "\r\n";
                    }
                }
                try
                {
                    rtbVorlagenDoc.ReplaceAll("[ZEITLISTE_ALT]", zeitenl, SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[ZEITLISTE]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // Each entry's interval comes from its own CustomInterval, else from its
                // sub-ticket type's Intervall, else 1 minute.
                DataTable zeiten = dbTicket.SQLausführen("select tz.*,COALESCE(tz.CustomInterval,ta.Intervall,1) as Intervall from ticket_zeiten tz Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID left Outer Join Ticket_Art ta on ta.ID = ts.Typ where tz.Ticket_ID = " + dt_ticket.Rows[0]["ID"].ToString() + " order by Datum_von", false);
                string zeitenl = "";
                var zeitenPerDay = new System.Collections.Generic.Dictionary<DateTime, TimeSpan>();

                for (int i = 0, loopTo3 = zeiten.Rows.Count - 1; i <= loopTo3; i++)
                {
                    if (zeiten.Rows[i]["Datum_bis"] != DBNull.Value)
                    {
                        DateTime datum_von = Conversions.ToDate(zeiten.Rows[i]["Datum_von"]);
                        // Dauer is parsed as text. Anything after '.' is dropped, so "01:07:30.5"
                        // becomes "01:07:30". The remaining text must then split into exactly
                        // hours, minutes and seconds.
                        string str = zeiten.Rows[i]["Dauer"].ToString();
                        if (str.Contains("."))
                        {
                            str = str.Split(".".ToCharArray())[0];
                        }
                        string[] parts = str.Split(":".ToCharArray());
                        TimeSpan zeit = new TimeSpan(Conversions.ToInteger(parts[0]), Conversions.ToInteger(parts[1]), Conversions.ToInteger(parts[2]));
                        double Intervall = GetSafe.ToDbl(zeiten.Rows[i]["Intervall"]);
                        // Minutes are rounded up, then rounded up to a multiple of the interval.
                        // 01:07:30 gives 67.5, then 68 minutes; with interval 15 that is
                        // ceil(68/15)=5, so 75 minutes or 01:15:00. With interval 1 it stays 68
                        // minutes.
                        zeit = TimeSpan.FromMinutes(Math.Ceiling(Math.Ceiling(zeit.TotalMinutes) / Intervall) * Intervall);
                        // Totals are keyed by the start date only, so an entry crossing midnight
                        // counts fully on the day it began.
                        if (zeitenPerDay.ContainsKey(datum_von.Date))
                        {
                            zeitenPerDay[datum_von.Date] = zeitenPerDay[datum_von.Date].Add(zeit);
                        }
                        else
                        {
                            zeitenPerDay.Add(datum_von.Date, zeit);
                        }
                    }
                }
                foreach (var item in zeitenPerDay)
                {
                    // Each day becomes a line with the short date, " - " and the rounded TimeSpan,
                    // for example 01:15:00.
                    zeitenl += $"{item.Key.ToShortDateString()} - {item.Value}{Environment.NewLine}";
                }
                
                try
                {
                    rtbVorlagenDoc.ReplaceAll("[ZEITLISTE]", zeitenl, SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[TicketStartDatum]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // Uses the date of the earliest time entry of the ticket, or an empty string when
                // the ticket has no entries.
                DataTable zeiten = dbTicket.SQLausführen("select * from ticket_zeiten where Ticket_ID = " + dt_ticket.Rows[0]["ID"].ToString() + " order by Datum_von", false);
                string zeitenl = "";
                if (zeiten.Rows.Count > 0)
                {
                    zeitenl = Conversions.ToDate(zeiten.Rows[0]["Datum_von"]).ToShortDateString();
                }
                try
                {
                    rtbVorlagenDoc.ReplaceAll("[TicketStartDatum]", zeitenl, SearchOptions.None);
                }
                catch
                {
                }
            }


            myRanges = rtbVorlagenDoc.FindAll("[FORTSCHRITT]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                try
                {
                    // Inserts the sub-ticket's raw Status column value.
                    rtbVorlagenDoc.ReplaceAll("[FORTSCHRITT]", dt.Rows[0]["Status"].ToString(), SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[STATUS]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                try
                {
                    // The status name is looked up from the parent ticket's Status_ID. If that ID
                    // is null or has no status row, [STATUS] stays in the text.
                    if (!(dt_ticket.Rows[0]["Status_ID"] is DBNull))
                    {
                        int status = Conversions.ToInteger(dt_ticket.Rows[0]["Status_ID"]);
                        DataTable statusn = dbTicket.SQLausführen("Select Bezeichnung from Ticket_Status where ID =" + status.ToString(), false);
                        if (statusn.Rows.Count > 0)
                        {
                            rtbVorlagenDoc.ReplaceAll("[STATUS]", statusn.Rows[0][0].ToString(), SearchOptions.None);
                        }
                    }
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[TERMIN]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                try
                {
                    // Uses the Erinnerung value's ToString, so a date appears in the current
                    // culture's format and a null value becomes "".
                    rtbVorlagenDoc.ReplaceAll("[TERMIN]", dt.Rows[0]["Erinnerung"].ToString(), SearchOptions.None);
                }
                catch
                {
                }
            }
            myRanges = rtbVorlagenDoc.FindAll("[TicketGUID]", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // The GUID is prefixed with "TicketGUID:". This step has no try block, so an
                // exception here leaves buildMailBody.
                string guid = GetSafe.ToStr(dt_ticket.Rows[0]["GUID"]);
                guid = "TicketGUID:" + guid;
                rtbVorlagenDoc.ReplaceAll("[TicketGUID]", guid, SearchOptions.None);
            }


            // Ansprechpartner Daten
            myRanges = rtbVorlagenDoc.FindAll("[AP_", SearchOptions.None);
            if (myRanges.Length > 0)
            {
                // The "[AP_" prefix check avoids the contact query when no contact field is used.
                // The left join still returns the sub-ticket row when no contact is linked. Only
                // the four fields below are filled; other [AP_...] texts remain.
                DataTable dtapmail = dbTicket.SQLausführen("Select ap.* from tickets ts left outer Join Ansprechpartner ap on ts.ansprechpartner = ap.ID Where ts.ID=" + unterticket.ToString(), false);
                if (rtbVorlagenDoc.FindAll("[AP_Anrede]", SearchOptions.None).Length > 0)
                {
                    var value = GetSafe.ToStr(dtapmail.Rows[0]["Anrede"]);
                    rtbVorlagenDoc.ReplaceAll("[AP_Anrede]", value, SearchOptions.None);
                }
                if (rtbVorlagenDoc.FindAll("[AP_Vorname]", SearchOptions.None).Length > 0)
                {
                    var value = GetSafe.ToStr(dtapmail.Rows[0]["Vorname"]);
                    rtbVorlagenDoc.ReplaceAll("[AP_Vorname]", value, SearchOptions.None);
                }
                if (rtbVorlagenDoc.FindAll("[AP_Name]", SearchOptions.None).Length > 0)
                {
                    var value = GetSafe.ToStr(dtapmail.Rows[0]["Name"]);
                    rtbVorlagenDoc.ReplaceAll("[AP_Name]", value, SearchOptions.None);
                }
                if (rtbVorlagenDoc.FindAll("[AP_Abteilung]", SearchOptions.None).Length > 0)
                {
                    var value = GetSafe.ToStr(dtapmail.Rows[0]["Abteilung"]);
                    rtbVorlagenDoc.ReplaceAll("[AP_Abteilung]", value, SearchOptions.None);
                }
            }

            // The plain-text form serves the mail subject. The HTML form is cleaned through
            // RTF2HTML before it is returned.
            if (as_txt)
            {
                return rtbPlatzhalter.Text;
            }
            else
            {
                return new RTF2HTML().GetCleanHTML(rtbPlatzhalter);
            }
        }

        /// <summary>
        /// Sums the rounded durations. For art "ticket" it uses all entries of a parent ticket
        /// (Ticket_ID); for any other value it uses only one sub-ticket (Tickets_ID). Rows with
        /// null Dauer are skipped.
        /// </summary>
        private TimeSpan get_gesamtzeit(string id, string art)
        {
            var dbTicket = db.Ticket;
            try
            {
                DataTable dt;
                if (art == "ticket")
                {
                    dt = dbTicket.SQLausführen("select tz.Dauer,COALESCE(tz.CustomInterval,ta.Intervall,1) as Intervall from ticket_zeiten tz Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID left Outer Join Ticket_Art ta on ta.ID = ts.Typ where tz.Ticket_ID = " + id, false);
                }
                else
                {
                    dt = dbTicket.SQLausführen("select tz.Dauer,COALESCE(tz.CustomInterval,ta.Intervall,1) as Intervall from ticket_zeiten tz Left Outer Join Tickets ts on tz.Tickets_ID = ts.ID left Outer Join Ticket_Art ta on ta.ID = ts.Typ where tz.Tickets_ID = " + id, false);
                }

                TimeSpan gesamt;
                gesamt = new TimeSpan();
                for (int i = 0, loopTo = dt.Rows.Count - 1; i <= loopTo; i++)
                {
                    if (!(dt.Rows[i][0] is DBNull))
                    {
                        string str = dt.Rows[i][0].ToString();
                        if (str.Contains("."))
                        {
                            str = str.Split(".".ToCharArray())[0];
                        }
                        string[] parts = str.Split(":".ToCharArray());
                        TimeSpan zeit = new TimeSpan(Conversions.ToInteger(parts[0]), Conversions.ToInteger(parts[1]), Conversions.ToInteger(parts[2]));
                        double Intervall = GetSafe.ToDbl(dt.Rows[i]["Intervall"]);
                        // This uses the same rounding as [ZEITLISTE]: entries of 00:10:00 and
                        // 00:20:20 with interval 15 give 15 plus 30 minutes, a total of 00:45:00.
                        zeit = TimeSpan.FromMinutes(Math.Ceiling(Math.Ceiling(zeit.TotalMinutes) / Intervall) * Intervall);
                        gesamt = gesamt.Add(zeit);
                    }
                }
                return gesamt;
            }
            catch (Exception)
            {
            }
            // Any exception, such as a Dauer that does not parse, discards the partial sum. The
            // whole result is then zero.
            return new TimeSpan();
        }

        /// <summary>
        /// The template row must exist because Rows[0] is read directly. A null body becomes an
        /// empty template, which GetEMailAnswere replaces with its default text.
        /// </summary>
        public string GetNewMail(int TemplateID, string MitarbeiterName)
        {
            var dbTicket = db.Ticket;
            // Template laden
            DataTable dt = dbTicket.SQLausführen("Select * from Mail_Vorlagen where ID=" + TemplateID.ToString(), false);
            string HMTLTemplate = "";
            if (!(dt.Rows[0]["InhaltHTML"] is DBNull))
            {
                HMTLTemplate = dt.Rows[0]["InhaltHTML"].ToString();
            }
            return GetEMailAnswere(HMTLTemplate, "", MitarbeiterName);
        }

        /// <summary>
        /// Resolves the template by ID and passes the message on unchanged as the HTML message of
        /// the string overload.
        /// </summary>
        public string GetEMailAnswere(int TemplateID, string rtfNachricht, string MitarbeiterName)
        {
            var dbTicket = db.Ticket;
            // Template laden
            DataTable dt = dbTicket.SQLausführen("Select * from Mail_Vorlagen where ID=" + TemplateID.ToString(), false);
            string HMTLTemplate = "";
            if (!(dt.Rows[0]["InhaltHTML"] is DBNull))
            {
                HMTLTemplate = dt.Rows[0]["InhaltHTML"].ToString();
            }
            return GetEMailAnswere(HMTLTemplate, rtfNachricht, MitarbeiterName);
        }

        /// <summary>
        /// Works without ticket data. It inserts the message at the first [Problem_Beschreibung],
        /// replaces every [Mitarbeiter_Name], and removes the first [Mitarbeiter_Antwort]. The
        /// document's HtmlText is returned directly, without the RTF2HTML cleaning used by
        /// buildMailBody.
        /// </summary>
        public string GetEMailAnswere(string Template, string HTMLNachricht, string MitarbeiterName)
        {
            try
            {
                RichEditDocumentServer rtbVorlage = new RichEditDocumentServer();

                if (String.IsNullOrEmpty(Template))
                {
                    // An empty template is replaced by a default layout with the answer spot above
                    // the original message. It is loaded as plain text so the line breaks become
                    // paragraphs.
                    Template = "[Mitarbeiter_Antwort]\r\n\r\nUrsprüngliche Nachricht:\r\n[Problem_Beschreibung]";
                    rtbVorlage.Text = Template;
                }
                else
                {
                    rtbVorlage.HtmlText = Template;
                }
                Document rtbVorlagenDoc = rtbVorlage.Document;
                // Jetzige Nachricht wird an die Stelle [Problem_Beschreibung] geschrieben
                DocumentRange[] myRanges = rtbVorlagenDoc.FindAll("[Problem_Beschreibung]", SearchOptions.None);
                if (myRanges.Length > 0)
                {
                    rtbVorlagenDoc.Delete(myRanges[0]);
                    rtbVorlagenDoc.InsertHtmlText(myRanges[0].Start, HTMLNachricht);
                }
                // Mitarbeiter Name
                rtbVorlage.Document.ReplaceAll("[Mitarbeiter_Name]", MitarbeiterName, SearchOptions.None);
                myRanges = rtbVorlagenDoc.FindAll("[Mitarbeiter_Antwort]", SearchOptions.None);
                if (myRanges.Length > 0)
                {
                    rtbVorlagenDoc.Delete(myRanges[0]);
                    // After the placeholder is deleted, the caret is moved to where it stood.
                    rtbVorlagenDoc.CaretPosition = myRanges[0].Start;
                }
                return rtbVorlagenDoc.HtmlText;
            }
            catch (Exception ex)
            {
                // On failure the exception message is returned in place of HTML, so callers
                // receive a string in both cases.
                return ex.Message;
            }
        }
    }
}
