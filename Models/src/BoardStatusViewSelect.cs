namespace Models
{
    /// <summary>
    /// Whether the ticket state Id is shown on the board.
    /// </summary>
    public class BoardStatusViewSelect
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
