using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TicketsystemAPI.Tests;

/// <summary>
/// The MariaDB instance that database/start-db.sh starts (TICKETSYSTEM_DB overrides it).
/// </summary>
public static class TestDatabase
{
    /// <summary>
    /// TICKETSYSTEM_DB replaces the whole connection string, not single parts of it.
    /// </summary>
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("TICKETSYSTEM_DB") ?? "Server=127.0.0.1;Port=3307;Database=ticketsystem;User ID=ticketsystem;Password=ticketsystem";

    /// <summary>
    /// Opens a new connection for every call. Returns the first column of the first row, or null
    /// when there is no row.
    /// </summary>
    public static async Task<object> Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        await using var connection = new MySqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        return await command.ExecuteScalarAsync();
    }

    /// <summary>
    /// last_insert_id only sees inserts on its own connection, so both statements are sent as one
    /// command.
    /// </summary>
    public static async Task<int> Insert(string sql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt32(await Scalar(sql + "; select last_insert_id()", parameters));
}
