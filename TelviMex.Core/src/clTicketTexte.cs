/*
 * Saves, loads and assembles the text entries of a ticket. cl_TicketTexteDatenbank inserts or
 * updates one entry in TicketTexteHTML and turns zero fields into NULL or leaves them out.
 * cl_TicketTexteFunktionen reads a ticket's TicketTexteHTML entries newest first and joins them
 * into one HTML history through a DevExpress RichEditDocumentServer; it can also empty the text
 * columns of the tickets row. cl_TicketTexteLaden fills a fixed display table from TicketTexte.
 * When an unfiltered load finds nothing, it first copies the ticket's old Ticket and Bemerkung
 * fields and its chat messages in through EintragSpeichern, then queries again. Exceptions are
 * logged with SYRINEXLog and answered with 0 or null.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data;
using System.Data.SqlClient; 
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using TelviMex.Core;

namespace TelviMex.Core
{
    public class cl_TicketTexteDatenbank
    {

        /// <summary>
        /// An ID of 0 means insert and any other ID means update. The result is the new ID (first
        /// result cell, or 0 if none) for an insert, the given ID for an update, and 0 after an
        /// exception. If db2 is given it is used in place of db.Ticket.
        /// </summary>
        public int EintragSpeichern(stru_TicketText tt, datenbank db2 = null)
        {
            try
            {
                string strSQL;
                if (tt.ID == 0)
                {
                    // TicketID, TicketsID, Uebernommen and Taetigkeit appear only in the insert,
                    // so an update never changes them.
                    strSQL = "Insert Into TicketTexteHTML (TicketID, TicketsID, Mitarbeiter,Datum,PlainText,HTMLText,Uebernommen,VonAdresse,Von,Anhang,Mail,Art,Taetigkeit,MailID) VALUES (@TicketID, @TicketsID, @Mitarbeiter,@Datum,@PlainText,@HTMLText,@Uebernommen,@VonAdresse,@Von,@Anhang,@Mail,@Art,@Taetigkeit,@MailID)";
                }
                else
                {
                    strSQL = "Update TicketTexteHTML Set Datum=@Datum,PlainText=@PlainText,HTMLText=@HTMLText,Mitarbeiter=@Mitarbeiter,VonAdresse=@VonAdresse,Von=@Von,Anhang=@Anhang,Mail=@Mail,Art=@Art,MailID=@MailID where ID=" + tt.ID.ToString();
                }


                var Parameter = new System.Collections.Generic.List<SqlParameter>();
                Parameter.Add(new SqlParameter { ParameterName = "@Mitarbeiter", Value = tt.Mitarbeiter });
                Parameter.Add(new SqlParameter { ParameterName = "@Datum", Value = tt.Datum });
                Parameter.Add(new SqlParameter { ParameterName = "@PlainText", Value = tt.PlainText });
                Parameter.Add(new SqlParameter { ParameterName = "@HTMLText", Value = tt.HTMLText });
                Parameter.Add(new SqlParameter { ParameterName = "@VonAdresse", Value = tt.VonAdresse });
                Parameter.Add(new SqlParameter { ParameterName = "@Von", Value = tt.Von_Header });
                // A Taetigkeit of 0 is stored as NULL.
                if (tt.Taetigkeit == 0)
                {
                    Parameter.Add(new SqlParameter { ParameterName = "@Taetigkeit", Value = DBNull.Value });
                }
                else
                {
                    Parameter.Add(new SqlParameter { ParameterName = "@Taetigkeit", Value = tt.Taetigkeit });
                }


                // Art 0 counts as unset and is stored as Normal.
                if ((int)tt.Art == 0)
                {
                    tt.Art = TicketTextArt.Normal;
                }

                Parameter.Add(new SqlParameter { ParameterName = "@Art", Value = (int)tt.Art });
                // Only an insert binds TicketID, TicketsID and Uebernommen. A TicketID of 0 stores
                // both ticket columns as NULL, even when TicketsID is set.
                if (tt.ID == 0)
                {
                    if (tt.TicketID == 0)
                    {
                        Parameter.Add(new SqlParameter { ParameterName = "@TicketID", Value = DBNull.Value });
                        Parameter.Add(new SqlParameter { ParameterName = "@TicketsID", Value = DBNull.Value });
                    }
                    else
                    {
                        Parameter.Add(new SqlParameter { ParameterName = "@TicketID", Value = tt.TicketID });
                        Parameter.Add(new SqlParameter { ParameterName = "@TicketsID", Value = tt.TicketsID });
                    }
                    Parameter.Add(new SqlParameter { ParameterName = "@Uebernommen", Value = tt.Uebernommen });
                }

                // With no attachment, an insert stores Anhang as NULL and keeps Mail. An update
                // instead removes both assignments from the SQL, so the stored Anhang and Mail
                // stay as they are.
                if (tt.AnhangID == 0)
                {
                    if (tt.ID == 0)
                    {
                        Parameter.Add(new SqlParameter { ParameterName = "@Anhang", Value = DBNull.Value });
                        Parameter.Add(new SqlParameter { ParameterName = "@Mail", Value = tt.Mail });
                    }
                    else
                    {
                        // The search text must match the update statement exactly; if the spacing
                        // there changes, @Anhang and @Mail stay in the SQL without values.
                        strSQL = strSQL.Replace("Anhang=@Anhang,Mail=@Mail,", "");
                    }
                }
                else
                {
                    Parameter.Add(new SqlParameter { ParameterName = "@Anhang", Value = tt.AnhangID });
                    Parameter.Add(new SqlParameter { ParameterName = "@Mail", Value = tt.Mail });
                }

                // A MailID of 0 is stored as NULL.
                if (tt.MailID == 0)
                {
                    Parameter.Add(new SqlParameter { ParameterName = "@MailID", Value = DBNull.Value });
                }
                else
                {
                    Parameter.Add(new SqlParameter { ParameterName = "@MailID", Value = tt.MailID });
                }

                DataTable result;
                // The migration helpers pass their own connection here, so each entry is written
                // through the same connection they read from.
                if (!ReferenceEquals(db2, null))
                {
                    result = db2.SQLausführen(strSQL, Parameter.ToArray());
                }
                else
                {
                    result = db.Ticket.SQLausführen(strSQL, Parameter.ToArray());
                }

                if (tt.ID == 0)
                {
                    if (result.Rows.Count > 0)
                        return Conversions.ToInteger(result.Rows[0][0]);
                    else
                        return 0;
                }
                else
                    return tt.ID;
            }
            catch (Exception ex)
            {
                // After logging, control falls through to return 0, so 0 also means the save
                // failed.
                SYRINEXLog.Write(ex, this);
            }

            return 0;
        }
    }

    public class cl_TicketTexteFunktionen
    {
        /// <summary>
        /// Builds the HTML history of one TicketsID; the entry whose ID equals TextIDRausLassen is
        /// skipped.
        /// </summary>
        public string AllesNeuAufBauen(int TicketsID,
            bool AllesZurückgeben = false,
            bool ImmerMitHeader = false,
            bool OhneEigeneEmails = false,
            string GruppeInHeader = "",
            bool ProblemZuruckGeben = false,
            int TextIDRausLassen = 0)
        {
            // Deleted entries are left out, and the newest entries come first.
            var strSQL = "Select Von,HTMLText,VonAdresse,Mail,Art,PlainText,Datum,ID from TicketTexteHTML where (Geloescht <> 1 or Geloescht Is Null) and TicketsID=" + TicketsID.ToString() + " order by Datum desc";
            var dt = db.Ticket.SQLausführen(strSQL, false);
            bool Abgeschnitten = false;

            var Verlauf = new DevExpress.XtraRichEdit.RichEditDocumentServer();
            var FirstText = true;
            foreach (DataRow dr in dt.Rows)
            {
                if (GetSafe.ToInt(dr["ID"]) == TextIDRausLassen)
                    continue;
                var Text = GetSafe.ToStr(dr["HTMLText"]);
                var plainText = "";
                if (dr["PlainText"] != DBNull.Value)
                    plainText = dr["PlainText"].ToString();
                // An entry with only plain text gets its HTML from a temporary document server.
                if (String.IsNullOrEmpty(Text) & !String.IsNullOrEmpty(plainText))
                {
                    using (var doc = new DevExpress.XtraRichEdit.RichEditDocumentServer())
                    {
                        doc.Text = plainText;
                        Text = doc.HtmlText;
                    }
                }

                bool ishtml = false;

                {
                    var withBlock = dr;

                    // A NULL Art counts as 0, so such entries always pass the Art check below.
                    var intArt = 0;
                    if (withBlock["Art"] != DBNull.Value)
                        intArt = Conversions.ToInteger(withBlock["Art"]);
                    //Nur recht oder links, außer ich sag es
                    if (intArt > 3 & !AllesZurückgeben) continue;
                    if (intArt > 3 & OhneEigeneEmails)
                        continue;
                    // ishtml is VonAdresse read as a boolean, so any nonzero value makes it true.
                    if (withBlock["VonAdresse"] == DBNull.Value)
                        ishtml = false;
                    else
                        ishtml = Conversions.ToBoolean(withBlock["VonAdresse"]);

                    // With OhneEigeneEmails, entries that are not from an address and have Mail
                    // set are skipped.
                    if ((!ishtml & withBlock["Mail"] != DBNull.Value & OhneEigeneEmails) && Conversions.ToBoolean(withBlock["Mail"]))
                        continue;
                    var mail = GetSafe.ToBool(withBlock["Mail"]);
                    // Since & binds tighter than |, this reads (!ishtml & !Abgeschnitten) |
                    // OhneEigeneEmails. Own entries therefore take this branch until the first
                    // address entry appears, and with OhneEigeneEmails every entry takes it.
                    if ((!ishtml & !Abgeschnitten | OhneEigeneEmails))
                    {
                        // The first text taken is added without separator or header, unless
                        // ImmerMitHeader is set.
                        if (FirstText & !ImmerMitHeader)
                        {
                            Verlauf.Document.AppendHtmlText(Text);
                            FirstText = false;
                        }
                        else
                        {
                            // Each later text follows a blank line and a header: group and date
                            // for own entries when GruppeInHeader is set, otherwise the Von line.
                            Verlauf.Document.AppendText(Environment.NewLine + Environment.NewLine);
                            if ((!ishtml & !string.IsNullOrEmpty(GruppeInHeader)))
                            {
                                Verlauf.Document.AppendHtmlText($"<u>{GruppeInHeader} / {GetSafe.ToDate(dr["Datum"]).ToString()}:</u>");
                                Verlauf.Document.AppendText(Environment.NewLine);
                            }
                            else if (!(dr["Von"] == DBNull.Value))
                            {
                                Verlauf.Document.AppendHtmlText("<u>" + dr["Von"].ToString() + ":</u>");
                                Verlauf.Document.AppendText(Environment.NewLine);
                            }
                            Verlauf.Document.AppendHtmlText(Text);
                        }
                        // Entries come newest first, so stopping at a mail leaves out everything
                        // older.
                        if (mail)
                            break;
                    }
                    else
                    {

                        // Once set, Abgeschnitten sends every following entry here as well (unless
                        // OhneEigeneEmails), and those texts are added with no header or
                        // separator.
                        Abgeschnitten = true;
                        Verlauf.Document.AppendHtmlText(Text);
                        // ProblemZuruckGeben stops at the first mail entry handled in this branch.
                        if (ProblemZuruckGeben && mail)
                            break;
                        // Without AllesZurückgeben, a mail that is not from an address also ends
                        // the history.
                        if (!ishtml & !AllesZurückgeben)
                        {
                            if (mail)
                                break;
                        }
                    }
                }
            }

            // Unless everything or the problem is requested, the old text columns of the tickets
            // row are set to empty strings after the history is built.
            if (!AllesZurückgeben & !ProblemZuruckGeben)
            {
                var Parameter = new System.Collections.Generic.List<SqlParameter>();
                Parameter.Add(new SqlParameter { ParameterName = "Ticket", Value = "" });
                Parameter.Add(new SqlParameter { ParameterName = "Tickettext", Value = "" });
                Parameter.Add(new SqlParameter { ParameterName = "Bemerkung", Value = "" });
                Parameter.Add(new SqlParameter { ParameterName = "Bemerkungtext", Value = "" });
                db.Ticket.SQLausführen("Update tickets SET Ticket=@Ticket, Ticket_text=@Tickettext, Bemerkung=@Bemerkung, Bemerkung_text=@Bemerkungtext where ID=" + TicketsID.ToString(), Parameter.ToArray());
            }

            return Verlauf.HtmlText;
        }
    }

    public class cl_TicketTexteLaden
    {
        /// <summary>
        /// Shared by both migration helpers to write the copied entries.
        /// </summary>
        cl_TicketTexteDatenbank cl_ttDB = new cl_TicketTexteDatenbank();

        /// <summary>
        /// The column order must match the object array added in GetTicketTexte: rtfText,
        /// Bearbeiter (gets the header), ID, VonWem (gets VonAdresse), Von (the logo number), Mail,
        /// Anhang, Datum.
        /// </summary>
        private static DataTable GetDt()
        {
            DataTable dt = new DataTable();
            {
                dt.Columns.AddRange(new DataColumn[] { new DataColumn("rtfText"), new DataColumn("Bearbeiter"), new DataColumn("ID"), new DataColumn("VonWem"), new DataColumn("Von", typeof(int)), new DataColumn("Mail"), new DataColumn("Anhang"), new DataColumn("Datum", typeof(DateTime)) });
            }

            return dt;
        }

        /// <summary>
        /// Returns the display table for TicketsID, or null after an exception; TicketID is used
        /// only when old texts are copied in.
        /// </summary>
        public DataTable GetTicketTexte(int TicketID, int TicketsID, string dbArt, string dbConnstr, int Taetigkeit = 0, TextFilter Filter = TextFilter.Keiner)
        {
            try
            {
                int nTID = TicketID;
                int nTSID = TicketsID;

                var dt = GetDt();
                var strSQL_Filter = "";
                // A Taetigkeit above 0 limits the result to that activity.
                if (Taetigkeit > 0)
                {
                    strSQL_Filter = " and Taetigkeit=" + Taetigkeit.ToString();
                }

                // Filter
                switch (Filter)
                {
                    // EigeneEinträge keeps VonAdresse 0, Emails keeps Mail 1, Notizen keeps Art 4
                    // and VonAdresse keeps VonAdresse above 0; Keiner adds no condition.
                    case TextFilter.EigeneEinträge:
                        {
                            strSQL_Filter += " and tt.VonAdresse = 0";
                            break;
                        }

                    case TextFilter.Emails:
                        {
                            strSQL_Filter += " and tt.Mail = 1";
                            break;
                        }

                    case TextFilter.Notizen:
                        {
                            strSQL_Filter += " and tt.Art = 4";
                            break;
                        }

                    case TextFilter.VonAdresse:
                        {
                            strSQL_Filter += " and tt.VonAdresse > 0";
                            break;
                        }

                    case TextFilter.Keiner:
                        {
                            break;
                        }
                }

                // The condition starts with "and" because the base query already has a WHERE
                // clause for deleted entries.
                string strWhere = "and tt.TicketsID = " + nTSID.ToString() + strSQL_Filter;
                string strSQL = "Select tt.*, m.Vorname, m.Name from TicketTexte tt left outer Join mitarbeiter m on tt.Mitarbeiter = m.ID where (tt.Geloescht is null or tt.Geloescht = 0) " + strWhere + " order by tt.Datum DESC";
                var rs = db.Ticket.SQLausführen(strSQL, false);
                // Only an unfiltered load with no rows starts the migration, so an empty filtered
                // result never copies old data. The query then runs again to pick up the new rows.
                if (Taetigkeit == 0 & Filter == TextFilter.Keiner && rs.Rows.Count == 0)
                {
                    AlteTicketTexteUebernehmen(db.Ticket, nTID, nTSID);
                    AlteChatNachrichtenUebernehmen(db.Ticket, nTID, nTSID);

                    // Ergebnis mit den neuen Texten zurückbekommen
                    rs = db.Ticket.SQLausführen(strSQL, false);
                }

                for (int cnt = 0, loopTo = rs.Rows.Count - 1; cnt <= loopTo; cnt++)
                {
                    string rtfText = "";
                    string plainText = "";
                    DateTime Zeit;
                    Zeit = default(DateTime);
                    string Benutzer = "";
                    int Logo = 0;
                    int nVonAdresse = 0;
                    int nArt = 0;
                    if (rs.Rows[cnt]["VonAdresse"] != DBNull.Value)
                        nVonAdresse = Conversions.ToInteger(rs.Rows[cnt]["VonAdresse"]);
                    if (rs.Rows[cnt]["RtfText"] != DBNull.Value)
                        rtfText = rs.Rows[cnt]["RtfText"].ToString();
                    if (rs.Rows[cnt]["PlainText"] != DBNull.Value)
                        plainText = rs.Rows[cnt]["PlainText"].ToString();
                    if (rs.Rows[cnt]["Datum"] != DBNull.Value)
                        Zeit = Conversions.ToDate(rs.Rows[cnt]["Datum"].ToString());
                    if (rs.Rows[cnt]["Vorname"] != DBNull.Value)
                        Benutzer = rs.Rows[cnt]["Vorname"].ToString();
                    if (rs.Rows[cnt]["Name"] != DBNull.Value)
                        Benutzer = Benutzer + " " + rs.Rows[cnt]["Name"].ToString();
                    if (rs.Rows[cnt]["Art"] != DBNull.Value)
                        nArt = Conversions.ToInteger(rs.Rows[cnt]["Art"]);
                    // Art
                    // 0 = Eingehende Mail
                    // 1 = Normaler Text
                    // 2 = CodeSnipet
                    // 3 = Feedback
                    // 4 = Notizen
                    // 5 = Anderer Text

                    string Header = "";
                    if (rs.Rows[cnt]["Von"] != DBNull.Value)
                        Header = rs.Rows[cnt]["Von"].ToString();
                    // Without a Von value, the header becomes "Benutzer - Zeit"; Zeit stays
                    // DateTime's default when Datum is NULL.
                    if (string.IsNullOrEmpty(Header))
                    {
                        Header = string.Format("{0} - {1}", Benutzer, Zeit);
                    }

                    // When there is no RTF, the plain text is shown instead.
                    if (string.IsNullOrEmpty(rtfText) & (plainText != ""))
                        rtfText = plainText;

                    // Wenn nVonAdresse = 0 ist, kommt es von mir.
                    if (nVonAdresse == 0)
                        Logo = 0;
                    else
                        Logo = 1;

                    // Logo is 0 for own entries, 1 for address entries and 3 for notes (Art 4).
                    // Mail below sets it to 2, so an Art 4 entry with Mail set ends up as 2.
                    if (nArt > 3 && nArt == 4)
                        Logo = 3;

                    // EMail Eintrag kommt immer am linken [Log 2]
                    bool isMail = false;
                    if (rs.Rows[cnt]["Mail"] != DBNull.Value)
                    {
                        isMail = Conversions.ToBoolean(rs.Rows[cnt]["Mail"]);
                        if (isMail)
                        {
                            Logo = 2;
                        }
                    }

                    int nAnhang = 0;
                    if (rs.Rows[cnt]["Anhang"] != DBNull.Value)
                        nAnhang = Conversions.ToInteger(rs.Rows[cnt]["Anhang"]);
                    // Values are placed by position into the columns made in GetDt.
                    dt.Rows.Add(new object[] { rtfText, Header, Conversions.ToInteger(rs.Rows[cnt]["ID"]), nVonAdresse, Logo, isMail, nAnhang, Zeit });
                }

                return dt;
            }
            catch (Exception ex)
            {
                SYRINEXLog.Write(ex, this);
            }

            return null;
        }

        /// <summary>
        /// Turns the Ticket field of a tickets row into an address entry (VonAdresse 1) and its
        /// Bemerkung field into an own entry (VonAdresse 0), both marked Uebernommen.
        /// </summary>
        private void AlteTicketTexteUebernehmen(datenbank db_bgw, int tID, int tsID)
        {
            // The company comes from ts.Adresse, or, when that is NULL, from the Adresse of the
            // ticket row with ID ts.TICKETID.
            var dt = db_bgw.SQLausführen("Select ts.Bemerkung,ts.Bemerkung_Text,ts.Ticket,ts.Ticket_Text,ts.LastUpdate,ad.Firma1,mb.Vorname, mb.Name,ts.Bearbeiter,(Select Bezeichnung from Ticket_Art where ID=ts.Kontaktart) as Bez_Kontaktart " + " from tickets ts left outer join adressen ad ON ad.ID = CASE WHEN ts.Adresse is null Then (Select Adresse from ticket where ID = ts.TICKETID) ELSE ts.Adresse end" + " left outer join mitarbeiter mb on ts.Bearbeiter = mb.ID " + " where ts.ID = " + tsID.ToString(), false);

            if (dt.Rows.Count > 0)
            {
                {
                    // Ticket
                    if (dt.Rows[0]["Ticket"] != DBNull.Value)
                    {
                        // The plain text comes from Ticket_Text; when that is empty, it is taken
                        // from the document server's text of the Ticket RTF.
                        string rtfText = dt.Rows[0]["Ticket"].ToString();
                        string plainText = "";
                        if (dt.Rows[0]["Ticket_Text"] != DBNull.Value)
                            plainText = dt.Rows[0]["Ticket_Text"].ToString();

                        // Wenn plainText leer ist, RTF aufbrennen.
                        if (string.IsNullOrEmpty(plainText))
                            using (var doc = new RichEditDocumentServer() { RtfText = rtfText })
                                plainText = doc.Text;

                        if (!string.IsNullOrEmpty(plainText))
                        {
                            var tt = new stru_TicketText();
                            // A missing LastUpdate is set to now, but only in the loaded table, so
                            // the date reads below have a value.
                            if (dt.Rows[0]["LastUpdate"] == DBNull.Value)
                                dt.Rows[0]["LastUpdate"] = DateTime.Now;
                            tt.Mitarbeiter = GetSafe.ToInt(dt.Rows[0]["Bearbeiter"]);
                            // Dating this entry 10 seconds before LastUpdate places it before the
                            // Bemerkung entry. For example, LastUpdate 12:00:00 gives 11:59:50
                            // here, while the Bemerkung entry gets 12:00:00.
                            tt.Datum = Conversions.ToDate(dt.Rows[0]["LastUpdate"]).AddSeconds(-10d);
                            tt.PlainText = plainText;
                            tt.VonAdresse = 1;


                            // The header is "company / date", or only the date when there is no
                            // company.
                            if (dt.Rows[0]["Firma1"] == DBNull.Value)
                                tt.Von_Header = dt.Rows[0]["LastUpdate"].ToString();
                            else
                                tt.Von_Header = string.Format("{0} / {1}", dt.Rows[0]["Firma1"], Conversions.ToDate(dt.Rows[0]["LastUpdate"]));
                            tt.TicketID = tID;
                            tt.TicketsID = tsID;
                            tt.Uebernommen = 1;
                            // If the ticket has an attachment named 'Problem', its ID becomes the
                            // entry's attachment and the entry is marked as mail; the cast needs
                            // the ID column to hold an int.
                            var attdt = db_bgw.SQLausführen("Select ID from Ticket_Anhaenge where Bezeichnung='Problem' and Tickets_ID=" + tsID.ToString(), false);
                            if (attdt.Rows.Count > 0)
                            {
                                if (attdt.Rows[0]["ID"] != DBNull.Value)
                                {
                                    tt.AnhangID = (int)attdt.Rows[0]["ID"];
                                    tt.Mail = true;
                                }
                            }

                            cl_ttDB.EintragSpeichern(tt, db_bgw);
                        }
                    }
                }


                // Bemerkung
                if (!(dt.Rows[0]["Bemerkung"] == DBNull.Value))
                    if (!(dt.Rows[0]["Bemerkung_Text"] == DBNull.Value))
                    {
                        string plainText = dt.Rows[0]["Bemerkung_Text"].ToString();

                        // Verfasser
                        if (!string.IsNullOrEmpty(plainText))
                        {
                            // First and last name are joined with a space only when both are
                            // present.
                            string Verfasser = "";
                            if (dt.Rows[0]["Vorname"] != DBNull.Value)
                                Verfasser = dt.Rows[0]["Vorname"].ToString();
                            if (dt.Rows[0]["Name"] != DBNull.Value)
                            {
                                if (!string.IsNullOrEmpty(Verfasser))
                                    Verfasser += " ";
                                Verfasser += dt.Rows[0]["Name"].ToString();
                            }
                            var tt = new stru_TicketText() { Mitarbeiter = GetSafe.ToInt(dt.Rows[0]["Bearbeiter"]), Datum = Conversions.ToDate(dt.Rows[0]["LastUpdate"]), PlainText = plainText, VonAdresse = 0, Von_Header = string.Format("{0} / {1}", Verfasser, Conversions.ToDate(dt.Rows[0]["LastUpdate"])) };
                            tt.TicketID = tID;
                            tt.TicketsID = tsID;
                            tt.Uebernommen = 1;
                            cl_ttDB.EintragSpeichern(tt, db_bgw);
                        }
                    }
            }
        }

        /// <summary>
        /// Copies the chat messages of a ticket that are not yet marked Uebernommen into internal
        /// text entries.
        /// </summary>
        private void AlteChatNachrichtenUebernehmen(datenbank db_bgw, int tID, int tsID)
        {
            // For db art "my" the name is built with Concat instead of the + operator.
            string Verfasser = "mb.Vorname + ' ' + mb.Name";
            if (db_bgw.art == "my")
                Verfasser = "Concat(mb.Vorname, ' ', mb.Name)";

            var chatdt = db_bgw.SQLausführen($"Select c.*,(Select {Verfasser} from mitarbeiter mb where mb.ID = c.von_Mitarbeiter) as MitarbeiterName from Chat c where c.TicketsID = {tsID} and c.Uebernommen is Null", false);
            if (chatdt.Rows.Count > 0)
            {
                // Mit is declared outside the loop, so a row with a NULL von_Mitarbeiter keeps the
                // previous row's value.
                int Mit = 0;
                foreach (DataRow chatrow in chatdt.Rows)
                {
                    // A NULL chat date is replaced by the current time.
                    var Datum = DateTime.Now;
                    string rtfText = "";
                    string plainText = "";
                    string sMitarbeiter = "Unbekannt";

                    if (chatrow["von_Mitarbeiter"] != DBNull.Value)
                        Mit = Conversions.ToInteger(chatrow["von_Mitarbeiter"]);
                    if (chatrow["Datum"] != DBNull.Value)
                        Datum = Conversions.ToDate(chatrow["Datum"]);
                    if (chatrow["nachricht_rtf"] != DBNull.Value)
                        rtfText = chatrow["nachricht_rtf"].ToString();
                    if (chatrow["nachricht_txt"] != DBNull.Value)
                        plainText = chatrow["nachricht_txt"].ToString();
                    if (chatrow["MitarbeiterName"] != DBNull.Value)
                        sMitarbeiter = chatrow["MitarbeiterName"].ToString();

                    // Wenn rtf leer, dann Plain nehmen
                    if (string.IsNullOrEmpty(rtfText))
                        rtfText = plainText;
                    // Rows with neither RTF nor plain text are skipped; the saved entry stores
                    // only the plain text.
                    if (!(string.IsNullOrEmpty(rtfText) & string.IsNullOrEmpty(plainText)))
                    {
                        // Dann ab in die Datenbank damit.
                        var tt = new stru_TicketText() { Mitarbeiter = Mit, Datum = Datum, PlainText = plainText, VonAdresse = 0, Von_Header = string.Format("{0} / {1}", sMitarbeiter, Datum) };
                        tt.TicketID = tID;
                        tt.TicketsID = tsID;
                        tt.Uebernommen = 1;
                        // Chat messages are stored as Art Intern.
                        tt.Art = TicketTextArt.Intern;
                        cl_ttDB.EintragSpeichern(tt, db_bgw);
                        // This marks every pending chat row of the ticket, but the loop goes on
                        // over the rows already loaded, so the remaining messages are still saved.
                        db_bgw.SQLausführen($"Update Chat set Uebernommen=1 where TicketsID = {tsID} and Uebernommen is Null", false);
                    }
                }
            }
        }
    }
}
