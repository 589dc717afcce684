namespace TelviMex.Basic.DTO.Settings
{
    public class Office365API
    {
        public string tenantId { get; set; }
        public string clientId { get; set; }
        public string clientSecret { get; set; }
        // Microsoft sign-in and Graph: by default the stand-in for both (stubs/RemoteServices).
        public string authorityHost { get; set; } = "https://localhost:5091/";
        public string graphBaseUrl { get; set; } = "https://localhost:5091/v1.0";
    }
}
