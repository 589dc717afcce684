namespace Models
{
    /// <summary>
    /// A ticket report as HTML, to be saved as PDF file FileName at the ticket.
    /// </summary>
    public class TicketReportRequest
    {
        public int ticketId { get; set; }
        public int workstepId { get; set; }
        public string FileName { get; set; }
        public string Html { get; set; }
    }
}
