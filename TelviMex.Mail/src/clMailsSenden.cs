using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SYRINEXMails.Class.SMTP_IMAP;
using TelviMex.Core;
using TelviMex.Core.Models;

namespace TelviMex.Mail
{
    public class clMailsSenden
    {
        /// <summary>
        /// Sends a mail directly or leaves it in "Postausgang\Offen" for the relay server. On
        /// success it archives the .eml, moves the Emails row with ID Mail.DBID to the outbox, and
        /// optionally records a document in the Fremd database. Returns the status text, "Gesendet"
        /// on success.
        /// </summary>
        public string SendMail(cl_Mail_Postfach Anmeldung, cl_SYRINEXMail_Inhalt Mail)
        {
            var S = new cl_MailSMTP();
            string rc;
            if (!string.IsNullOrEmpty(Mail.HTMLInhalt))
            {
                var bildliste = new List<string>();
                string text = Mail.HTMLInhalt;
                // The converter takes the HTML content by ref; its exported html then replaces it,
                // and the collected images become Visuals.
                var rtfMail2Html = new clRTFMail2HTML(ref text, bildliste);
                Mail.HTMLInhalt = text;
                rtfMail2Html.Export();
                Mail.HTMLInhalt = rtfMail2Html.html;
                Mail.Visuals = bildliste.ToArray();
            }

            bool Server = false;
            // The test mail with this exact subject is always sent directly, even when the mailbox
            // may only send through the server.
            if (Anmeldung.Regel(cl_Mail_Postfach.RegelNamen.EmailsNurVonServerSenden) && Mail.Bezeichnung != "Test E-Mail aus dem SYRINEX-Ticketsystem")
            {
                // Mail wird aus Privacy Gründen über den Server gesendet

                rc = "Gesendet";
                Server = true;
                clMailsConverter MC = new clMailsConverter();
                MC.SYRINEXMailToiMail(ref Mail, Anmeldung.Bezeichnung, Anmeldung.Emailadresse);
            }
            else
            {
                rc = S.EmailSenden(Anmeldung, ref Mail);
            }

            if (rc == "Gesendet")
            {
                // Archiv Pfad anpassen
                string Path = System.IO.Path.Combine(Anmeldung.MailArchiv, "Postausgang");

                if (Server)
                    Path = System.IO.Path.Combine(Path, "Offen");
                if (!Directory.Exists(Path))
                    Directory.CreateDirectory(Path);

                // The file name is the current time to the millisecond with dots, colons and spaces
                // removed or replaced.
                Path = System.IO.Path.Combine(Path, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff").Replace(".", "").Replace(":", "").Replace(" ", "_") + ".eml");
                Mail.GesamteEmail.Save(Path);

                // Ordnerzuordnung in der Datenbank
                int SpecialFolder = Anmeldung.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Postausgang);
                var SQLParameters = new List<SqlParameter>();
                SQLParameters.Add(new SqlParameter() { ParameterName = "@Empfangen", Value = DateTime.Now });
                SQLParameters.Add(new SqlParameter() { ParameterName = "@ArchivPfad", Value = Path });
                SQLParameters.Add(new SqlParameter() { ParameterName = "@Gesendet", Value = 1 });
                SQLParameters.Add(new SqlParameter() { ParameterName = "@Ordner", Value = SpecialFolder });
                // The send time overwrites Empfangen, so sent mail is ordered by when it left.
                db.Ticket.SQLausführen("Update Emails set Empfangen=@Empfangen,ArchivPfad=@ArchivPfad,Gesendet=@Gesendet,Ordner=@Ordner where ID=" + Mail.DBID.ToString(), SQLParameters.ToArray());

                // ''' Wenn dies BeimSenden hinterlegt ist, dann hinterleg ich gleich das Fremd-Dokument
                // ''' 0 für BeimSenden, dann muss es hier angelegt werden

                // hinterlege den Eintrag ohne Verändern der Uhrzeit
                if (Anmeldung.Regel(cl_Mail_Postfach.RegelNamen.BeimSendenInManagerKontakt) && !(string.IsNullOrEmpty(db.Fremd?.connstr)))
                {
                    // dann hole ich die Daten
                    // der Inhalt ist bei der Datenbank ohne HTML gespeicher... 

                    var tmpDatatable = db.Ticket.SQLausführen("Select ad.Fremd_ID as AdresseFremd, mb.Fremd_ID as MitarbeiterFremd, em.Betreff,em.ArchivPfad," + "em.Empfangen,em.Inhalt from Emails em Left Outer Join mitarbeiter mb on em.MitarbeiterID = mb.ID " + "Left Outer Join adressen ad on em.AdresseID = ad.ID where em.ID=" + Mail.DBID.ToString());
                    if (tmpDatatable.Rows.Count > 0)
                    {
                        var dr = tmpDatatable.Rows[0];
                        int IDfremd = GetSafe.ToInt(dr["AdresseFremd"]);
                        if (IDfremd > 0)
                        {
                            // The archive path goes in as Dateiname; for queued mail it is the path in
                            // Postausgang that the relay moves the file to.
                            string ManagerSQL = "Insert Into Dokument (Adresse, Mitarbeiter, Titel,Dateiname,Erfasst,Uhrzeit,Bemerkung,Art) " + " VALUES  (@Adresse, @Mitarbeiter, @Titel, @Dateiname, @Erfasst,@Uhrzeit,@Bemerkung,4)";

                            // "4" Dokumentart für E-Mails
                            var paras = new List<SqlParameter>();
                            paras.Add(new SqlParameter() { ParameterName = "@Adresse", Value = IDfremd });
                            paras.Add(new SqlParameter() { ParameterName = "@Mitarbeiter", Value = dr["MitarbeiterFremd"] });
                            paras.Add(new SqlParameter() { ParameterName = "@Titel", Value = dr["Betreff"] });
                            paras.Add(new SqlParameter() { ParameterName = "@Dateiname", Value = System.IO.Path.Combine(Anmeldung.MailArchiv, "Postausgang", System.IO.Path.GetFileName(Path)) });
                            paras.Add(new SqlParameter() { ParameterName = "@Erfasst", Value = dr["Empfangen"] });
                            paras.Add(new SqlParameter() { ParameterName = "@Uhrzeit", Value = dr["Empfangen"] });
                            paras.Add(new SqlParameter() { ParameterName = "@Bemerkung", Value = dr["Inhalt"] });
                            db.Fremd.SQLausführen(ManagerSQL, paras.ToArray());
                        }
                    }
                }
            }

            return rc;
        }

