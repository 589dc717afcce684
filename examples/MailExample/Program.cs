// The mail library (TelviMex.Mail) on the ticket database and the mail servers of database/start-smtp.sh and
// database/start-dovecot.sh: import into tickets over IMAP and POP3, ticket to mail, blocklist, mail files, relay queue.
using System.Data.SqlClient;
using MailKit.Net.Smtp;
using MimeKit;
using MySqlConnector;
using TelviMex.Basic;
using TelviMex.Core;
using TelviMex.Mail;

string Env(string name, string standard) => Environment.GetEnvironmentVariable(name) ?? standard;
var ticketDb = new MySqlConnectionStringBuilder(Env("TICKETSYSTEM_DB", "Server=127.0.0.1;Port=3307;Database=ticketsystem;User ID=ticketsystem;Password=ticketsystem"));
int smtpPort = int.Parse(Env("SMTP_PORT", "2525")), imapPort = int.Parse(Env("IMAP_PORT", "10143")), pop3Port = int.Parse(Env("POP3_PORT", "10110"));
var folder = Directory.CreateTempSubdirectory("MailExample").FullName;
PublicSettings.Initialize(folder, false);
PublicSettings.Instance.SQL.db_art = "my";
PublicSettings.Instance.SQL.db_connstr = ticketDb.ConnectionString + ";";
PublicSettings.Instance.AnhaengePfad.Pfad = Path.Combine(folder, "Anhaenge");
TelviMex.Basic.Daten.db.Ticket.ConnectionString = ticketDb.ConnectionString;

// Input: an IMAP and a POP3 mailbox of the Dovecot user, sending through the SMTP server, with their folders.
int Postfach(int protokoll, int port)
{
    int id = GetSafe.ToInt(db.Ticket.SQLausführen("Insert Into Emailpostfach (Bezeichnung,Emailadresse,Protokoll,Eingang_Server,Eingang_Port,Eingang_Benutzer,Eingang_Passwort,Ausgang_Server,Ausgang_Port,MailArchiv,AutoImport) " +
        "VALUES ('Support','support@example.com',@P,'127.0.0.1',@Port,'ticket','ticket','127.0.0.1',@Smtp,@Archiv,1)",
        new SqlParameter("@P", protokoll), new SqlParameter("@Port", port), new SqlParameter("@Smtp", smtpPort), new SqlParameter("@Archiv", Path.Combine(folder, "Archiv" + protokoll))).Rows[0][0]);
    foreach (var ordner in new[] { "Posteingang", "Postausgang", "Spam" })
        db.Ticket.SQLausführen($"Insert Into Emailordner (Postfach,Bezeichnung) VALUES ({id},'{ordner}')", false);
    return id;
}
var mail = new clSYRINEXMail();
var imap = mail.GetPostfach(Postfach(0, imapPort));
var pop3 = mail.GetPostfach(Postfach(1, pop3Port));
Console.WriteLine($"Connection test: {mail.VerbindungTesten(imap)}, server folders: {new cl_MailIMAP().GetFolders(imap)}, mailbox folders: {string.Join(", ", imap.Ordner.Select(o => o.Bezeichnung))}");
// The import takes up after the newest UID it holds: here the last mail now on the server.
string letzte = new cl_MailIMAP().GetUIDS(imap, "0").LastOrDefault() ?? "1";
db.Ticket.SQLausführen($"Insert Into Emails (UID,Postfach,Ordner,Empfangen) VALUES (@UID,{imap.ID},{imap.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Posteingang)},NOW())", new SqlParameter("@UID", letzte));

void Senden(string von, string betreff)
{
    using var client = new SmtpClient();
    client.Connect("127.0.0.1", smtpPort);
    client.Send(new MimeMessage(new[] { MailboxAddress.Parse(von) }, new[] { MailboxAddress.Parse("support@example.com") }, betreff, new TextPart("plain") { Text = "Der Drucker druckt nicht." }));
}
int Ticket(string betreff) => GetSafe.ToInt(db.Ticket.SQLausführen("Select ID from ticket where Bezeichnung=@B", new SqlParameter("@B", betreff)).Rows.Cast<System.Data.DataRow>().LastOrDefault()?[0] ?? 0);

