using System;
using System.Collections.Generic;
using Models.Super;

namespace Models
{
    /// <summary>
    /// A ticket card on a board with its employees, tasks and tag ids.
    /// </summary>
    public class BoardTicket
    {
        /// <summary>
        /// Tasks and tags are not set here, so they stay null until assigned. Employees holds the
        /// same list object the caller passed, so later changes to that list show on the ticket.
        /// </summary>
        public BoardTicket(int ID, int Status, bool Closed, string TicketNr, DateTime Date, string Description, string Customer, DateTime LastUpdate, int SortNumber, int AttachmentCount, List<Person> Employees, string Priority, bool HasTargetTime)
        {
            Id = ID;
            this.Status = Status;
            this.Closed = Closed;
            this.TicketNr = TicketNr;
            this.Date = Date;
            this.Description = Description;
            this.Customer = Customer;
            this.LastUpdate = LastUpdate;
            this.SortNumber = SortNumber;
            this.AttachmentCount = AttachmentCount;
            this.Employees = Employees;
            this.Priority = Priority;
            this.HasTargetTime = HasTargetTime;
        }

        public int Id { get; set; }
        public int Status { get; set; }
        public bool Closed { get; set; }
        public string TicketNr { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public string Customer { get; set; }
        public DateTime LastUpdate { get; set; }
        public int SortNumber { get; set; }
        public int AttachmentCount { get; set; }
        public List<Person> Employees { get; set; }
        public string Priority { get; set; }
        public bool HasTargetTime { get; set; }
        /// <summary>
        /// Null after construction. Code reading Tasks or tags must handle null.
        /// </summary>
        public List<WTask> Tasks { get; set; }
        public List<int> tags { get; set; }
    }
}
