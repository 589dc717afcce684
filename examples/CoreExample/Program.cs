// The desktop core (TelviMex.Core) as a library on MariaDB: settings, then one call of each job.
using MySqlConnector;
using TelviMex.Basic;
using TelviMex.Core;
using TelviMex.Core.Models;
using TelviMex.Core.Verbindungen;

// TICKETSYSTEM_DB overrides the built-in local connection string.
var ticketDb = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("TICKETSYSTEM_DB")
    ?? "Server=127.0.0.1;Port=3307;Database=ticketsystem;User ID=ticketsystem;Password=ticketsystem");
// Same server and credentials; only the database is changed to manager.
var managerDb = new MySqlConnectionStringBuilder(ticketDb.ConnectionString) { Database = "manager" };
// A new temporary folder on each run; nothing here deletes it.
var folder = Directory.CreateTempSubdirectory("CoreExample").FullName;

// The desktop's settings: SQL (ticket database), SQLAnbindung (manager database), attachment folder.
PublicSettings.Initialize(folder, false);
PublicSettings.Instance.SQL.db_art = "my";
PublicSettings.Instance.SQL.db_connstr = ticketDb.ConnectionString + ";";
PublicSettings.Instance.SQLAnbindung.db_art = "my";
PublicSettings.Instance.SQLAnbindung.db_connstr = managerDb.ConnectionString + ";";
PublicSettings.Instance.AnhaengePfad.Pfad = Path.Combine(folder, "Anhaenge");
// db.Ticket, which the raw inserts below go through, gets the same ticket database.
TelviMex.Basic.Daten.db.Ticket.ConnectionString = ticketDb.ConnectionString;

// Input: a staff member with a login, a status and a work type.
var login = "example" + DateTime.Now.Ticks;
// The stored hash covers "USERPWgeheim", while the employee login below passes "geheim", so change
// both together. Rows[0][0] is used as the new row's id.
int mitarbeiter = GetSafe.ToInt(db.Ticket.SQLausführen("Insert Into mitarbeiter (Vorname,Name,Anmeldename,Passwort) VALUES ('Erika','Muster',@A,@P)",
    new System.Data.SqlClient.SqlParameter("@A", login), new System.Data.SqlClient.SqlParameter("@P", "~X" + clMD5.GetMd5Hash("USERPWgeheim").ToUpper())).Rows[0][0]);
new clTicketStatus().Save(new List<clTemplateTicketStatus> { new() { Bezeichnung = "Offen", Sort = -1, Reaktionszeit = TimeSpan.FromHours(4) } });
int art = GetSafe.ToInt(db.Ticket.SQLausführen("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Support',15)", false).Rows[0][0]);

// Address sync from the manager database.
int fremd = GetSafe.ToInt(db.Fremd.SQLausführen("Insert Into adressen (Suchbegriff,Firma1,Ort,[E-Mail]) VALUES ('MUSTER','Muster GmbH','Berlin','info@muster.example')", false).Rows[0][0]);
db.Fremd.SQLausführen($"Insert Into Ansprechpartner (Adresse,Vorname,Name) VALUES ({fremd},'Max','Muster')", false);
// The manager id goes in as a string, and the result is parsed with int.Parse, which throws if it
// is not a number.
int adresse = int.Parse(new cl_AdressenSync().adresse_uebernehmen(fremd.ToString()));
Console.WriteLine($"Address {fremd} of the manager database is address {adresse}");

// Save a new ticket with a work step, a text and an attachment, then load it.
var ticket = new clTemplateTicket { AdresseID = adresse, LetzterBearbeiter = mitarbeiter, Bezeichnung = "Drucker druckt nicht", Datum = DateTime.Now };
ticket.Unterticket = new[] { new clTemplateUnterticket { Art = art, Mitarbeiter = new[] { mitarbeiter },
    Texte = new[] { new clTemplateTicketText { Datum = DateTime.Now, VonHeader = "Kunde", PlainText = "Der Drucker druckt nicht." } },
    Anhaenge = new[] { new clTemplateTicketsAnhang { Identifikation = "fehler.txt", Bezeichnung = "Fehlerbild", Data = "Papierstau"u8.ToArray() } } } };
// ticket goes by ref; the next line reads the work step's ID back from it.
int ticketID = new clTicketSpeichern().TicketSpeichern(ref ticket);
int ticketsID = ticket.Unterticket[0].ID;
// A 20-minute span ending now; if run shortly after midnight, its start falls on the previous day.
db.Ticket.SQLausführen($"Insert Into ticket_zeiten (Ticket_ID,Tickets_ID,Mitarbeiter,Datum_von,Datum_bis) VALUES ({ticketID},{ticketsID},{mitarbeiter},NOW() - INTERVAL 20 MINUTE,NOW())", false);
var geladen = new clTicketLaden().LoadTicket(ticketID);
Console.WriteLine($"Ticket {geladen.TicketNr}: {geladen.Unterticket.Length} work step, {geladen.Unterticket[0].Texte.Length} text, {geladen.Unterticket[0].Zeiten.Length} time");
Console.WriteLine($"Overview: {new clLoadTicketliste().LoadUebersicht(mitarbeiter).Length} open ticket(s) of the staff member");

// Texts: save an internal note, list the notes, rebuild the history.
new cl_TicketTexteDatenbank().EintragSpeichern(new stru_TicketText { TicketID = ticketID, TicketsID = ticketsID, Mitarbeiter = mitarbeiter, Datum = DateTime.Now, PlainText = "Toner getauscht", Art = TicketTextArt.Intern });
Console.WriteLine($"Notes: {new cl_TicketTexteLaden().GetTicketTexte(ticketID, ticketsID, "my", "", 0, TextFilter.Notizen).Rows.Count}");
Console.WriteLine($"History: {new cl_TicketTexteFunktionen().AllesNeuAufBauen(ticketsID, AllesZurückgeben: true).Length} characters of HTML");

// Times and the report of the address.
Console.WriteLine($"Times of the ticket: {new clZeitenLaden().LoadTimesTicket(ticketID).Length}");
var bericht = await new TicketberichtManager().GetBericht(adresse, DateTime.Today, DateTime.Today);
Console.WriteLine($"Report of today: {bericht.Zeiten.Length} line(s), {bericht.Zeiten.Sum(z => z.Dauer.TotalMinutes)} minutes");

// Opened-ticket lock, logins, company data, connections.
clTicketGeoeffnet.SetTicketGeoeffnet(mitarbeiter, ticketID, true);
Console.WriteLine($"Opened by others: '{clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(0, ticketID).Trim()}'");
Console.WriteLine($"Employee login: {new clMitarbeiterLogin().Anmelden(login, "geheim").AnmeldungErfolgreich}");
var konten = new clOnlineAccountManager();
int konto = konten.UserSpeichern(adresse, 0, 0, true, "kunde" + login, false);
konten.ChangePasswort(konto, "kundenpw", false);
Console.WriteLine($"Customer login: {konten.LoginAdresse("kunde" + login, "kundenpw").Erfolgreich}");
Console.WriteLine($"Company: {new clMandant().LoadMandant().Firma}");
var verbindungen = new clVerbindungManager();
// Indexing [0] throws when GetList finds nothing for the address.
verbindungen.CreateConnection(adresse, verbindungen.GetList(adresse)[0].ID);
Console.WriteLine($"Connections of the address: {verbindungen.GetCountVerbindungen(adresse)}");
