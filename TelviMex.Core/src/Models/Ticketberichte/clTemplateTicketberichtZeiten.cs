using System;

namespace TelviMex.Core.Models.Ticketberichte
{
    /// <summary>
    /// One line of a time report: a ticket time or a phone call without ticket.
    /// </summary>
    public class clTemplateTicketberichtZeiten
    {
        public int TicketsID { get; set; }
        public string Bezeichnung { get; set; }
        public DateTime Datum { get; set; }
        public TimeSpan Dauer { get; set; }
        public string Art { get; set; }
        public string MitarbeiterName { get; set; }
    }
}
