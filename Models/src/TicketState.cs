namespace Models
{
    /// <summary>
    /// A ticket state (table Ticket_Status). Closed marks a finished ticket, Wait a ticket that
    /// waits for feedback.
    /// </summary>
    public class TicketState
    {
        public TicketState(int id, string description, bool closed, bool wait)
        {
            Id = id;
            Description = description;
            Closed = closed;
            Wait = wait;
        }

        public int Id { get; set; }
        public string Description { get; set; }
        public bool Closed { get; set; }
        public bool Wait { get; set; }
    }
}
