// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members 004 MYSQL.cs calls, handing on to MySqlConnector.
namespace Devart.Data.MySql
{
    public class MySqlDataAdapter : IDisposable
    {
        private readonly MySqlConnector.MySqlDataAdapter _inner;

        public MySqlDataAdapter(MySqlCommand command)
        {
            _inner = new MySqlConnector.MySqlDataAdapter(command.Inner);
        }

        public void Dispose() => _inner.Dispose();
    }
}