        // Diese Sub wird beim einem Versendeserver (bei Citrix) aufgerufen, der die E-Mail Versenden muss.
        // Hintergrund ist, dass vertrauliche Mail (außerhalb Deutschland) nicht über die Freigegebenen Mailserver 
        // versendet werden sollen, 
        // daher werden die E-Mail ein einem "Offen" Pfad zwischengelegt, damit der Mailserver diese Mail versenden kann
        public void SendMailFromServer(cl_Mail_Postfach Anmeldung)
        {
            if (Anmeldung.Regel(cl_Mail_Postfach.RegelNamen.EmailsNurVonServerSenden))
            {
                var S = new cl_MailSMTP();
                string AffectedPath = System.IO.Path.Combine(Anmeldung.MailArchiv, "Postausgang");
                string OpenPath = System.IO.Path.Combine(AffectedPath, "Offen");
                if (Directory.Exists(OpenPath))
                {
                    string[] Files = Directory.GetFiles(OpenPath);
                    for (int i = 0; i <= Files.Length - 1; i++)
                    {
                        string MailfileOffen = Files[i];
                        // eMails auslesen
                        if (MailfileOffen.EndsWith(".eml"))
                        {
                            string rc = S.SendMailFormFile(Anmeldung, ref MailfileOffen);
                            if (rc == "Gesendet")
                            {
                                // versendet
                                // Datei in Postausgang und Postausgang
                                // The copy takes the name the mail was queued under, without "Versuch1".
                                string FilenameOnly = System.IO.Path.GetFileName(MailfileOffen).Replace("Versuch1", "");
                                string MailfilePostausgang = System.IO.Path.Combine(AffectedPath, FilenameOnly);
                                // File.Copy throws if a file of the same name already exists in
                                // Postausgang; the queued file then stays in "Offen".
                                File.Copy(MailfileOffen, MailfilePostausgang);
                                // Datei aus Postausgang Offen löschen
                                File.Delete(MailfileOffen);
                                // Datenbankpfad anpassen
                                var SQLParameter = new List<SqlParameter>();
                                SQLParameter.Add(new SqlParameter() { ParameterName = "@PfadNeu", Value = MailfilePostausgang });
                                SQLParameter.Add(new SqlParameter() { ParameterName = "@Mail", Value = System.IO.Path.Combine(OpenPath, FilenameOnly) });
                                // Rows are matched by their old "Offen" path, which SendMail
                                // stored as ArchivPfad.
                                db.Ticket.SQLausführen("Update Emails set ArchivPfad =@PfadNeu where ArchivPfad=@Mail", SQLParameter.ToArray());
                            }
                            else
                            {
                                var DirName = System.IO.Path.GetDirectoryName(MailfileOffen);
                                string FileName = System.IO.Path.GetFileNameWithoutExtension(MailfileOffen);
                                // The file name carries the retry count, so a file can fail at
                                // most twice before it is dropped.
                                if (FileName.Contains("Versuch1"))
                                {
                                    // zweiter fehler versuch, Fehlermeldung in Ticket Schreiben
                                    // ArchivPfad holds the path the mail was queued under, before "Versuch1" was added.
                                    string Mailpfad = System.IO.Path.Combine(DirName ?? "", FileName.Replace("Versuch1", "") + ".eml");
                                    DataTable tmpDataTable = db.Ticket.SQLausführen("Select tt.TicketID, tt.TicketsID  from TicketTexte tt" + " INNER JOIN Emails e on tt.MailID = e.ID Where e.ArchivPfad = @MailpfadSQL", new SqlParameter() { ParameterName = "@MailpfadSQL", Value = Mailpfad });
                                    if (tmpDataTable.Rows.Count > 0 && tmpDataTable.Rows[0][0] != DBNull.Value)
                                    {
                                        int _TicketID = GetSafe.ToInt(tmpDataTable.Rows[0]["TicketID"]);
                                        int _TicketsID = GetSafe.ToInt(tmpDataTable.Rows[0]["TicketsID"]);

                                        // Ich hinterlege einen Text im Ticket, dass die E-Mail nicht versendet werden konnte
                                        clTicketSpeichern Speichern = new clTicketSpeichern();
                                        clTemplateTicket Ticket = new clTemplateTicket() { ID = _TicketID };
                                        clTemplateUnterticket Unterticket = new clTemplateUnterticket() { ID = _TicketsID };
                                        clTemplateTicketText Ticketzeile = new clTemplateTicketText() { Datum = DateTime.Now, VonHeader = "SYRINEX-Mailserver fehler beim senden", PlainText = "Der Mailserver konnte die E-Mail nicht versenden!" + Environment.NewLine + rc };
                                        Unterticket.Texte = new clTemplateTicketText[] { Ticketzeile };
                                        Ticket.Unterticket = new clTemplateUnterticket[] { Unterticket };
                                        // Saves a new text line in the existing ticket and
                                        // subticket found through the mail's TicketTexte row.
                                        Speichern.TicketSpeichern(ref Ticket);
                                    }

                                    // Datei wird gelöscht, diese Mail bekommen die Empfänger nicht mehr...
                                    File.Delete(MailfileOffen);
                                }
                                else
                                {
                                    // Dateiname anpassen zu FileNameVersuch1, bzw  ohne, mit Versuch1 vorher...
                                    string NewPath = System.IO.Path.Combine(DirName ?? "", FileName + "Versuch1.eml");
                                    File.Move(MailfileOffen, NewPath);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
