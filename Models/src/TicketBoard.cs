using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// One board column per ticket state. Tickets holds the loaded page, TicketCount all tickets
    /// of the state.
    /// </summary>
    public struct TicketBoard
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public List<BoardTicket> Tickets { get; set; }
        public int TicketCount { get; set; }
    }
}
