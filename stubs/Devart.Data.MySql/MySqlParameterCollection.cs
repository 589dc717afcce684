// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members Services MYSQL.cs calls, handing on to MySqlConnector.
namespace Devart.Data.MySql
{
    public class MySqlParameterCollection
    {
        private readonly MySqlConnector.MySqlParameterCollection _inner;

        internal MySqlParameterCollection(MySqlConnector.MySqlParameterCollection inner)
        {
            _inner = inner;
        }

        public void Add(MySqlParameter parameter) => _inner.Add(new MySqlConnector.MySqlParameter(parameter.ParameterName, parameter.Value));

        public void Clear() => _inner.Clear();
    }
}
