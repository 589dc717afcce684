namespace Models
{
    /// <summary>
    /// Whether the card field Name is shown on the board.
    /// </summary>
    public class BoardCardView
    {
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
