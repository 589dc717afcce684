namespace TelviMex.Basic.DTO.User
{
    /// <summary>
    /// A user with e-mail and the stored Office 365 OData delta link.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string E_Mail { get; set; }
        public string Office365OdataDeltaLink { get; set; }
    }
}
