namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// Database settings: db_art and the connection string, both plain strings.
    /// </summary>
    public class SQL
    {
        public string db_art { get; set; }
        public string db_connstr { get; set; }
    }
}
