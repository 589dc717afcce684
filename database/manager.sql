-- Manager database (the desktop's SQLAnbindung, db.Fremd): what the address sync reads.
CREATE DATABASE IF NOT EXISTS manager CHARACTER SET utf8mb4;
GRANT ALL PRIVILEGES ON manager.* TO 'ticketsystem'@'127.0.0.1';
USE manager;

CREATE TABLE IF NOT EXISTS adressen (
    Adresse INT AUTO_INCREMENT PRIMARY KEY,
    Mandant INT,
    Art INT,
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
