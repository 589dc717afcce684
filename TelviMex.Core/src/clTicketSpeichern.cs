/*
 * Saves a ticket and its sub-tickets through the db.Ticket helper, then writes assignments, log
 * entries, texts and attachment records for each sub-ticket. TicketSpeichern loads or creates the
 * ticket row, fills it, saves it and reads back the generated ID before touching any sub-ticket,
 * because every child row references that ID. Each sub-ticket then follows the same
 * load-or-create, fill, save and read-ID sequence before its dependent rows are inserted.
 * SaveAttachments writes file bytes under a per-ticket folder, and IstImOrdner keeps each resolved
 * file path inside that folder.
 */
using TelviMex.Basic;
using TelviMex.Basic.DTO.Settings;
using TelviMex.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace TelviMex.Core
{
    public class clTicketSpeichern
    {
        /// <summary>
        /// Returns the saved ticket's ID. It returns 0 when the ticket is null, when its row is not
        /// found, when any save fails, or when an exception is thrown. The passed object is updated
        /// in place with the new IDs of the ticket and its sub-tickets, and may also receive a
        /// default Datum and default sub-ticket addresses.
        /// </summary>
        public int TicketSpeichern(ref clTemplateTicket Ticket)
        {
            try
            {
                if (Ticket == null)
                    return 0;

                DataSet ds = new DataSet();
                string BefehlSQL = "";
                // The data set holds only these columns, so every column written into R below must
                // appear in this list.
                string Felder = "ID,Datum,LDatum,LastUpdate,Adresse,Mitarbeiter,Ersteller,Bezeichnung,Art,Sichtbar,Abgeschlossen,Status_ID";
                if (Ticket.ID == 0)
                {
                    // Querying ID=0 yields the table's column layout. The blank row then added
                    // becomes the new ticket row that the save writes.
                    BefehlSQL = string.Format("Select {0} from ticket where ID=0", Felder);
                    ds = db.Ticket.get_Dataset(BefehlSQL, ds, "Ticket");
                    ds.Tables[0].Rows.Add();
                }
                else
                {
                    // For an existing ticket, its row is loaded here. If no row has that ID, the
                    // check below returns 0 without writing anything.
                    BefehlSQL = string.Format("Select {0} from ticket where ID=" + Ticket.ID.ToString(), Felder);
                    ds = db.Ticket.get_Dataset(BefehlSQL, ds, "Ticket");
                }

                if (ds.Tables[0].Rows.Count == 0)
                    return 0;

                DataRow R = ds.Tables[0].Rows[0];
                // A Datum with zero ticks is the unset default, so the row keeps its loaded dates.
                // Otherwise, all three date columns receive the same value.
                if (Ticket.Datum.Ticks > 0)
                {
                    R["Datum"] = Ticket.Datum;
                    R["LDatum"] = Ticket.Datum;
                    R["LastUpdate"] = Ticket.Datum;
                }

                // Values of 0 or less leave the column as loaded, so an existing ticket keeps its
                // address and its last editor.
                if (Ticket.AdresseID > 0)
                    R["Adresse"] = Ticket.AdresseID;

                if (Ticket.LetzterBearbeiter > 0)
                    R["Mitarbeiter"] = Ticket.LetzterBearbeiter;

                // Ersteller, Bezeichnung and Art are written only when a ticket is created; later
                // saves never change them.
                if (Ticket.ID == 0 && Ticket.LetzterBearbeiter > 0)
                    R["Ersteller"] = Ticket.LetzterBearbeiter;

                if (Ticket.ID == 0 && !string.IsNullOrEmpty(Ticket.Bezeichnung))
                    R["Bezeichnung"] = db.Ticket.ClearText(Ticket.Bezeichnung);

                if (Ticket.ID == 0)
                    R["Art"] = 7;

                // Every save, including a save of an existing ticket, marks the ticket visible and
                // not closed.
                R["Sichtbar"] = 1;
                R["Abgeschlossen"] = 0;

                try
                {
                    // Picks the first non-deleted status by Sort, counting a NULL Geloescht as not
                    // deleted. If the query fails or returns no rows, the exception is swallowed
                    // and Status_ID keeps its loaded value.
                    DataTable dtStatus = db.Ticket.SQLausführen("Select Top 1 ID from Ticket_Status where COALESCE(Geloescht,0) =0 order by Sort", false);
                    R["Status_ID"] = Convert.ToInt32(dtStatus.Rows[0][0]);
                }
                catch (Exception)
                {
                }

                // A failed ticket save returns 0 before any sub-ticket is written.
                if (!db.Ticket.save_Dataset(new string[] { BefehlSQL }, ds))
                    return 0;

                if (Ticket.ID == 0)
                {
                    // The new ID is the one the save's insert generated, written back into the row.
                    if (R["ID"] != DBNull.Value)
                    {
                        Ticket.ID = Convert.ToInt32(R["ID"]);
                        clTicketNummer.SetNextTicketNummer(Ticket.ID);
                    }
                }

                // A ticket whose ID stayed 0 returns 0 even though the ticket row may already be
                // saved.
                if (Ticket.ID > 0 && Ticket.Unterticket != null)
                {
                    // Each sub-ticket is handled fully, including its dependent rows, before the
                    // next one starts. Any exception aborts the remaining sub-tickets and lands in
                    // the outer catch.
                    foreach (clTemplateUnterticket U in Ticket.Unterticket)
                    {
                        DataSet dsU = new DataSet();
                        string BefehlSQLU = "";
                        string FelderU = "ID,TICKETID,Typ,Adresse,Ansprechpartner,Email_empfaenger,Email_CC,Kontaktart,Berechnen";
                        if (U.ID == 0)
                        {
                            // Same pattern as for the ticket: an empty result with the right
                            // columns plus one blank row to insert.
                            BefehlSQLU = string.Format("Select {0} from tickets where ID=0", FelderU);
                            dsU = db.Ticket.get_Dataset(BefehlSQLU, dsU, "Tickets");
                            dsU.Tables[0].Rows.Add();
                        }
                        else
                        {
                            BefehlSQLU = string.Format("Select {0} from tickets where ID={1}", FelderU, U.ID);
                            dsU = db.Ticket.get_Dataset(BefehlSQLU, dsU, "Tickets");
                        }

                        // A sub-ticket whose stored row has vanished is skipped. The others are
                        // still processed.
                        if (dsU.Tables[0].Rows.Count == 0)
                            continue;

                        DataRow RU = dsU.Tables[0].Rows[0];
                        // Written on every save, so an existing sub-ticket row is always tied to
                        // this ticket's ID.
                        RU["TICKETID"] = Ticket.ID;

                        // Typ and Berechnen are set only on creation. Typ is set only for an Art
                        // above 0.
                        if (U.ID == 0 && U.Art > 0)
                            RU["Typ"] = U.Art;

                        if (U.ID == 0)
                            RU["Berechnen"] = U.Berechnen;

                        // A sub-ticket without an address inherits the ticket's address. The
                        // inherited value is also written back into U.
                        if (U.Adresse == 0 && Ticket.AdresseID > 0)
                            U.Adresse = Ticket.AdresseID;

                        if (U.Adresse > 0)
                            RU["Adresse"] = U.Adresse;

                        if (U.Ansprechpartner > 0)
                            RU["Ansprechpartner"] = U.Ansprechpartner;

                        if (U.Kontaktart > 0)
                            RU["Kontaktart"] = U.Kontaktart;

                        if (!string.IsNullOrEmpty(U.EmailEmpfaenger))
                            RU["Email_empfaenger"] = U.EmailEmpfaenger;

                        if (!string.IsNullOrEmpty(U.EmailCC))
                            RU["Email_CC"] = U.EmailCC;

                        // A failed sub-ticket save returns 0 for the whole call, while the ticket
                        // and the earlier sub-tickets stay saved.
                        if (!db.Ticket.save_Dataset(new string[] { BefehlSQLU }, dsU))
                            return 0;

                        if (U.ID == 0)
                        {
                            // Same as for the ticket: the ID the insert generated.
                            if (RU["ID"] != DBNull.Value)
                            {
                                U.ID = Convert.ToInt32(RU["ID"]);
                            }
                        }

                        // Without a positive ID, none of the assignment, log, text or attachment
                        // rows can reference the sub-ticket, so they are all skipped.
                        if (U.ID <= 0)
                            continue;

                        // Replacing null with an empty array lets the loop below and the Length
                        // check further down run without a null test.
                        if (U.Mitarbeiter == null)
                            U.Mitarbeiter = Array.Empty<int>();

                        foreach (int MitarbeiterID in U.Mitarbeiter)
                        {
                            // Rows are inserted without checking for existing ones, so each call
                            // adds one row per employee ID in the array.
                            db.Ticket.SQLausführen(string.Format("Insert Into ticket_bearbeiter (Ticket,Tickets,Mitarbeiter) VALUES ({0},{1},{2})", Ticket.ID, U.ID, MitarbeiterID), false);
                        }

                        if (U.Gruppen != null)
                        {
                            foreach (int GruppeID in U.Gruppen)
                            {
                                db.Ticket.SQLausführen(string.Format("Insert Into ticket_bearbeiter (Ticket,Tickets,Gruppe) VALUES ({0},{1},{2})", Ticket.ID, U.ID, GruppeID), false);
                            }
                        }

                        // The placeholders take Art, the description, the employee, the ticket ID
                        // and the sub-ticket ID. Datum and Angemeldet are passed as SQL parameters
                        // instead.
                        string LogSQL = "Insert Into [log] (Art,Beschreibung,Datum,Angemeldet,Mitarbeiter,TicketID,TicketsID) VALUES ({0},'{1}',@Datum,@Angemeldet,{2},{3},{4})";
                        string Angemeldet = "E-Mail";
                        // The log names an employee only when exactly one positive employee ID is
                        // assigned. For example, [5] looks up employee 5's first and last name,
                        // while [5, 8] or [] keeps "E-Mail". A missing employee row makes Rows[0]
                        // throw, which ends the whole call with 0.
                        if (U.Mitarbeiter.Length == 1 && U.Mitarbeiter[0] > 0)
                        {
                            DataTable dtMitarbeiter = db.Ticket.SQLausführen("Select Vorname, Name from mitarbeiter where ID=" + U.Mitarbeiter[0].ToString(), false);
                            Angemeldet = string.Format("{0} {1}", dtMitarbeiter.Rows[0]["Vorname"], dtMitarbeiter.Rows[0]["Name"]);
                        }

                        // The default time is written into the ticket itself, so every later
                        // sub-ticket in this loop logs the same time.
                        if (Ticket.Datum.Ticks == 0)
                            Ticket.Datum = DateTime.Now;

                        LogSQL = string.Format(LogSQL, 0, "E-Mail zu Ticket", 0, Ticket.ID, U.ID);
                        DataTable dtLog = db.Ticket.SQLausführen(LogSQL, new SqlParameter[]
                        {
                            new SqlParameter() { ParameterName = "@Datum", Value = Ticket.Datum },
                            new SqlParameter() { ParameterName = "@Angemeldet", Value = Angemeldet }
                        });
                        // When the call returns a row, its first cell is used as the new log's ID.
                        if (dtLog.Rows.Count > 0)
                        {
                            int LogID = Convert.ToInt32(dtLog.Rows[0][0]);
                            // Adds every directly assigned employee of this sub-ticket as a
                            // recipient, with both the seen and opened flags at 0. The rows come
                            // from ticket_bearbeiter, so assignments from earlier saves are
                            // included too.
                            string LogMitarbeiterSQL = string.Format("INSERT INTO Log_Mitarbeiter (Log_ID, Mitarbeiter,Gesehen,Geoeffnet) Select {0},Mitarbeiter,0,0 from ticket_bearbeiter where Tickets = {1} and Mitarbeiter is not null", LogID, U.ID);
                            db.Ticket.SQLausführen(LogMitarbeiterSQL, false);
                            // Expands every assigned group into its members and marks those rows
                            // with Gruppe = 1.
                            LogMitarbeiterSQL = string.Format("INSERT INTO Log_Mitarbeiter (Log_ID,Mitarbeiter,Gesehen,Gruppe,Geoeffnet) Select {0},gm.Mitarbeiter,0,1,0 from gruppen_mitarbeiter gm Inner join ticket_bearbeiter tb on gm.Gruppe = tb.Gruppe where tb.Tickets = {1} ", LogID, U.ID);
                            db.Ticket.SQLausführen(LogMitarbeiterSQL, false);
                        }

                        // Each text becomes a new row. Uebernommen, Art, VonAdresse and Mail are
                        // fixed values, while the other columns come from the text and the IDs
                        // saved above.
                        foreach (clTemplateTicketText T in U.Texte)
                        {
                            string TextSQL = "Insert Into TicketTexteHTML ([TicketID],[TicketsID],[Mitarbeiter],[Datum],[PlainText],[HTMLText],[Uebernommen],[Art],[VonAdresse],[Von],[Mail],[MailID]) VALUES (@TicketID,@TicketsID,@Mitarbeiter,@Datum,@PlainText,@HTMLText,@Uebernommen,@Art,@VonAdresse,@Von,@Mail,@MailID)";
                            List<SqlParameter> para = new List<SqlParameter>();
                            para.Add(new SqlParameter() { ParameterName = "@TicketID", Value = Ticket.ID });
                            para.Add(new SqlParameter() { ParameterName = "@TicketsID", Value = U.ID });
                            // An employee ID of 0 or less is stored as NULL rather than 0.
                            if (T.Mitarbeiter > 0)
                            {
                                para.Add(new SqlParameter() { ParameterName = "@Mitarbeiter", Value = T.Mitarbeiter });
                            }
                            else
                            {
                                para.Add(new SqlParameter() { ParameterName = "@Mitarbeiter", Value = DBNull.Value });
                            }

                            para.Add(new SqlParameter() { ParameterName = "@Datum", Value = T.Datum });

                            // DBNull is needed because a parameter whose Value is null is not sent
                            // to SQL Server as NULL.
                            if (T.PlainText == null)
                            {
                                para.Add(new SqlParameter() { ParameterName = "@PlainText", Value = DBNull.Value });
                            }
                            else
                            {
                                para.Add(new SqlParameter() { ParameterName = "@PlainText", Value = T.PlainText });
                            }

                            if (T.HTMLText == null)
                            {
                                para.Add(new SqlParameter() { ParameterName = "@HTMLText", Value = DBNull.Value });
                            }
                            else
                            {
                                para.Add(new SqlParameter() { ParameterName = "@HTMLText", Value = T.HTMLText });
                            }

                            para.Add(new SqlParameter() { ParameterName = "@Uebernommen", Value = 1 });
                            para.Add(new SqlParameter() { ParameterName = "@Art", Value = 3 });
                            para.Add(new SqlParameter() { ParameterName = "@VonAdresse", Value = 1 });
                            para.Add(new SqlParameter() { ParameterName = "@Von", Value = T.VonHeader });
                            para.Add(new SqlParameter() { ParameterName = "@Mail", Value = 1 });
                            para.Add(new SqlParameter() { ParameterName = "@MailID", Value = T.MailID });
                            db.Ticket.SQLausführen(TextSQL, para.ToArray());
                        }

                        // Attachment errors are logged inside SaveAttachments and do not change
                        // this method's result.
                        if (U.Anhaenge != null)
                        {
                            SaveAttachments(Ticket.ID, U.ID, U.Anhaenge);
                        }
                    }
                }

                return Ticket.ID;
            }
            catch (Exception ex)
            {
                // Rows already written before the exception are not undone; only the return value
                // signals the failure.
                SYRINEXLog.Write(ex, this);
                return 0;
            }
        }

        /// <summary>
        /// Each attachment has its own try block, so one failure is logged and the rest are still
        /// processed. The method returns true whatever happens.
        /// </summary>
        public bool SaveAttachments(int TicketID, int TicketsID, clTemplateTicketsAnhang[] Anhaenge)
        {
            foreach (clTemplateTicketsAnhang A in Anhaenge)
            {
                try
                {
                    string Identifikation = "";
                    // With file bytes, the file goes to
                    // <AnhaengePfad>/<TicketID>/<Identifikation>, and the full combined path is
                    // stored in the database. Without bytes, Identifikation is stored exactly as
                    // given.
                    if (A.Data != null)
                    {
                        string Pfad = PublicSettings.Instance.AnhaengePfad.Pfad;
                        Pfad = Path.Combine(Pfad, TicketID.ToString());
                        // The per-ticket folder is created the first time an attachment with data
                        // arrives for that ticket.
                        if (!Directory.Exists(Pfad))
                        {
                            Directory.CreateDirectory(Pfad);
                        }

                        // Path.Combine returns Identifikation alone when it is rooted, and ".."
                        // segments can lead out of the folder. The check rejects both before
                        // anything is written. For example, "..\a.txt" resolves to the parent
                        // folder and is refused.
                        Identifikation = Path.Combine(Pfad, A.Identifikation);
                        if (!IstImOrdner(Pfad, Identifikation))
                        {
                            // The exception is caught below: it is logged, no file and no database
                            // row are written, and the loop moves on to the next attachment.
                            throw new IOException("Anhang liegt außerhalb des Anhangsordners: " + A.Identifikation);
                        }

                        // An existing file with the same name in the ticket folder is overwritten.
                        File.WriteAllBytes(Identifikation, A.Data);
                    }
                    else
                    {
                        Identifikation = A.Identifikation;
                    }

                    SqlParameter paraMail = new SqlParameter();
                    paraMail.ParameterName = "@Mail";
                    // A mail ID of 0 or less is stored as NULL.
                    if (A.Mail > 0)
                    {
                        paraMail.Value = A.Mail;
                    }
                    else
                    {
                        paraMail.Value = DBNull.Value;
                    }

                    // The Bezeichnung column records only the kind of attachment. The attachment's
                    // own Bezeichnung goes into the Beschreibung column.
                    string Bezeichnung = "Datei";
                    if (A.AnhangInMail)
                    {
                        Bezeichnung = "Mailanhang";
                    }

                    db.Ticket.SQLausführen("Insert into Ticket_Anhaenge (Ticket_ID,Tickets_ID,Bezeichnung,Identifikation,Beschreibung,Mail) VALUES (@TicketID,@TicketsID,@Bezeichnung,@Identifikation,@Beschreibung,@Mail)",
                        new SqlParameter[]
                        {
                            new SqlParameter("@TicketID", TicketID),
                            new SqlParameter("@TicketsID", TicketsID),
                            new SqlParameter("@Bezeichnung", Bezeichnung),
                            new SqlParameter("@Identifikation", Identifikation),
                            new SqlParameter("@Beschreibung", A.Bezeichnung),
                            paraMail
                        });
                }
                catch (Exception ex)
                {
                    SYRINEXLog.Write(ex, this);
                }
            }

            return true;
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, so relative segments are applied before the
        /// prefix comparison.
        /// </summary>
        private static bool IstImOrdner(string Ordner, string Datei)
        {
            string Basis = Path.GetFullPath(Ordner);
            // The trailing separator stops a sibling folder from matching. For example, base
            // "C:\A\12\" does not match "C:\A\123\x.pdf", whereas a bare "C:\A\12" would.
            if (!Basis.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                Basis += Path.DirectorySeparatorChar;
            }

            // The comparison ignores case, matching file systems where paths differing only in
            // case name the same file.
            return Path.GetFullPath(Datei).StartsWith(Basis, StringComparison.OrdinalIgnoreCase);
        }
    }
}
