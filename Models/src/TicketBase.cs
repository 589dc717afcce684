using System;

namespace Models
{
    /// <summary>
    /// A ticket (table ticket) as the ticket lists show it.
    /// </summary>
    public class TicketBase
    {
        public int Id { get; set; }
        public string TicketNr { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Priority { get; set; }
        public int StateId { get; set; }
        public bool Closed { get; set; }
        public bool OnlineRelease { get; set; }
        public int AddressId { get; set; }
        public string Customer { get; set; }
    }
}
