// Stand-in for Devart dotConnect for MySQL (not on NuGet): the members Services MYSQL.cs calls, handing on to MySqlConnector.
namespace Devart.Data.MySql
{
    public class MySqlParameter
    {
        public string ParameterName { get; }

        public object Value { get; }

        public MySqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }
}
