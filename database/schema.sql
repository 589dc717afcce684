-- Ticket database of the ticket system (MariaDB), in its plainest working form: the tables and
-- columns that the server's SQL uses. App_Anmeldungen comes from Assets/sql/NewColumns.json at
-- start; the other App_* tables (dashboard, boards) are here.
CREATE DATABASE IF NOT EXISTS ticketsystem CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'ticketsystem'@'127.0.0.1' IDENTIFIED BY 'ticketsystem';
GRANT ALL PRIVILEGES ON ticketsystem.* TO 'ticketsystem'@'127.0.0.1';
USE ticketsystem;

CREATE TABLE IF NOT EXISTS mitarbeiter (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Vorname VARCHAR(100),
    Name VARCHAR(100),
    Anmeldename VARCHAR(255),
    E_Mail VARCHAR(255),
    Telefon VARCHAR(50),
    Telefax VARCHAR(50),
    Handy VARCHAR(50),
    Passwort VARCHAR(64),
    Art INT,
    Rechte TEXT,
    Color INT,
    Image LONGBLOB,
    Office365OdataDeltaLink TEXT,
    Fremd_ID INT
);

CREATE TABLE IF NOT EXISTS gruppen (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS gruppen_mitarbeiter (
    Gruppe INT,
    Mitarbeiter INT
);

CREATE TABLE IF NOT EXISTS adressen (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Fremd_ID INT,
    Nummer VARCHAR(50),
    Suchbegriff VARCHAR(255),
    Anrede VARCHAR(50),
    Firma1 VARCHAR(255),
    Firma2 VARCHAR(255),
    Titel VARCHAR(50),
    Vorname VARCHAR(100),
    Name VARCHAR(100),
    Strasse VARCHAR(255),
    Land VARCHAR(100),
    Plz VARCHAR(20),
    Ort VARCHAR(100),
    Telefon VARCHAR(50),
    Telefon2 VARCHAR(50),
    Telefax VARCHAR(50),
    Handy VARCHAR(50),
    EMail VARCHAR(255),
    Internet VARCHAR(255),
    Art INT,
    Mandant INT,
    Rechnungsanschrift INT,
    Vertreter INT,
    Mitarbeiter INT,
    Plz_Postfach VARCHAR(20),
    Postfach VARCHAR(50),
    Notiz TEXT,
    Warnung TEXT,
    Lieferstop SMALLINT,
    Bild1 VARCHAR(255),
    WavMinuten INT
);

CREATE TABLE IF NOT EXISTS ansprechpartner (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Fremd_ID INT,
    adresse INT,
    Anrede VARCHAR(50),
    Vorname VARCHAR(100),
    Name VARCHAR(100),
    Abteilung VARCHAR(100),
    Telefon VARCHAR(50),
    Handy VARCHAR(50),
    Titel VARCHAR(50),
    Funktion VARCHAR(100),
    EMail VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS OnlineAccounts (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    AdresseID INT,
    AnsprechpartnerID INT,
    Anmeldename VARCHAR(255),
    Passwort VARCHAR(255),
    NeuEingeben SMALLINT,
    Aktiv SMALLINT
);

CREATE TABLE IF NOT EXISTS ticket (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketNr VARCHAR(50),
    GUID VARCHAR(50),
    Bezeichnung VARCHAR(255),
    Datum DATETIME,
    LDatum DATETIME,
    LastUpdate DATETIME,
    Adresse INT,
    Mitarbeiter INT,
    Ersteller INT,
    Art INT,
    Status INT,
    Status_ID INT,
    Prioritaet VARCHAR(20),
    Abgeschlossen SMALLINT DEFAULT 0,
    OnlineFreigabe SMALLINT DEFAULT 0,
    Sichtbar SMALLINT DEFAULT 1,
    sort INT
);

-- worksteps
CREATE TABLE IF NOT EXISTS tickets (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TICKETID INT,
    Nr INT,
    Bezeichnung VARCHAR(255),
    Datum DATETIME,
    LastUpdate DATETIME,
    Adresse INT,
    Ansprechpartner INT,
    Bearbeiter INT,
    Typ INT,
    Kontaktart INT,
    Berechnen SMALLINT DEFAULT 0,
    Berechnen_prozent INT DEFAULT 0,
    Status INT DEFAULT 0,
    SollZeit INT,
    Erinnerung DATETIME,
    Termin_Ort VARCHAR(255),
    AutoErinnerung SMALLINT,
    Email_empfaenger VARCHAR(255),
    Email_CC VARCHAR(255),
    Ticket LONGTEXT,
    Ticket_text LONGTEXT,
    Bemerkung LONGTEXT,
    Bemerkung_text LONGTEXT
);

CREATE TABLE IF NOT EXISTS ticket_bearbeiter (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Ticket INT,
    Tickets INT,
    Mitarbeiter INT,
    Gruppe INT,
    Beobachter SMALLINT DEFAULT 0
);

CREATE TABLE IF NOT EXISTS TicketTexteHTML (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketID INT,
    TicketsID INT,
    Mitarbeiter INT,
    Datum DATETIME,
    Von VARCHAR(255),
    VonAdresse INT,
    Art INT,
    HTMLText LONGTEXT,
    PlainText LONGTEXT,
    Uebernommen SMALLINT,
    Anhang SMALLINT,
    Mail SMALLINT DEFAULT 0,
    MailID INT,
    Taetigkeit INT,
    Geloescht SMALLINT
);

CREATE TABLE IF NOT EXISTS Ticket_Anhaenge (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Ticket_ID INT,
    Tickets_ID INT,
    Bezeichnung VARCHAR(50),
    Identifikation VARCHAR(1000),
    Beschreibung VARCHAR(1000),
    Datum DATETIME,
    Anzahl DOUBLE,
    Berechnen SMALLINT,
    Mail INT,
    Mail_EntryID VARCHAR(255),
    SendWithNextEmail SMALLINT DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ticket_zeiten (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Ticket_ID INT,
    Tickets_ID INT,
    Mitarbeiter INT,
    Datum_von DATETIME,
    Datum_bis DATETIME,
    Dauer INT,
    Notiz TEXT,
    CustomInterval INT,
    Berechnet SMALLINT DEFAULT 0,
    Taetigkeit_ID INT,
    TicketArt INT,
    Adresse INT,
    Telefon_log INT
);

-- Art 0: ticket category, 255: deleted
CREATE TABLE IF NOT EXISTS Ticket_Art (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Art INT DEFAULT 0,
    Bezeichnung VARCHAR(255),
    Intervall INT,
    OberArt INT,
    Berechnen SMALLINT DEFAULT 0,
    Icon_index INT
);

CREATE TABLE IF NOT EXISTS ticket_status (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255),
    Abgeschlossen SMALLINT DEFAULT 0,
    Rueckmeldung SMALLINT DEFAULT 0,
    Geloescht SMALLINT,
    Sort INT,
    Status INT,
    AutomatischAbschliessen INT,
    Reaktionszeit INT
);

CREATE TABLE IF NOT EXISTS stichworte (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Art INT DEFAULT 0,
    Bezeichnung VARCHAR(255),
    color VARCHAR(20),
    Sort INT
);

CREATE TABLE IF NOT EXISTS nm_stichworte (
    Stichwort INT,
    TicketsID INT
);

CREATE TABLE IF NOT EXISTS taetigkeiten (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketsID INT,
    Bezeichnung VARCHAR(255),
    Abgeschlossen SMALLINT DEFAULT 0,
    Sort INT
);

CREATE TABLE IF NOT EXISTS Taetigkeiten_Vorlagen (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS Taetigkeiten_Vorlage (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    VorlageID INT,
    Bezeichnung VARCHAR(255),
    Sort INT
);

CREATE TABLE IF NOT EXISTS log (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Art INT,
    TicketID INT,
    TicketsID INT,
    Beschreibung VARCHAR(255),
    Angemeldet VARCHAR(255),
    Mitarbeiter INT,
    Datum DATETIME
);

CREATE TABLE IF NOT EXISTS Log_Mitarbeiter (
    Log_ID INT,
    Mitarbeiter INT,
    Gruppe INT,
    Gesehen SMALLINT,
    Geoeffnet SMALLINT
);

-- counters behind SYRINEX_GetNextNumber: Jahr 0 is the overall counter
CREATE TABLE IF NOT EXISTS Ticketnummern (
    Jahr INT PRIMARY KEY,
    Nummer INT NOT NULL
);

DELIMITER //
CREATE PROCEDURE IF NOT EXISTS SYRINEX_GetNextNumber(IN p_Jahr INT)
BEGIN
    INSERT INTO Ticketnummern (Jahr, Nummer) VALUES (COALESCE(p_Jahr, 0), 1)
        ON DUPLICATE KEY UPDATE Nummer = Nummer + 1;
    SELECT Nummer FROM Ticketnummern WHERE Jahr = COALESCE(p_Jahr, 0);
END //
DELIMITER ;

-- dashboard layout: a schema per employee (UserId NULL: for everyone with see_dashboard), its rows
-- and their items, addressed by the position in the row
CREATE TABLE IF NOT EXISTS App_Dashboard (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    UserId INT
);

CREATE TABLE IF NOT EXISTS App_Dashboard_Rows (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    DashboardId INT,
    Bezeichnung VARCHAR(255),
    Type INT,
    Position INT
);

CREATE TABLE IF NOT EXISTS App_Dashboard_Items (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    RowId INT,
    Position INT,
    ItemType INT,
    FunctionType INT,
    GraphType INT,
    AssignedEmployee INT
);

-- boards: templates of the board view (UserId NULL: public), their tag and employee filters, the
-- card fields shown (one row a template) and the states shown
CREATE TABLE IF NOT EXISTS App_Boards (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255),
    Icon VARCHAR(255),
    UserId INT,
    editorFilter VARCHAR(50),
    adjustColor TINYINT(1)
);

CREATE TABLE IF NOT EXISTS App_Boards_Tags (
    TagId INT,
    BoardId INT
);

CREATE TABLE IF NOT EXISTS App_Boards_Employees (
    UserId INT,
    BoardId INT
);

CREATE TABLE IF NOT EXISTS App_Boards_Views (
    BoardId INT,
    Tags TINYINT(1),
    Priority TINYINT(1),
    TicketNumber TINYINT(1),
    Customer TINYINT(1),
    Activities TINYINT(1),
    Employees TINYINT(1),
    Attachments TINYINT(1),
    TargetCurrentTime TINYINT(1)
);

CREATE TABLE IF NOT EXISTS App_Boards_Status_View (
    BoardId INT,
    StatusId INT,
    Active TINYINT(1)
);

-- Desktop core (TelviMex.Core) only: states' definitions, opened-ticket locks, company data,
-- connections, phone calls, chat; TicketTexte is the old name its text list and the mail relay
-- still read (RtfText: the entry's HTML).
CREATE TABLE IF NOT EXISTS Ticket_StatusDefinition (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS GeoeffneteTickets (
    MitarbeiterID INT,
    TicketID INT,
    Datum DATETIME
);

CREATE TABLE IF NOT EXISTS Mandant (
    Firma VARCHAR(255),
    Strasse VARCHAR(255),
    PLZ VARCHAR(20),
    Ort VARCHAR(100),
    Land VARCHAR(100),
    Bild TEXT,
    Telefon VARCHAR(50),
    Email VARCHAR(255),
    URL VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS VerbindungenNeu (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    AdresseID INT,
    ParentID INT,
    Art INT,
    Bezeichnung VARCHAR(255),
    Inhalt TEXT,
    Sort INT
);

CREATE TABLE IF NOT EXISTS Telefon_log (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Adresse INT,
    Ticket_ID INT,
    Tickets_ID INT,
    Mitarbeiter INT,
    TicketArt INT,
    Datum_von DATETIME,
    Datum_bis DATETIME,
    Bemerkung_Ueberschrift VARCHAR(255),
    Bemerkung TEXT
);

CREATE TABLE IF NOT EXISTS Chat (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketsID INT,
    von_Mitarbeiter INT,
    Datum DATETIME,
    nachricht_rtf LONGTEXT,
    nachricht_txt LONGTEXT,
    Uebernommen SMALLINT
);

CREATE OR REPLACE VIEW TicketTexte AS SELECT tt.*, tt.HTMLText AS RtfText FROM TicketTexteHTML tt;

-- E-mail (TelviMex.Mail): mailboxes with their incoming (Eingang_) and outgoing (Ausgang_)
-- server logins (Protokoll 0: IMAP, 1: POP3; Mitarbeiter NULL: a mailbox for everyone; Regeln: the
-- rules as XML), the employees and groups its imported tickets go to, its folders and their filters;
-- the mail templates (in the order of Nr); Emails: the mails imported (UID on the server, Postfach, Ordner) and sent.
CREATE TABLE IF NOT EXISTS Emailpostfach (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255),
    Emailadresse VARCHAR(255),
    Mitarbeiter INT,
    Protokoll INT DEFAULT 0,
    Eingang_Server VARCHAR(255),
    Eingang_Port INT,
    Eingang_Benutzer VARCHAR(255),
    Eingang_Passwort VARCHAR(255),
    Eingang_SSL SMALLINT DEFAULT 0,
    Eingang_STARTTLS SMALLINT DEFAULT 0,
    Ausgang_Server VARCHAR(255),
    Ausgang_Port INT,
    Ausgang_Benutzer VARCHAR(255),
    Ausgang_Passwort VARCHAR(255),
    Ausgang_SSL SMALLINT DEFAULT 0,
    Ausgang_STARTTLS SMALLINT DEFAULT 0,
    MailArchiv VARCHAR(1000),
    StandardEmailvorlage INT,
    TicketDefaultArt INT,
    AutoImport SMALLINT DEFAULT 0,
    AutoResponseSenden SMALLINT DEFAULT 0,
    AutoResponseVorlageID INT,
    Regeln TEXT,
    OAUTH2_ClientID VARCHAR(255),
    OAUTH2_TenantID VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS Emailpostfach_Bearbeiter (
    Postfach INT,
    Mitarbeiter INT,
    Gruppe INT
);

CREATE TABLE IF NOT EXISTS Emailordner (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Postfach INT,
    Bezeichnung VARCHAR(255),
    Sort INT
);

CREATE TABLE IF NOT EXISTS Emailordner_Filter (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    EmailordnerID INT,
    Absender VARCHAR(255),
    Betreff VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS Mail_Vorlagen (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Nr INT,
    Bezeichnung VARCHAR(255),
    Betreff VARCHAR(255),
    Absender VARCHAR(255),
    InhaltHTML LONGTEXT
);

CREATE TABLE IF NOT EXISTS Emails (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Ordner INT,
    Empfangen DATETIME,
    ArchivPfad VARCHAR(1000),
    Gesendet SMALLINT DEFAULT 0,
    UID VARCHAR(255),
    Postfach INT,
    Betreff VARCHAR(255),
    Von VARCHAR(1000),
    An TEXT,
    Inhalt LONGTEXT,
    HatAnhang SMALLINT DEFAULT 0,
    MessageID VARCHAR(1000),
    MitarbeiterID INT,
    AdresseID INT
);

-- Blocklist of the mail import (TelviMex.Mail BlocklistManager): a sender address or "@domain", or an address whose
-- e-mail and contact persons' e-mails are blocked.
CREATE TABLE IF NOT EXISTS Blacklist (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Absender VARCHAR(255),
    comment VARCHAR(1000),
    AdresseID INT
);

-- Scheduling (TelviMex.Basic): v1 (SchedulingHelper, raw SQL) and v2 (DatabaseScheduler, SqlKata, filled by the
-- Office 365 calendar sync) share the table appointments, each with its own columns; v2 adds recurrence patterns
-- and attendees.
CREATE TABLE IF NOT EXISTS appointments (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Type INT,
    Subject VARCHAR(255),
    StartDate DATETIME,
    EndDate DATETIME,
    AllDay BOOLEAN,
    ResourceID INT,
    ResourceIDs TEXT,
    Description TEXT,
    Status INT,
    Label INT,
    RecurrenceInfo TEXT,
    ReminderInfo TEXT,
    TimeZoneId VARCHAR(100),
    Location VARCHAR(255),
    OutlookEntryID VARCHAR(255),
    QueryStartDate DATETIME,
    QueryEndDate DATETIME,
    TicketsID INT,
    Outlook365CalendarId VARCHAR(255),
    Outlook365EventId VARCHAR(255),
    Outlook365EventUniqueId VARCHAR(255),
    Outlook365LastChangedUTC DATETIME,
    SchedulerLastChangedUTC DATETIME,
    IsAllDay BOOLEAN,
    Body LONGTEXT,
    Importance VARCHAR(20),
    ShowAs VARCHAR(20),
    Organizer VARCHAR(255),
    IsOnlineMeeting BOOLEAN,
    OnlineMeetingUrl TEXT,
    ReminderMinutesBeforeStart INT,
    CreatedDateTime DATETIME,
    LastModifiedDateTime DATETIME,
    ICalUId VARCHAR(255),
    HasAttachments BOOLEAN,
    RecurrencePatternId INT,
    IsCancelled BOOLEAN
);

CREATE TABLE IF NOT EXISTS recurrencepatterns (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    PatternType VARCHAR(50),
    Recurrence_interval INT,
    DaysOfWeek VARCHAR(100),
    DayOfMonth INT,
    Month INT,
    StartDate DATETIME,
    EndDate DATETIME,
    NumberOfOccurrences INT
);

CREATE TABLE IF NOT EXISTS attendees (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    AppointmentId INT,
    Email VARCHAR(255),
    Name VARCHAR(255),
    ResponseStatus VARCHAR(50),
    ResponseRequested BOOLEAN
);
