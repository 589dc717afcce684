using System;

namespace Models
{
    /// <summary>
    /// An appointment of a workstep (tickets.Erinnerung) on a day.
    /// </summary>
    public class AppointmentItem
    {
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public DateTime Time { get; set; }
        public string Location { get; set; }
        public string TicketDescription { get; set; }
        public string WorkstepDescription { get; set; }
    }
}
