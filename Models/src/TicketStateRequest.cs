namespace Models
{
    /// <summary>
    /// The new state (ticket_status) of a ticket.
    /// </summary>
    public class TicketStateRequest
    {
        public int ticketId { get; set; }
        public int stateId { get; set; }
    }
}
