-- Ticket database of the ticket system (MariaDB), in its plainest working form: the tables and
-- columns that the server's SQL uses. Tables of the server's own (App_*) come from
-- Assets/sql/NewColumns.json at start.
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
    Passwort VARCHAR(64),
    Art INT,
    Rechte TEXT
);

CREATE TABLE IF NOT EXISTS ticket (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Bezeichnung VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS tickets (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TICKETID INT,
    Erinnerung DATETIME,
    AutoErinnerung SMALLINT
);

CREATE TABLE IF NOT EXISTS ticket_bearbeiter (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Tickets INT,
    Mitarbeiter INT,
    Gruppe INT
);

CREATE TABLE IF NOT EXISTS log (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    TicketID INT,
    TicketsID INT,
    Beschreibung VARCHAR(255),
    Angemeldet VARCHAR(255),
    Datum DATETIME
);

CREATE TABLE IF NOT EXISTS Log_Mitarbeiter (
    Log_ID INT,
    Mitarbeiter INT,
    Gesehen SMALLINT
);
