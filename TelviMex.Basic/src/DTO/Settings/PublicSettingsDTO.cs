namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// Every group is created up front, so callers can set fields without null checks. SQL and
    /// SQLAnbindung share one type.
    /// </summary>
    public class PublicSettingsDTO
    {
        public Allgemein Allgemein { get; set; } = new();
        public AnhaengePfad AnhaengePfad { get; set; } = new();
        public SerializableFont DefaultFont { get; set; } = new();
        public Office365API Office365API { get; set; } = new();
        public OpenAI OpenAI { get; set; } = new();
        public SQL SQL { get; set; } = new();
        public SQL SQLAnbindung { get; set; } = new();
        public TicketApp TicketApp { get; set; } = new();
    }
}
