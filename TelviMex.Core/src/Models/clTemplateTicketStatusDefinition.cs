namespace TelviMex.Core.Models
{
    /// <summary>
    /// One row of Ticket_StatusDefinition.
    /// </summary>
    public class clTemplateTicketStatusDefinition
    {
        public int ID { get; set; }
        public string Bezeichnung { get; set; }
    }
}
