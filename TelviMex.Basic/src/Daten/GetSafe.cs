/*
 * Turns values read from database rows into plain .NET values, mapping DBNull to a default: 0,
 * false, null, 0.0 or DateTime.MinValue.
 */
namespace TelviMex.Basic.Daten
{
	public class GetSafe
	{
		public static int Int(object o)
		{
			if (o == DBNull.Value || o == null) return 0;
			// Parses the text form, so a value like 3.5 or "abc" yields 0 instead of throwing.
			if (int.TryParse(o.ToString(), out int i))
				return i;
			else
				return 0;
		}

		public static DateTime Date(object o)
		{
			if (o != DBNull.Value) return Convert.ToDateTime(o);
			return DateTime.MinValue;
		}

		public static string? Str(object o)
		{
			if (o != DBNull.Value) return Convert.ToString(o);
			return null;
		}

		public static bool Bool(object o)
		{
			if (o == DBNull.Value || o == null) return false;
			return Convert.ToBoolean(o);
		}

		public static double Dbl(object o)
		{
			if (o != DBNull.Value) return Convert.ToDouble(o);
			return 0;
		}
	}
}
