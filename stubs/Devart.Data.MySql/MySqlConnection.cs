// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members Services MYSQL.cs calls, handing on to MySqlConnector.
using System.Data.Common;

namespace Devart.Data.MySql
{
    public class MySqlConnection : IDisposable
    {
        internal MySqlConnector.MySqlConnection Inner { get; }

        public MySqlConnection(string connectionString)
        {
            // "License Key" is a key only the Devart driver knows; MySqlConnector refuses unknown keys.
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("License Key");
            Inner = new MySqlConnector.MySqlConnection(builder.ConnectionString);
        }

        public Task OpenAsync() => Inner.OpenAsync();

        public void Dispose() => Inner.Dispose();
    }
}