// A new mail makes a ticket (IMAP).
var kunde = $"kunde{DateTime.Now.Ticks}@example.com";
var betreff = "Drucker " + DateTime.Now.Ticks;
Senden(kunde, betreff);
mail.LoadNewMailsV2(imap);
int ticket = Ticket(betreff);
var ticketsID = GetSafe.ToInt(db.Ticket.SQLausführen("Select ID from tickets where TICKETID=" + ticket, false).Rows[0][0]);
Console.WriteLine($"New mail over IMAP: ticket {ticket}");

// Ticket to mail: the answer from a template, sent to the customer; the customer's reply lands on the ticket.
int vorlage = GetSafe.ToInt(db.Ticket.SQLausführen("Insert Into Mail_Vorlagen (Bezeichnung,InhaltHTML) VALUES ('Antwort',@Html)",
    new SqlParameter("@Html", "<p>Guten Tag,</p><p>Ihre Anfrage hat die Ticketnummer [Ticketnummer]: [TICKETBETREFF]</p>")).Rows[0][0]);
var antwort = new clTicketzuMail().MailErstellen(ticketsID, vorlage);
Console.WriteLine($"Ticket to mail: '{antwort.Bezeichnung}' to {antwort.Empfaenger}: {mail.SendMail(imap, antwort)}");
Console.WriteLine($"Template for a new mail: {new clTicketzuMail().GetNewMail(vorlage, "Erika Muster").Length} characters of HTML");
Senden(kunde, "Re: " + antwort.Bezeichnung);
mail.LoadNewMailsV2(imap);
Console.WriteLine($"Texts of the ticket after the reply: {db.Ticket.SQLausführen("Select ID from TicketTexteHTML where TicketID=" + ticket, false).Rows.Count}");

// Blocklist: a blocked sender's mail goes to Spam and makes no ticket.
var blocklist = new BlocklistManager();
blocklist.UpdateBlocklist(new clBlocklist { Absender = "spam@example.com", Comment = "Werbung" });
Senden("spam@example.com", "Angebot " + DateTime.Now.Ticks);
mail.LoadNewMailsV2(imap);
Console.WriteLine($"Blocked: {blocklist.IsBlocked("spam@example.com")}, blocklist entries: {blocklist.GetList().Length}");

// POP3: the mail, read by the POP3 mailbox (which holds all mails on the server but the last).
foreach (var uid in new cl_MailPOP3().GetUIDS(pop3, "0").SkipLast(1))
    db.Ticket.SQLausführen($"Insert Into Emails (UID,Postfach) VALUES (@UID,{pop3.ID})", new SqlParameter("@UID", uid));
mail.LoadNewMailsV2(pop3);
Console.WriteLine($"Mails imported over POP3: {db.Ticket.SQLausführen("Select ID from Emails where Ordner is not null and Postfach=" + pop3.ID, false).Rows.Count}");

// Mail files: the archived .eml of the first mail.
var eml = GetSafe.ToStr(db.Ticket.SQLausführen("Select ArchivPfad from Emails where Betreff=@B", new SqlParameter("@B", betreff)).Rows[0][0]);
Console.WriteLine($"Mail file {Path.GetFileName(eml)}: '{mail.GetMailByFile(eml).Subject}'");

// Relay queue: a mailbox that only the server sends from queues the mail, the server job sends it.
imap.Regeln[(int)cl_Mail_Postfach.RegelNamen.EmailsNurVonServerSenden].Checked = true;
mail.SendMail(imap, new cl_SYRINEXMail_Inhalt { Empfaenger = kunde, Bezeichnung = "Warteschlange", HTMLInhalt = "<p>Gesendet vom Server</p>" });
var offen = Path.Combine(imap.MailArchiv, "Postausgang", "Offen");
Console.WriteLine($"Queued: {Directory.GetFiles(offen).Length}");
mail.SendMailFromServer(imap);
Console.WriteLine($"Queued after the relay: {Directory.GetFiles(offen).Length}");
