using System.Runtime.CompilerServices;
using MySqlConnector;
using TelviMex.Basic;

// The core keeps one connection object and its parameters per process (db.Ticket): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelviMex.Core.Tests;

/// <summary>
/// Points the core's settings (SQL, SQLAnbindung, attachment folder) at the MariaDB instance that
/// database/start-db.sh starts (TICKETSYSTEM_DB overrides it), and writes test input there.
/// </summary>
public static class CoreDatabase
{
    public static readonly MySqlConnectionStringBuilder Ticket = new(Environment.GetEnvironmentVariable("TICKETSYSTEM_DB")
        ?? "Server=127.0.0.1;Port=3307;Database=ticketsystem;User ID=ticketsystem;Password=ticketsystem");

    public static readonly MySqlConnectionStringBuilder Manager = new(Ticket.ConnectionString) { Database = "manager" };

    public static readonly string Folder = Directory.CreateTempSubdirectory("TelviMex.Core.Tests").FullName;

    [ModuleInitializer]
    internal static void Einstellungen()
    {
        PublicSettings.Initialize(Folder, false);
        PublicSettings.Instance.SQL.db_art = "my";
        PublicSettings.Instance.SQL.db_connstr = Ticket.ConnectionString + ";";
        PublicSettings.Instance.SQLAnbindung.db_art = "my";
        PublicSettings.Instance.SQLAnbindung.db_connstr = Manager.ConnectionString + ";";
        PublicSettings.Instance.AnhaengePfad.Pfad = Path.Combine(Folder, "Anhaenge");
        TelviMex.Basic.Daten.db.Ticket.ConnectionString = Ticket.ConnectionString;
    }

    /// <summary>A name no earlier run has used.</summary>
    public static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..10];

    /// <summary>Runs the statement on the ticket database; an insert gives its new ID.</summary>
    public static int Insert(string sql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID()", parameters));

    public static object Scalar(string sql, params (string Name, object Value)[] parameters) => Run(Ticket, sql, parameters);

    public static int InsertManager(string sql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt32(Run(Manager, sql + "; SELECT LAST_INSERT_ID()", parameters));

    public static int Mitarbeiter(string passwort = null) =>
        Insert("Insert Into mitarbeiter (Vorname,Name,Anmeldename,Passwort) VALUES ('Erika',@Name,@Anmeldename,@Passwort)",
            ("@Name", Unique("Muster")), ("@Anmeldename", Unique("login")), ("@Passwort", passwort));

    public static int Adresse() => Insert("Insert Into adressen (Suchbegriff) VALUES (@S)", ("@S", Unique("ADR")));

    private static object Run(MySqlConnectionStringBuilder database, string sql, (string Name, object Value)[] parameters)
    {
        using var connection = new MySqlConnection(database.ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command.ExecuteScalar();
    }
}
