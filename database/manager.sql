-- Manager database (the desktop's SQLAnbindung, db.Fremd): what the address sync reads.
CREATE DATABASE IF NOT EXISTS manager CHARACTER SET utf8mb4;
GRANT ALL PRIVILEGES ON manager.* TO 'ticketsystem'@'127.0.0.1';
USE manager;

CREATE TABLE IF NOT EXISTS adressen (
    Adresse INT AUTO_INCREMENT PRIMARY KEY,
    Mandant INT,
    Art INT,
    Rechnungsanschrift INT,
    Vertreter INT,
    Mitarbeiter INT,
    Nummer VARCHAR(50),
    Suchbegriff VARCHAR(255),
    Anrede VARCHAR(50),
    Firma1 VARCHAR(255),
    Firma2 VARCHAR(255),
    Name VARCHAR(100),
    Vorname VARCHAR(100),
    Titel VARCHAR(50),
    Strasse VARCHAR(255),
    Land VARCHAR(100),
    Plz VARCHAR(20),
    Ort VARCHAR(100),
    `Plz-Postfach` VARCHAR(20),
    Postfach VARCHAR(50),
    Telefon VARCHAR(50),
    Telefon2 VARCHAR(50),
    Telefax VARCHAR(50),
    Handy VARCHAR(50),
    Bild1 VARCHAR(255),
    `E-Mail` VARCHAR(255),
    Internet VARCHAR(255),
    Notiz TEXT,
    Warnung TEXT,
    Lieferstop SMALLINT
);

CREATE TABLE IF NOT EXISTS Ansprechpartner (
    Zaehler INT AUTO_INCREMENT PRIMARY KEY,
    Adresse INT,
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

-- the sync sums inc_Min of the Art 12 rows up as WavMinuten
CREATE TABLE IF NOT EXISTS Auftrag (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Adresse1 INT,
    Art INT,
    inc_Min INT,
    Start DATETIME,
    ende DATETIME,
    storniert SMALLINT DEFAULT 0,
    Deaktiviert SMALLINT
);

-- the article list reads the Art 0 and 10 rows of its Mandant (ManagerMandant)
CREATE TABLE IF NOT EXISTS Artikel (
    Artikel INT AUTO_INCREMENT PRIMARY KEY,
    Mandant INT,
    Art INT,
    Artikelnummer VARCHAR(50),
    EANNummer VARCHAR(50),
    Bezeichnung VARCHAR(255),
    VK1 DOUBLE,
    VK2 DOUBLE
);

-- the mail library records a sent mail of a manager address here (Art 4), with its archive file as Dateiname
CREATE TABLE IF NOT EXISTS Dokument (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Adresse INT,
    Mitarbeiter INT,
    Titel VARCHAR(255),
    Dateiname VARCHAR(1000),
    Erfasst DATETIME,
    Uhrzeit DATETIME,
    Bemerkung LONGTEXT,
    Art INT
);
