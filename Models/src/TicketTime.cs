using System;

namespace Models
{
    /// <summary>
    /// A booked time of a workstep (table ticket_zeiten); DateTo is null while it runs.
    /// </summary>
    public class TicketTime
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public int EmployeeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string Note { get; set; }
        public int TaskId { get; set; }
        public int Interval { get; set; }
        public int Calculate { get; set; }
    }
}
