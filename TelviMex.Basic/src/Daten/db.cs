/*
 * Holds two shared Database instances, each created with no connection settings on first access.
 */
namespace TelviMex.Basic.Daten
{
	public class db
	{
		private static readonly Lazy<Database> _ticket = new Lazy<Database>(() => new Database());

		public static Database Ticket => _ticket.Value;

		private static readonly Lazy<Database> _manager = new Lazy<Database>(() => new Database());

		public static Database Manager => _manager.Value;
	}
}
