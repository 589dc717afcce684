namespace Models.Mailmanagement
{
    /// <summary>
    /// A SELECT for a mail management card; @adresse is bound to AddressId.
    /// </summary>
    public class MailmanagementCardRequest
    {
        public string Sql { get; set; }
        public int AddressId { get; set; }
    }
}
