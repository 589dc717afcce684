namespace Models
{
    /// <summary>
    /// The new priority of a ticket: 1 low, 2 medium, 3 high.
    /// </summary>
    public class TicketPriorityRequest
    {
        public int ticketId { get; set; }
        public int priority { get; set; }
    }
}
