namespace VB
{
    /// <summary>
    /// The ticket database under the name the converted code still uses.
    /// </summary>
    public class db
    {
        public static TelviMex.Core.datenbank Ticket => TelviMex.Core.db.Ticket;
    }
}
