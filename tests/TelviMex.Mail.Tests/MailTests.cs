using MailKit.Net.Smtp;
using MimeKit;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Mail.Tests;

/// <summary>
/// The mail library's jobs on the servers of database/start-smtp.sh and database/start-dovecot.sh (SMTP_PORT,
/// IMAP_PORT, POP3_PORT and MAILDIR name others), which share one Maildir: every mail sent is in every mailbox.
/// </summary>
public class MailTests
{
    private static int Port(string name, int port) => int.TryParse(Environment.GetEnvironmentVariable(name), out var p) ? p : port;
    private static readonly int Smtp = Port("SMTP_PORT", 2525), Imap = Port("IMAP_PORT", 10143), Pop3 = Port("POP3_PORT", 10110);
    private readonly clSYRINEXMail mail = new();

    /// <summary>A mailbox (IMAP or POP3) with its folders; its import takes up after the mails now on the server.</summary>
    private cl_Mail_Postfach Postfach(int protokoll = 0)
    {
        int id = Insert("Insert Into Emailpostfach (Bezeichnung,Emailadresse,Protokoll,Eingang_Server,Eingang_Port,Eingang_Benutzer,Eingang_Passwort,Ausgang_Server,Ausgang_Port,MailArchiv,AutoImport) " +
            "VALUES ('Support','support@example.com',@P,'127.0.0.1',@Port,'ticket','ticket','127.0.0.1',@Smtp,@Archiv,1)",
            ("@P", protokoll), ("@Port", protokoll == 0 ? Imap : Pop3), ("@Smtp", Smtp), ("@Archiv", Path.Combine(Folder, Unique("Archiv"))));
        int eingang = Insert("Insert Into Emailordner (Postfach,Bezeichnung) VALUES (@P,'Posteingang'),(@P,'Postausgang'),(@P,'Spam')", ("@P", id));
        iSYRINEXMailReceiver receiver = protokoll == 0 ? new cl_MailIMAP() : new cl_MailPOP3();
        var postfach = mail.GetPostfach(id);
        foreach (var uid in receiver.GetUIDS(postfach, "0"))
            Insert("Insert Into Emails (UID,Postfach,Ordner,Empfangen) VALUES (@U,@P,@O,NOW() - INTERVAL 1 DAY)", ("@U", uid), ("@P", id), ("@O", eingang));
        return postfach;
    }

    private static string Senden(string von, string betreff)
    {
        using var client = new SmtpClient();
        client.Connect("127.0.0.1", Smtp);
        client.Send(new MimeMessage(new[] { MailboxAddress.Parse(von) }, new[] { MailboxAddress.Parse("support@example.com") }, betreff, new TextPart("plain") { Text = "Der Drucker druckt nicht." }));
        return betreff;
    }

    private static object Ticket(string betreff) => Scalar("Select ID from ticket where Bezeichnung=@B", ("@B", betreff));

    private static int Ordner(cl_Mail_Postfach p, string betreff) => Convert.ToInt32(Scalar("Select Ordner from Emails where Postfach=@P and Betreff=@B", ("@P", p.ID), ("@B", betreff)));

