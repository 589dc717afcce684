// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members Services MYSQL.cs calls, handing on to MySqlConnector.
namespace Devart.Data.MySql
{
    /// <summary>
    /// MYSQL.cs makes one and disposes it; the rows come through MySqlCommand.ExecuteReaderAsync.
    /// </summary>
    public class MySqlDataAdapter : IDisposable
    {
        public MySqlDataAdapter(MySqlCommand command)
        {
        }

        public void Dispose()
        {
        }
    }
}
