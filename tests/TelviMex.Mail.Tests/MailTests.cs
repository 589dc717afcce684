using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MimeKit;
using static TelviMex.Core.Tests.CoreDatabase;
using static TelviMex.Mail.cl_Mail_Postfach;

namespace TelviMex.Mail.Tests;

/// <summary>On the servers of database/start-smtp.sh and start-dovecot.sh, which share one Maildir (every mail is in every mailbox).</summary>
public class MailTests
{
    /// <summary>
    /// Uses the port from the environment variable, or the default when the variable is unset or
    /// not a number.
    /// </summary>
    private static int Port(string name, int port) => int.TryParse(Environment.GetEnvironmentVariable(name), out var p) ? p : port;
    private readonly clSYRINEXMail mail = new();

    /// <summary>A mailbox with its folders, whose import takes up after the mails now on the server.</summary>
    private cl_Mail_Postfach Postfach(int pop3 = 0)
    {
        // Protokoll 1 selects POP3 and its port; 0 selects IMAP.
        int id = Insert("Insert Into Emailpostfach (Emailadresse,Protokoll,Eingang_Server,Eingang_Port,Eingang_Benutzer,Eingang_Passwort,Ausgang_Server,Ausgang_Port,MailArchiv,AutoImport) " +
            "VALUES ('s@example.com',@P,'127.0.0.1',@E,'ticket','ticket','127.0.0.1',@A,@M,1)", ("@P", pop3), ("@E", pop3 == 1 ? Port("POP3_PORT", 10110) : Port("IMAP_PORT", 10143)),
            ("@A", Port("SMTP_PORT", 2525)), ("@M", Path.Combine(Folder, Unique("Archiv"))));
        // The returned ID is used as the folder Posteingang, the first of the three rows.
        int eingang = Insert("Insert Into Emailordner (Postfach,Bezeichnung) VALUES (@P,'Posteingang'),(@P,'Postausgang'),(@P,'Spam')", ("@P", id));
        var postfach = mail.GetPostfach(id);
        // Every mail already on the server is recorded as imported a day ago. A later import
        // therefore only sees mails sent after this point.
        foreach (var uid in (pop3 == 1 ? new cl_MailPOP3() : (iSYRINEXMailReceiver)new cl_MailIMAP()).GetUIDS(postfach, "0"))
            Insert("Insert Into Emails (UID,Postfach,Ordner,Empfangen) VALUES (@U,@P,@O,NOW() - INTERVAL 1 DAY)", ("@U", uid), ("@P", id), ("@O", eingang));
        return postfach;
    }

    private static string Senden(string von, string betreff)
    {
        using var client = new SmtpClient();
        client.Connect("127.0.0.1", Port("SMTP_PORT", 2525));
        client.Send(new MimeMessage(new[] { MailboxAddress.Parse(von) }, new[] { MailboxAddress.Parse("s@example.com") }, betreff, new TextPart { Text = "Der Drucker druckt nicht." }));
        return betreff;
    }

    private static object Ticket(string betreff) => Scalar("Select ID from ticket where Bezeichnung=@B", ("@B", betreff));

    private static int Ordner(cl_Mail_Postfach p, string betreff) => Convert.ToInt32(Scalar("Select Ordner from Emails where Postfach=@P and Betreff=@B", ("@P", p.ID), ("@B", betreff)));

