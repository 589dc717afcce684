using System;

namespace Models
{
    /// <summary>
    /// A text entry found by the quick search, with its ticket.
    /// </summary>
    public class ContentQuickSearch
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public string TicketNr { get; set; }
        public string TicketDescription { get; set; }
        public string PlainText { get; set; }
        public DateTime Date { get; set; }
    }
}
