namespace Models
{
    /// <summary>
    /// SMTP settings of the server's own mails (appsettings section Mail). IsCustom selects these
    /// settings instead of the default sender.
    /// </summary>
    public class EmailSettings
    {
        public bool IsCustom { get; set; }
        public string Mailaddress { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public bool SSL { get; set; }
        public string Sender { get; set; }
    }
}
