namespace Models
{
    /// <summary>
    /// A ticket tag (table stichworte) with its color.
    /// </summary>
    public class TicketTag
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
    }
}
