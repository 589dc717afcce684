using System;

namespace Models
{
    /// <summary>
    /// A workstep (table tickets) of a ticket, with its art, contact art and contact person.
    /// </summary>
    public class WorkStepBase
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public string Description { get; set; }
        public int ArtId { get; set; }
        public string ArtDescription { get; set; }
        public int ContactArtId { get; set; }
        public string ContactArtDescription { get; set; }
        public int ContactPersonId { get; set; }
        public string ContactPersonName { get; set; }
        public int Process { get; set; }
        public int ToCalculate { get; set; }
        public int TargetTime { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
