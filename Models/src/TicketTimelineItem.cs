using System;

namespace Models
{
    /// <summary>
    /// A booked time (table ticket_zeiten) with the names of its ticket and workstep.
    /// </summary>
    public class TicketTimelineItem
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string Note { get; set; }
        public string TicketDescription { get; set; }
        public string WorkstepDescription { get; set; }
    }
}
