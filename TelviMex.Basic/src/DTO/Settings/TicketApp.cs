namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// Host and login data for the ticket app.
    /// </summary>
    public class TicketApp
    {
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
