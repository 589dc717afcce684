namespace TelviMex.Basic.DTO.Settings
{
    public class Office365API
    {
        public string tenantId { get; set; }
        public string clientId { get; set; }
        public string clientSecret { get; set; }
    }
}
