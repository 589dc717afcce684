namespace Models
{
    /// <summary>
    /// A ticket to create with its first workstep, its editors and an optional first text.
    /// </summary>
    public class NewTicket
    {
        public string Description { get; set; }
        public int AddressId { get; set; }
        public int ContactPersonId { get; set; }
        public int ArtId { get; set; }
        public int ContactArtId { get; set; }
        public int Priority { get; set; }
        public int[] Employees { get; set; }
        public int[] Groups { get; set; }
        public string HtmlText { get; set; }
        public string PlainText { get; set; }
    }
}
