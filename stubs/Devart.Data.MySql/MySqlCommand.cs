// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members 004 MYSQL.cs calls, handing on to MySqlConnector.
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

        public async Task<DbDataReader> ExecuteReaderAsync() => await Inner.ExecuteReaderAsync();

        public Task<object> ExecuteScalarAsync() => Inner.ExecuteScalarAsync();

        public Task<int> ExecuteNonQueryAsync() => Inner.ExecuteNonQueryAsync();

        public void Dispose() => Inner.Dispose();
    }
}
