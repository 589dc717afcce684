/*
 * Fetches new messages from one mailbox's inbox and records each in the Emails table. LoadNewMails
 * works out a starting UID or date and asks the receiver held in pm for UIDs. It drops the UIDs
 * already stored and passes the rest to ImportMails in batches. ImportMails downloads a batch,
 * picks a target folder from the blocklist or the mailbox's folder filters, archives each message
 * as an .eml file and inserts a row, then hands non-spam mails to clMailzuTicket. The
 * SchnellBeenden flag is checked before each batch and each mail so a run can stop early, and
 * progress text goes out through WorkEvents.
 */
using SYRINEXMails.Class.SMTP_IMAP;
using TelviMex.Core;
using TelviMex.Core.Models;
using MailKit.Net.Imap;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;

namespace TelviMex.Mail
{
    /// <summary>
    /// An instance keeps one pm and one blocklistManager across calls, so the interface set by
    /// LoadNewMails is the one ImportMails later uses.
    /// </summary>
    public class clMailsEmpfangen
    {
        /// <summary>
        /// Replaced with a new instance for each inserted non-spam mail, so it only ever refers to
        /// the last one matched.
        /// </summary>
        private clMailzuTicket MtT;
        /// <summary>
        /// SetInterface must run before SYRINEXMailReceiver is used; LoadNewMails does this first,
        /// and ImportMails depends on it having happened.
        /// </summary>
        clPostfachManager pm = new clPostfachManager();
        private BlocklistManager blocklistManager = new BlocklistManager();

        // liest Mails für Konto und legt die entsprechende Zuordung in der Datenbank an
        public void LoadNewMails(cl_Mail_Postfach Anmeldung, DateTime Startdatum = default(DateTime), bool ManuelleAuswahl = false)
        {
            try
            {
                // Interface holen / prüfen ob es existiert
                this.pm.SetInterface(Anmeldung);
                int MaxUID = 0;

                // Checked after SetInterface, so the interface is already set for this mailbox
                // even when the run stops here.
                if (mDatenbankPublic.SchnellBeenden == true)
                {
                    return;
                }

                // A start date from the current year or the two years before it is used as given,
                // with MaxUID left at 0. A default or older date falls back to the stored UID
                // lookup below. The single & evaluates both sides, which is harmless here.
                if (Startdatum.Ticks > 0L & Startdatum.Year > DateAndTime.Now.Year - 3)
                {
                    MaxUID = 0;
                }
                else
                {
                    // Takes the UID of the most recently received mail stored for this mailbox's
                    // inbox; it becomes the UID argument to GetUIDS.
                    DataTable tmpDataTable = db.Ticket.SQLausführen("Select top 1 [UID] from Emails " + "where Postfach=" + Anmeldung.ID + " and Ordner = " +
                                                                 Anmeldung.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Posteingang) + " order by Empfangen desc");

                    if (tmpDataTable.Rows.Count > 0)
                    {
                        if (tmpDataTable.Rows[0][0] != DBNull.Value)
                        {
                            MaxUID = Conversions.ToInteger(tmpDataTable.Rows[0][0]);
                            // A stored UID that is null or converts to 0 is logged as an error and
                            // ends the run before anything is fetched.
                            if (MaxUID == 0)
                            {
                                SYRINEXLog.Write("FEHLER Select top 1 [UID] from Emails!", this, true);
                                return;
                            }
                        }
                        else
                        {
                            SYRINEXLog.Write("FEHLER Select top 1 [UID] from Emails!", this, true);
                            return;
                        }
                    }
                    else
                    {
                        // No inbox mail stored yet: the start date becomes one day back, so the
                        // first run for a mailbox is passed a date rather than a UID.
                        MaxUID = 0;
                        Startdatum = DateAndTime.Now.AddDays(-1);
                    }
                }

                var UIDStrings = this.pm.SYRINEXMailReceiver.GetUIDS(Anmeldung, MaxUID.ToString(), Startdatum).ToList();
                if (UIDStrings != null)
                {
                    // One query finds which of the server's UIDs are already stored. Single quotes
                    // are doubled so each UID stays inside its own literal; for example, UIDs 5
                    // and 7 give UID in ('5','7').
                    DataTable tmpDataTable = db.Ticket.SQLausführen(string.Format("Select UID from emails where Postfach={0} and UID in ('{1}')", Anmeldung.ID, string.Join("','", UIDStrings.Select(u => (u ?? "").Replace("'", "''")).ToArray())));

                    // TMPDatatable Enthält alle UID´s die von der Abfrage in der DB sind, diese entferne ich jetzt aus dem Array der E-Mail UIDS
                    //  also behalte ich alle anderen im Array 
                    for (int i = 0, loopTo = tmpDataTable.Rows.Count - 1; i <= loopTo; i++)
                        UIDStrings.Remove(tmpDataTable.Rows[i][0].ToString());
                    // Reports how many UIDs remain after removing those already in the database.
                    this.WorkEvents?.Invoke(Anmeldung.Bezeichnung + " - Neue E-Mails:" + UIDStrings.Count.ToString());
                    var Importliste = new List<iSYRINEXMailReceiver.MailimportList>();
                    foreach (string s in UIDStrings)
                    {
                        // Each remaining UID is checked again with a parameterized query before it
                        // is queued.
                        tmpDataTable = db.Ticket.SQLausführen(string.Format("Select UID from emails where Postfach={0} and UID =@UID", Anmeldung.ID), new SqlParameter() { ParameterName = "UID", Value = s ?? "" });
                        if (tmpDataTable.Rows.Count == 0)
                        {
                            Importliste.Add(new iSYRINEXMailReceiver.MailimportList() { UID = s });
                            // Flushes once the list holds eleven UIDs, then clears it so the next
                            // batch starts empty.
                            if (Importliste.Count > 10)
                            {
                                if (mDatenbankPublic.SchnellBeenden == true)
                                {
                                    return;
                                }

                                ImportMails(Anmeldung, Importliste.ToArray());
                                Importliste.Clear();
                            }
                        }
                    }

                    // Imports the last partial batch; with 25 new UIDs, for example, batches of
                    // 11, 11 and 3 are imported.
                    if (Importliste.Count > 0)
                    {
                        if (mDatenbankPublic.SchnellBeenden == true)
                        {
                            return;
                        }

                        ImportMails(Anmeldung, Importliste.ToArray());
                        Importliste.Clear();
                    }
                }
                else
                {
                    SYRINEXLog.Write("FEHLER keine UIDS erhalten, Probleme mit Mailserver", this, true);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the run for this mailbox after logging; batches already
                // imported stay in the database.
                SYRINEXLog.Write(ex, this);
            }
        }

