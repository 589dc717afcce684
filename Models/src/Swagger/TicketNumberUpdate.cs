namespace Models.Swagger
{
    /// <summary>
    /// Template of the ticket number, e.g. "{Nummer}".
    /// </summary>
    public class TicketNumberUpdate
    {
        public string Template { get; set; }
    }
}
