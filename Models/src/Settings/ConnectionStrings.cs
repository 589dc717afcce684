namespace Models.Settings
{
    /// <summary>
    /// Connection strings of the ticket system and the manager database.
    /// </summary>
    public struct ConnectionStrings
    {
        public string ticketsystem { get; set; }
        public string manager { get; set; }
    }
}
