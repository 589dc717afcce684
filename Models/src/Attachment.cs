using System;

namespace Models
{
    /// <summary>
    /// An attachment of a ticket (table Ticket_Anhaenge).
    /// </summary>
    public class Attachment
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
    }
}