    /// <summary>The connections this process holds open to Dovecot's IMAP port.</summary>
    private static int ImapVerbindungen()
    {
        // An fd can vanish between listing and reading its link. The IOException this raises is
        // counted as no link.
        static string Ziel(string fd) { try { return new FileInfo(fd).LinkTarget; } catch (IOException) { return null; } }
        var eigene = Directory.GetFiles("/proc/self/fd").Select(Ziel).ToHashSet();
        // Fields of /proc/net/tcp: field 2 is the remote address with the port as four upper-case
        // hex digits (10143 gives 279F), field 3 "01" is an established connection, and field 9 is
        // the socket inode. Only sockets among this process's fds are counted.
        return File.ReadLines("/proc/net/tcp").Skip(1).Select(z => z.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Count(s => s[2].EndsWith($":{Port("IMAP_PORT", 10143):X4}") && s[3] == "01" && eigene.Contains($"socket:[{s[9]}]"));
    }

    [Fact]
    public void ImapImportMakesTicketsAndTakesRepliesFolderFiltersAndBlocklist()
    {
        // Both mailboxes read the same Maildir. The folder filter belongs to p only, while the
        // blocklist applies to every mailbox.
        var (p, andere) = (Postfach(), Postfach());
        string kunde = Unique("k") + "@example.com", gefiltert = Unique("f") + ".example", gesperrt = Unique("s") + ".example";
        int technik = Insert("Insert Into Emailordner (Postfach,Bezeichnung) VALUES (@P,'Technik')", ("@P", p.ID));
        Insert("Insert Into Emailordner_Filter (EmailordnerID,Absender) VALUES (@O,@A)", ("@O", technik), ("@A", gefiltert));
        new BlocklistManager().UpdateBlocklist(new clBlocklist { Absender = "@" + gesperrt });
        string neu = Senden(kunde, Unique("Drucker ")), technisch = Senden("info@" + gefiltert, Unique("Server ")), spam = Senden("info@" + gesperrt, Unique("Angebot "));
        // The sender has no domain, so no filter matches and the mail stays in Posteingang.
        string ohneDomain = Senden(Unique("kunde"), Unique("Anfrage "));
        mail.LoadNewMailsV2(p);
        Assert.Equal((technik, p.GetSpecialFolderID(SpecialFolders.Spam)), (Ordner(p, technisch), Ordner(p, spam)));
        Assert.Equal(p.GetSpecialFolderID(SpecialFolders.Posteingang), Ordner(p, ohneDomain));
        Assert.Null(Ticket(spam));

        var ticket = Ticket(neu);
        // The ticket number tag in the reply subject routes its text into the existing ticket,
        // making two texts.
        Senden(kunde, $"Re: [TicketNr.{Scalar("Select TicketNr from ticket where ID=@T", ("@T", ticket))}-] {neu}");
        mail.LoadNewMailsV2(p);
        Assert.Equal(2L, Scalar("Select count(*) from TicketTexteHTML where TicketID=@T", ("@T", ticket)));
        mail.LoadNewMailsV2(andere);
        // In the other mailbox the filtered mail is not sorted into Technik, because the filter
        // belongs to p.
        Assert.Equal(andere.GetSpecialFolderID(SpecialFolders.Posteingang), Ordner(andere, technisch));
    }

    [Fact]
    public void ImapV2AndPop3ReadNewMailsAndConnectionTestAndFolders()
    {
        var pop3 = Postfach(1);
        var imap = Postfach();
        string betreff = Senden(Unique("k") + "@example.com", Unique("Netzwerk "));
        iSYRINEXMailReceiver v2 = new cl_MailIMAPV2();
        string uid = v2.GetUIDS(imap, "0").Last();
        using (var leser = new ImapClient())
        {
            leser.Connect("127.0.0.1", Port("IMAP_PORT", 10143));
            leser.Authenticate("ticket", "ticket");
            leser.Inbox.Open(FolderAccess.ReadWrite);
            leser.Inbox.AddFlags(new UniqueId(uint.Parse(uid)), MessageFlags.Seen, true);
        }
        // The mail is marked seen yet is still listed from UID-1, so V2 selects by UID and not by
        // the unseen flag.
        Assert.Equal(uid, v2.GetUIDS(imap, (long.Parse(uid) - 1).ToString()).First());
        var starttls = mail.GetPostfach(imap.ID);
        // A handshake that cannot succeed makes GetUIDS return null rather than throw.
        starttls.Posteingang.SSL = starttls.Posteingang.STARTTLS = true;
        Assert.Null(v2.GetUIDS(starttls, "0"));
        var neu = v2.GetMails(imap, new[] { uid }).Single();
        Assert.Equal(betreff, neu.Bezeichnung);
        Assert.Contains("Drucker", v2.GetMailBody(imap, long.Parse(uid)));
        new clMailzuTicket().PrüfeMail(imap, neu);
        Assert.NotNull(Ticket(betreff));
        mail.LoadNewMailsV2(pop3);
        Assert.Equal(pop3.GetSpecialFolderID(SpecialFolders.Posteingang), Ordner(pop3, betreff));

        Assert.True(mail.VerbindungTesten(imap) && v2.VerbindungTesten(imap) && mail.VerbindungTesten(pop3));
        Assert.Equal("INBOX", new cl_MailIMAP().GetFolders(imap));
        imap.Posteingang.Passwort = pop3.Posteingang.Passwort = "falsch";
        Assert.False(mail.VerbindungTesten(imap) || mail.VerbindungTesten(pop3));
    }

    [Fact]
    public void ImapClosesTheConnectionsItNoLongerUses()
    {
        var p = Postfach();
        var (andere, falsch) = (mail.GetPostfach(p.ID), mail.GetPostfach(p.ID));
        andere.Emailadresse = Unique("a") + "@example.com";
        falsch.Posteingang.Passwort = "falsch";
        var imap = new cl_MailIMAP();
        // Finalising first closes the connections of clients no longer referenced, so the count
        // starts from this process's live ones.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        int vorher = ImapVerbindungen();
        imap.GetFolders(p);
        Assert.Equal("INBOX", imap.GetFolders(andere));
        // Two mailboxes with the same server login leave only one additional connection open.
        Assert.Equal(vorher + 1, ImapVerbindungen());
        Assert.Null(imap.GetFolders(falsch));
        // After the failed login, the count is back to where it was before.
        Assert.Equal(vorher, ImapVerbindungen());
    }

    [Fact]
    public void BlocklistAddsChecksUpdatesAndRemoves()
    {
        var blocklist = new BlocklistManager();
        string domain = Unique("d") + ".example", kontakt = Unique("ap") + "@example.com";
        int adresse = Insert("Insert Into adressen (Suchbegriff) VALUES (@S)", ("@S", Unique("ADR")));
        Insert("Insert Into ansprechpartner (adresse,EMail) VALUES (@A,@E)", ("@A", adresse), ("@E", kontakt));
        blocklist.UpdateBlocklist(new clBlocklist { Absender = "@" + domain });
        blocklist.AddAdressToBlocklist(adresse);
        // An "@domain" entry blocks every address of that domain. Adding an address blocks the
        // e-mail addresses of its contact persons.
        Assert.True(blocklist.IsBlocked("info@" + domain) && blocklist.IsBlocked(kontakt));
        // A null sender is not blocked.
        Assert.False(blocklist.IsBlocked(null));
        var eintrag = blocklist.GetList().Single(e => e.Absender == "@" + domain);

        eintrag.Absender = "@x" + domain;
        blocklist.UpdateBlocklist(eintrag);
        // Moving the entry to another domain lifts the block on the old one.
        Assert.False(blocklist.IsBlocked("info@" + domain));
        blocklist.RemoveBlocklist(eintrag.ID);
        blocklist.RemoveBlocklistByAdressID(adresse);
        Assert.DoesNotContain(blocklist.GetList(), e => e.ID == eintrag.ID || e.AdressID == adresse);
    }

    [Fact]
    public void MailFilesOpenConvertAndGiveAttachments()
    {
        var eml = Path.Combine(Folder, Unique("mail") + ".eml");
        var body = new BodyBuilder { TextBody = "Hallo" };
        body.Attachments.Add("Bericht.txt", "Bericht"u8.ToArray());
        new MimeMessage(new[] { MailboxAddress.Parse("k@example.com") }, new[] { MailboxAddress.Parse("s@example.com") }, "Bericht", body.ToMessageBody()).WriteTo(eml);
        Assert.Equal("Bericht", mail.GetMailByFile(eml).Subject);
        var converter = new clMailsConverter();
        Assert.Equal("Bericht"u8.ToArray(), converter.GetAnhangFromMail(eml, "Bericht.txt"));
        // An attachment name that is not in the mail gives null.
        Assert.Null(converter.GetAnhangFromMail(eml, "Fehlt.txt"));

        var msg = Path.ChangeExtension(eml, ".msg");
        using (var outlook = new MsgKit.Email(new MsgKit.Sender("k@example.com", "Kunde"), "Rechnung"))
        {
            outlook.Recipients.AddTo("s@example.com");
            outlook.Attachments.Add(new MemoryStream("Rechnung"u8.ToArray()), "Rechnung.txt");
            outlook.Save(msg);
        }
        Assert.Equal("Rechnung"u8.ToArray(), converter.GetAnhangFromMail(msg, "Rechnung.txt"));
        converter.ConvertToEML(msg);
        // ConvertToEML writes the .eml next to the .msg under the same name, replacing the earlier
        // file.
        Assert.Equal("Rechnung", mail.GetMailByFile(eml).Subject);
    }

    [Fact]
    public void RelayQueueSendsWaitingMailsAndDropsMailsThatFailTwiceWithANoteInTheirTicket()
    {
        var p = Postfach();
        // With this rule, SendMail only queues the file under Postausgang/Offen.
        // SendMailFromServer sends it and moves it one folder up.
        p.Regeln[(int)RegelNamen.EmailsNurVonServerSenden].Checked = true;
        string offen = Path.Combine(p.MailArchiv, "Postausgang", "Offen");
        var inhalt = new cl_SYRINEXMail_Inhalt { Empfaenger = "k@example.com", Bezeichnung = "Warteschlange" };
        Assert.Equal("Gesendet", mail.SendMail(p, inhalt));
        string datei = Path.GetFileName(Directory.GetFiles(offen).Single());
        mail.SendMailFromServer(p);
        Assert.Empty(Directory.GetFiles(offen));
        Assert.True(File.Exists(Path.Combine(offen, "..", datei)));

        int ticket = Insert("Insert Into ticket (Bezeichnung) VALUES ('Relais')"), tickets = Insert("Insert Into tickets (TICKETID) VALUES (@T)", ("@T", ticket));
        inhalt.DBID = Insert("Insert Into Emails (Postfach) VALUES (@P)", ("@P", p.ID));
        Insert("Insert Into TicketTexteHTML (TicketID,TicketsID,MailID) VALUES (@T,@S,@M)", ("@T", ticket), ("@S", tickets), ("@M", inhalt.DBID));
        mail.SendMail(p, inhalt);
        // Port 1 makes every send fail. The first failure renames the file to …Versuch1.eml; the
        // second drops it and writes a note into the ticket of the mail.
        p.Postausgang.Port = 1;
        mail.SendMailFromServer(p);
        Assert.EndsWith("Versuch1.eml", Directory.GetFiles(offen).Single());
        mail.SendMailFromServer(p);
        Assert.Empty(Directory.GetFiles(offen));
        Assert.Equal(1L, Scalar("Select count(*) from TicketTexteHTML where TicketsID=@S and PlainText like 'Der Mailserver konnte die E-Mail nicht versenden!%'", ("@S", tickets)));

        // A mail of a manager address that goes out on the second try: its row and its manager document name the sent file.
        int fremd = InsertManager("Insert Into adressen (Suchbegriff) VALUES ('Relais')");
        inhalt.DBID = Insert("Insert Into Emails (Postfach,AdresseID) VALUES (@P,@A)", ("@P", p.ID), ("@A", Insert("Insert Into adressen (Fremd_ID) VALUES (@F)", ("@F", fremd))));
        p.Regeln[(int)RegelNamen.BeimSendenInManagerKontakt].Checked = true;
        mail.SendMail(p, inhalt);
        mail.SendMailFromServer(p);
        // The port is restored, so the second try goes out.
        p.Postausgang.Port = Port("SMTP_PORT", 2525);
        mail.SendMailFromServer(p);
        Assert.Empty(Directory.GetFiles(offen));
        Assert.True(File.Exists((string)Scalar("Select ArchivPfad from Emails where ID=@I", ("@I", inhalt.DBID))));
        Assert.True(File.Exists(TelviMex.Core.db.Fremd.SQLausführen("Select Dateiname from Dokument where Adresse=" + fremd).Rows[0][0].ToString()));
    }

    [Fact]
    public void TicketToMailFromTemplates()
    {
        string nr = Unique("T"), datei = Path.GetTempFileName();
        int ticket = Insert("Insert Into ticket (TicketNr,Bezeichnung) VALUES (@N,'Drucker')", ("@N", nr));
        int ap = Insert("Insert Into ansprechpartner (Vorname) VALUES ('Max')");
        int tickets = Insert("Insert Into tickets (TICKETID,Nr,Email_empfaenger,Email_CC,ansprechpartner) VALUES (@T,1,'k@example.com','c@example.com',@A)", ("@T", ticket), ("@A", ap));
        Insert("Insert Into Ticket_Anhaenge (Tickets_ID,Bezeichnung,Identifikation,SendWithNextEmail) VALUES (@T,'Datei',@I,1),(@T,'Datei','x',1)", ("@T", tickets), ("@I", datei));
        int vorlage = Insert("Insert Into Mail_Vorlagen (InhaltHTML) VALUES ('<p>Hallo [AP_Vorname], Ticket [Ticketnummer]</p><p>[Problem_Beschreibung]</p><p>[Mitarbeiter_Name]</p>')");

        var neu = new clTicketzuMail().MailErstellen(tickets, vorlage);
        // The subject tag is the ticket number plus the workstep Nr, giving [TicketNr.<nr>-1].
        Assert.Equal(($"[TicketNr.{nr}-1] Drucker", "k@example.com", "c@example.com"), (neu.Bezeichnung, neu.Empfaenger, neu.CC));
        Assert.Contains($"Hallo Max, Ticket {nr}</p>", neu.HTMLInhalt);
        // A file that exists is listed under Anhaenge; the path "x" is listed under
        // AnhaengeNichtVerfuegbar.
        Assert.Equal((datei, "x"), (neu.Anhaenge.Single(), neu.AnhaengeNichtVerfuegbar.Single()));
        Assert.Equal("Gesendet", mail.SendMail(Postfach(), neu));

        var antwort = new clTicketzuMail().GetEMailAnswere(vorlage, "<p>Wann kommt der Techniker?</p>", "Erika Muster");
        // The answer HTML is inserted unchanged inside the template's paragraph, which gives the
        // nested <p>.
        Assert.Contains("<p><p>Wann kommt der Techniker?</p></p><p>Erika Muster</p>", antwort);
        Assert.Contains("<p></p><p>Erika Muster</p>", new clTicketzuMail().GetNewMail(vorlage, "Erika Muster"));

        int text = Insert("Insert Into TicketTexteHTML (TicketID,TicketsID,HTMLText) VALUES (@T,@S,'<p>Der Techniker kommt morgen.</p>')", ("@T", ticket), ("@S", tickets));
        int mitAntwort = Insert("Insert Into Mail_Vorlagen (InhaltHTML) VALUES ('<p>[Mitarbeiter_Antwort]</p><p>Ihre Anfrage</p>')");
        var aw = new clTicketzuMail().MailErstellenFürMail(tickets, mitAntwort, text, false).HTMLInhalt;
        Assert.Contains("Der Techniker kommt morgen.", aw);
        Assert.DoesNotContain("[Mitarbeiter_Antwort]", aw);

        string von = Unique("Kunde");
        Insert("Insert Into TicketTexteHTML (TicketID,TicketsID,HTMLText,Von,VonAdresse,Datum) VALUES (@T,@S,'<p>Bitte bis Freitag.</p>',@V,1,NOW())", ("@T", ticket), ("@S", tickets), ("@V", von));
        var ohneHeader = new clTicketzuMail().MailErstellen(tickets, Insert("Insert Into Mail_Vorlagen (InhaltHTML) VALUES ('<p>[KompletterVerlauf_OhneEigeneEmails]</p>')")).HTMLInhalt;
        Assert.Contains("Bitte bis Freitag.", ohneHeader);
        // The row has VonAdresse=1. The history without own e-mails keeps its text but not the
        // sender's name.
        Assert.DoesNotContain(von, ohneHeader);
    }
}
