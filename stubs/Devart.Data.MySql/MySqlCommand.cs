// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members Services MYSQL.cs calls, handing on to MySqlConnector.
using System.Data;
using System.Data.Common;

namespace Devart.Data.MySql
{
    public class MySqlCommand : IDisposable
    {
        internal MySqlConnector.MySqlCommand Inner { get; }

        public MySqlParameterCollection Parameters { get; }

        public MySqlCommand(string sql, MySqlConnection connection)
        {
            Inner = new MySqlConnector.MySqlCommand(sql, connection.Inner);
            Parameters = new MySqlParameterCollection(Inner.Parameters);
        }

        /// <summary>
        /// The rows come through a table without key columns: MySqlConnector's reader marks a table's primary key
        /// column as a key, and DataTable.Load (MYSQL.cs) would then keep only the last of the rows that repeat
        /// it, as a join gives them (a log entry once per employee); SQL Server's reader marks none.
        /// </summary>
        public Task<DbDataReader> ExecuteReaderAsync()
        {
            var table = new DataTable();
            using (var adapter = new MySqlConnector.MySqlDataAdapter(Inner))
            {
                adapter.Fill(table);
            }
            return Task.FromResult<DbDataReader>(table.CreateDataReader());
        }

        public Task<object> ExecuteScalarAsync() => Inner.ExecuteScalarAsync();

        public Task<int> ExecuteNonQueryAsync() => Inner.ExecuteNonQueryAsync();

        public void Dispose() => Inner.Dispose();
    }
}