    [Fact]
    public void ImapImportMakesTicketsFilesRepliesAndAppliesFolderFiltersAndBlocklist()
    {
        var p = Postfach();
        string kunde = Unique("kunde") + "@example.com", gefiltert = Unique("f") + ".example", gesperrt = Unique("s") + ".example";
        int technik = Insert("Insert Into Emailordner (Postfach,Bezeichnung) VALUES (@P,'Technik')", ("@P", p.ID));
        Insert("Insert Into Emailordner_Filter (EmailordnerID,Absender) VALUES (@O,@A)", ("@O", technik), ("@A", gefiltert));
        new BlocklistManager().UpdateBlocklist(new clBlocklist { Absender = "@" + gesperrt });
        string neu = Senden(kunde, Unique("Drucker ")), technisch = Senden("info@" + gefiltert, Unique("Server ")), spam = Senden("info@" + gesperrt, Unique("Angebot "));
        mail.LoadNewMailsV2(p);

        Assert.Equal(p.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Posteingang), Ordner(p, neu));
        Assert.True(File.Exists((string)Scalar("Select ArchivPfad from Emails where Postfach=@P and Betreff=@B", ("@P", p.ID), ("@B", neu))));
        Assert.Equal(technik, Ordner(p, technisch));
        Assert.Equal(p.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Spam), Ordner(p, spam));
        Assert.NotNull(Ticket(technisch));
        Assert.Null(Ticket(spam));

        int ticket = Convert.ToInt32(Ticket(neu));
        Senden(kunde, $"Re: [TicketNr.{Scalar("Select TicketNr from ticket where ID=@T", ("@T", ticket))}-] {neu}");
        mail.LoadNewMailsV2(p);
        Assert.Equal(2L, Scalar("Select count(*) from TicketTexteHTML where TicketID=@T", ("@T", ticket)));
    }

    [Fact]
    public void ImapV2AndPop3ReadNewMails()
    {
        var pop3 = Postfach(1);
        var imap = Postfach();
        string betreff = Senden(Unique("kunde") + "@example.com", Unique("Netzwerk "));
        iSYRINEXMailReceiver v2 = new cl_MailIMAPV2();
        Assert.True(v2.VerbindungTesten(imap));
        string uid = v2.GetUIDS(imap, "0").Last();
        var neu = v2.GetMails(imap, new[] { uid }).Single();
        Assert.Equal(betreff, neu.Bezeichnung);
        Assert.Contains("Drucker", v2.GetMailBody(imap, long.Parse(uid)));
        new clMailzuTicket().PrüfeMail(imap, neu);
        Assert.NotNull(Ticket(betreff));

        mail.LoadNewMailsV2(pop3);
        Assert.Equal(pop3.GetSpecialFolderID(cl_Mail_Postfach.SpecialFolders.Posteingang), Ordner(pop3, betreff));
    }

    [Fact]
    public void ConnectionTestAndFolders()
    {
        var p = Postfach();
        Assert.True(mail.VerbindungTesten(p));
        Assert.Equal("INBOX", new cl_MailIMAP().GetFolders(p));
        Assert.Equal(new[] { "Posteingang", "Postausgang", "Spam" }, p.Ordner.Select(o => o.Bezeichnung));
        p.Posteingang.Passwort = "falsch";
        Assert.False(mail.VerbindungTesten(p));
    }

    [Fact]
    public void BlocklistListsAddsChecksUpdatesAndRemoves()
    {
        var blocklist = new BlocklistManager();
        string domain = Unique("d") + ".example", kontakt = Unique("ap") + "@example.com";
        int adresse = Insert("Insert Into adressen (Suchbegriff,EMail) VALUES (@S,@E)", ("@S", Unique("ADR")), ("@E", Unique("a") + "@example.com"));
        Insert("Insert Into ansprechpartner (adresse,EMail) VALUES (@A,@E)", ("@A", adresse), ("@E", kontakt));
        blocklist.UpdateBlocklist(new clBlocklist { Absender = "@" + domain, Comment = "Werbung" });
        blocklist.AddAdressToBlocklist(adresse);
        blocklist.AddAdressToBlocklist(adresse);
        Assert.True(blocklist.IsBlocked("info@" + domain));
        Assert.True(blocklist.IsBlocked(kontakt));
        Assert.False(blocklist.IsBlocked(null));
        var eintrag = blocklist.GetList().Single(e => e.Absender == "@" + domain);
        Assert.Equal(2, blocklist.GetList().Count(e => e.AdressID == adresse));

        eintrag.Absender = "@anders" + domain;
        blocklist.UpdateBlocklist(eintrag);
        Assert.False(blocklist.IsBlocked("info@" + domain));
        blocklist.RemoveBlocklist(eintrag.ID);
        blocklist.RemoveBlocklistByAdressID(adresse);
        Assert.False(blocklist.IsBlocked(kontakt));
        Assert.DoesNotContain(blocklist.GetList(), e => e.ID == eintrag.ID || e.AdressID == adresse);
    }

    [Fact]
    public void MailFilesOpenConvertAndGiveAttachments()
    {
        var eml = Path.Combine(Folder, Unique("mail") + ".eml");
        var body = new BodyBuilder { HtmlBody = "<p>Hallo</p>" };
        body.Attachments.Add("Bericht.txt", "Bericht"u8.ToArray());
        new MimeMessage(new[] { MailboxAddress.Parse("kunde@example.com") }, new[] { MailboxAddress.Parse("support@example.com") }, "Bericht", body.ToMessageBody()).WriteTo(eml);
        Assert.Equal("Bericht", mail.GetMailByFile(eml).Subject);
        Assert.Contains("<p>Hallo</p>", new clMailFromFile().OpenMailFile(eml));
        var converter = new clMailsConverter();
        Assert.Equal("Bericht"u8.ToArray(), converter.GetAnhangFromMail(eml, "Bericht.txt"));
        Assert.Null(converter.GetAnhangFromMail(eml, "Fehlt.txt"));
        Assert.Null(mail.GetMailByFile(eml + ".fehlt"));

        var msg = Path.ChangeExtension(eml, ".msg");
        using (var outlook = new MsgKit.Email(new MsgKit.Sender("kunde@example.com", "Kunde"), "Rechnung"))
        {
            outlook.Recipients.AddTo("support@example.com");
            outlook.BodyText = "Anbei die Rechnung.";
            outlook.Attachments.Add(new MemoryStream("Rechnung"u8.ToArray()), "Rechnung.txt");
            outlook.Save(msg);
        }
        Assert.Equal("Rechnung"u8.ToArray(), converter.GetAnhangFromMail(msg, "Rechnung.txt"));
        converter.ConvertToEML(msg);
        Assert.Equal("Rechnung", mail.GetMailByFile(Path.ChangeExtension(msg, ".eml")).Subject);
    }

    [Fact]
    public void RelayQueueSendsWaitingMailsAndDropsMailsThatFailTwice()
    {
        var p = Postfach();
        p.Regeln[(int)cl_Mail_Postfach.RegelNamen.EmailsNurVonServerSenden].Checked = true;
        string an = Unique("kunde") + "@example.com", offen = Path.Combine(p.MailArchiv, "Postausgang", "Offen");
        Assert.Equal("Gesendet", mail.SendMail(p, new cl_SYRINEXMail_Inhalt { Empfaenger = an, Bezeichnung = "Warteschlange", HTMLInhalt = "<p>Hallo</p>" }));
        string datei = Path.GetFileName(Directory.GetFiles(offen).Single());
        mail.SendMailFromServer(p);
        Assert.Empty(Directory.GetFiles(offen));
        Assert.True(File.Exists(Path.Combine(p.MailArchiv, "Postausgang", datei)));
        var maildir = Environment.GetEnvironmentVariable("MAILDIR") ?? "/tmp/ticketsystem-mail/Maildir";
        Assert.Contains(new[] { "new", "cur" }.SelectMany(d => Directory.GetFiles(Path.Combine(maildir, d))), f => File.ReadAllText(f).Contains(an));

        mail.SendMail(p, new cl_SYRINEXMail_Inhalt { Empfaenger = an, Bezeichnung = "Kein Server", HTMLInhalt = "<p>Hallo</p>" });
        p.Postausgang.Port = 1;
        mail.SendMailFromServer(p);
        Assert.EndsWith("Versuch1.eml", Directory.GetFiles(offen).Single());
        mail.SendMailFromServer(p);
        Assert.Empty(Directory.GetFiles(offen));
    }

    [Fact]
    public void TicketToMailFromTemplates()
    {
        string kunde = Unique("kunde") + "@example.com", nr = Unique("T"), datei = Path.Combine(Folder, Unique("Plan") + ".txt");
        File.WriteAllText(datei, "Plan");
        int ticket = Insert("Insert Into ticket (TicketNr,Bezeichnung) VALUES (@N,'Drucker')", ("@N", nr));
        int ap = Insert("Insert Into ansprechpartner (Vorname) VALUES ('Max')");
        int tickets = Insert("Insert Into tickets (TICKETID,Nr,Email_empfaenger,Email_CC,ansprechpartner) VALUES (@T,1,@K,'chef@example.com',@A)", ("@T", ticket), ("@K", kunde), ("@A", ap));
        foreach (var identifikation in new[] { datei, datei + ".fehlt" })
            Insert("Insert Into Ticket_Anhaenge (Tickets_ID,Bezeichnung,Identifikation,SendWithNextEmail) VALUES (@T,'Datei',@I,1)", ("@T", tickets), ("@I", identifikation));
        int vorlage = Insert("Insert Into Mail_Vorlagen (InhaltHTML) VALUES ('<p>Hallo [AP_Vorname], Ticket [Ticketnummer]</p><p>[Problem_Beschreibung]</p><p>[Mitarbeiter_Name]</p>')");

        var neu = new clTicketzuMail().MailErstellen(tickets, vorlage);
        Assert.Equal($"[TicketNr.{nr}-1] Drucker", neu.Bezeichnung);
        Assert.Equal((kunde, "chef@example.com"), (neu.Empfaenger, neu.CC));
        Assert.Contains($"Hallo Max, Ticket {nr}</p>", neu.HTMLInhalt);
        Assert.Equal((datei, datei + ".fehlt"), (neu.Anhaenge.Single(), neu.AnhaengeNichtVerfuegbar.Single()));
        Assert.Equal("Gesendet", mail.SendMail(Postfach(), neu));

        var antwort = new clTicketzuMail().GetEMailAnswere(vorlage, "<p>Wann kommt der Techniker?</p>", "Erika Muster");
        Assert.Contains("Wann kommt der Techniker?", antwort);
        Assert.Contains("Erika Muster", antwort);
        Assert.DoesNotContain("[", new clTicketzuMail().GetNewMail(vorlage, "Erika Muster").Replace("[AP_Vorname]", "").Replace("[Ticketnummer]", ""));
    }
}