        /// <summary>
        /// Downloads all given UIDs in one GetMails call and then stores each mail separately. An
        /// exception for one mail is logged and the loop goes on with the next. The log list
        /// records the steps, so an exception outside the per-mail handler is written together with
        /// how far the import got.
        /// </summary>
        private void ImportMails(cl_Mail_Postfach anmeldung, iSYRINEXMailReceiver.MailimportList[] ImportList)
        {
            List<string> log = new List<string>();
            log.Add("Start");
            try
            {
                List<string> Kennung = new List<string>();
                foreach (var Mail in ImportList)
                    Kennung.Add(Mail.UID);
                log.Add("Start GetMails");
                // A null result is logged and nothing from this batch is imported.
                cl_SYRINEXMail_Inhalt[] Mails = this.pm.SYRINEXMailReceiver.GetMails(anmeldung, Kennung.ToArray());
                if (Mails is null)
                {
                    SYRINEXLog.Write("FEHLER konnte keine E-Mails abrufen.", this, true);
                }
                else
                {
                    log.Add("Mails empfangen");
                    int i = 0;
                    foreach (cl_SYRINEXMail_Inhalt Mail in Mails)
                    {
                        log.Add("Import:" + Mail.UID);
                        // Stops the rest of this batch; mails already inserted stay.
                        if (mDatenbankPublic.SchnellBeenden == true)
                        {
                            break;
                        }

                        i += 1;
                        this.WorkEvents?.Invoke(i.ToString() + "/" + Mails.Length.ToString());
                        try
                        {
                            // The inbox is the default target unless the blocklist or a folder
                            // filter below chooses another folder.
                            int Folder = anmeldung.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Posteingang);
                            if (Mail.absender == null || string.IsNullOrEmpty(Mail.absender))
                            {
                                Console.WriteLine("Absender leer");
                            }

                            // The blocklist is checked first; folder filters only run for senders
                            // that are not blocked and not empty.
                            if (blocklistManager.IsBlocked(Mail.absender))
                            {
                                Folder = anmeldung.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Spam);
                            }
                            else if (!string.IsNullOrEmpty(Mail.absender))
                            {
                                string Betreff = TelviMex.Core.db.Ticket.ClearText(Mail.Bezeichnung);
                                var Filter = db.Ticket.SQLausführen(@"Select eo.ID from Emailordner_Filter eof JOIN Emailordner eo on eof.EmailordnerID = eo.ID where eo.Postfach =@Postfach and (Absender =@Absender or Absender =@Domain or Betreff=@Betreff) ",
                                    new SqlParameter() { ParameterName = "Postfach", Value = anmeldung.ID },
                                    new SqlParameter() { ParameterName = "Absender", Value = Mail.absender },
                                    new SqlParameter() { ParameterName = "Domain", Value = Mail.absender.Substring(Mail.absender.IndexOf('@') + 1) },
                                    new SqlParameter() { ParameterName = "Betreff", Value = Betreff });
                                if (Filter.Rows.Count > 0)
                                {
                                    Folder = GetSafe.ToInt(Filter.Rows[0][0]);
                                }
                            }

                            string CheckSQL = "";
                            // In ExchangeMode a stored row with the same MessageID also counts as
                            // a duplicate, so the same message under a different UID is skipped.
                            if (anmeldung.Regel(cl_Mail_Postfach.RegelNamen.ExchangeMode) == false)
                            {
                                CheckSQL = string.Format("Select UID from emails where Postfach={0} and UID =@UID", anmeldung.ID);
                            }
                            else
                            {
                                CheckSQL = string.Format("Select UID from emails where Postfach={0} and (UID =@UID or MessageID=@MessageID)", anmeldung.ID);
                            }
                            DataTable tmpDatatable = db.Ticket.SQLausführen(CheckSQL, CheckParameter(Mail));
                            if (tmpDatatable.Rows.Count == 0)
                            {
                                // hier Hinterlege ich den Pfad zur Mail, bzw die Mail muss ja noch gespeichert werden
                                string SQL = "Insert Into Emails (UID,Ordner,Postfach,Betreff,Von,An,Inhalt,HatAnhang,Empfangen,ArchivPfad,MessageID)" + " VALUES (@UID,@Ordner,@Postfach,@Betreff,@Von,@An,@Inhalt,@HatAnhang,@Empfangen,@ArchivPfad,@MessageID)";
                                // The subject is cut to 250 characters only for the insert; the
                                // filter match above used the full subject.
                                if (Mail.Bezeichnung.Length > 250)
                                    Mail.Bezeichnung = Mail.Bezeichnung.Substring(0, 250);
                                var sqlParams = new List<SqlParameter>();
                                sqlParams.Add(new SqlParameter() { ParameterName = "UID", Value = Mail.UID });
                                sqlParams.Add(new SqlParameter() { ParameterName = "Ordner", Value = Folder });
                                sqlParams.Add(new SqlParameter() { ParameterName = "Postfach", Value = anmeldung.ID });
                                sqlParams.Add(new SqlParameter() { ParameterName = "Betreff", Value = Mail.Bezeichnung });
                                sqlParams.Add(new SqlParameter() { ParameterName = "Von", Value = Mail.absender });
                                sqlParams.Add(new SqlParameter() { ParameterName = "An", Value = Mail.Empfaenger });
                                // The body is flattened: line breaks become spaces, runs of spaces
                                // collapse to one, and one leading space is dropped if the text is
                                // longer than three characters. For example, a leading line break
                                // then "Hallo", two spaces, "Welt" ends as "Hallo Welt".
                                string Inhalt = Mail.GesamteEmail.GetBodyAsText(false).Replace(Environment.NewLine, " ");
                                Inhalt = System.Text.RegularExpressions.Regex.Replace(Inhalt, @" {2,}", " "); // Mehrfache Leerzeichen raus
                                if (Inhalt.StartsWith(" ") & Inhalt.Length > 3)
                                {
                                    Inhalt = Inhalt.Remove(0, 1);
                                }

                                sqlParams.Add(new SqlParameter() { ParameterName = "Inhalt", Value = Inhalt });
                                sqlParams.Add(new SqlParameter() { ParameterName = "HatAnhang", Value = Mail.HatAnhaenge });
                                sqlParams.Add(new SqlParameter() { ParameterName = "Empfangen", Value = Mail.EmpfangenAm });
                                sqlParams.Add(new SqlParameter() { ParameterName = "MessageID", Value = Mail.MessageID });
                                string Pfad = "";
                                // Files go into a subfolder named after the target folder's
                                // caption, as UID.eml, and an existing file is kept rather than
                                // overwritten. With an empty MailArchiv, Pfad stays empty and the
                                // row gets an empty ArchivPfad.
                                if (anmeldung.MailArchiv != "")
                                {
                                    Pfad = Path.Combine(anmeldung.MailArchiv, anmeldung.GetFolderCaption(Folder));
                                    if (!string.IsNullOrEmpty(Pfad))
                                    {
                                        // hinter legt die Mails
                                        if (!Directory.Exists(Pfad))
                                        {
                                            Directory.CreateDirectory(Pfad);
                                        }

                                        Pfad = Path.Combine(Pfad, Mail.UID + ".eml");
                                        if (File.Exists(Pfad) == false)
                                        {
                                            Mail.GesamteEmail.Save(Pfad);
                                        }
                                    }
                                }

                                Mail.Speicherpfad = Pfad;
                                sqlParams.Add(new SqlParameter() { ParameterName = "ArchivPfad", Value = Pfad });
                                // The duplicate check is repeated right before the insert, after
                                // the file work, using the same UID and MessageID values.
                                tmpDatatable = db.Ticket.SQLausführen(CheckSQL, CheckParameter(Mail));
                                if (tmpDatatable.Rows.Count == 0)
                                {
                                    db.Ticket.SQLausführen(SQL, sqlParams.ToArray());

                                    // ' TicketZuordnen
                                    tmpDatatable = db.Ticket.SQLausführen(string.Format("Select ID from emails where Postfach={0} and UID =@UID", anmeldung.ID), CheckParameter(Mail));
                                    // The new row's ID is read back by UID. Mails placed in Spam
                                    // are stored but are not passed on to ticket matching.
                                    if (tmpDatatable.Rows.Count > 0 & !(Folder == anmeldung.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Spam)))
                                    {
                                        // PrüfeMail receives the mail with DBID set to the
                                        // inserted row's ID.
                                        Mail.DBID = Conversions.ToInteger(tmpDatatable.Rows[0][0]);
                                        this.MtT = new clMailzuTicket();
                                        this.MtT.PrüfeMail(anmeldung, Mail);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this mail is lost; the loop continues with the next one in the
                            // batch.
                            SYRINEXLog.Write(ex, this);
                        }

                        log.Add("Import fertig");
                    }
                }

                log.Add("ImportMails fertig");
            }
            catch (Exception ex)
            {
                // The step list shows which UID was being imported when the outer failure
                // happened.
                SYRINEXLog.Write(ex, this);
                SYRINEXLog.Write("ImportMails:" + string.Join("-", log), this, true);
            }
        }

        /// <summary>
        /// Returns new parameter objects on every call, with null UID or MessageID sent as an empty
        /// string. Both parameters are always supplied, even for the query that only references
        /// UID.
        /// </summary>
        private SqlParameter[] CheckParameter(cl_SYRINEXMail_Inhalt Mail)
        {
            return new SqlParameter[]
            {
                new SqlParameter() { ParameterName = "UID", Value = Mail.UID ?? "" },
                new SqlParameter() { ParameterName = "MessageID", Value = Mail.MessageID ?? "" }
            };
        }

        /// <summary>
        /// Receives plain progress text, either the new-mail count for a mailbox or a
        /// "current/total" counter during import.
        /// </summary>
        public delegate void WorkEventsEventHandler(string Info);

        /// <summary>
        /// Invoked with ?., so raising it without subscribers does nothing.
        /// </summary>
        public event WorkEventsEventHandler WorkEvents;
    }
}
