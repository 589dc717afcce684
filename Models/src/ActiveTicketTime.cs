using System;

namespace Models
{
    /// <summary>
    /// A running time of the user with the names of its ticket and workstep.
    /// </summary>
    public class ActiveTicketTime
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public DateTime DateFrom { get; set; }
        public string TicketDescription { get; set; }
        public string WorkstepDescription { get; set; }
    }
}
