namespace TelviMex.Basic.DTO.Settings
{
    public class OpenAI
    {
        public bool Aktiviert { get; set; }
        public string ApiKey { get; set; }
        public string Model { get; set; } = "gpt-4o-mini";
        /// <summary>
        /// Base address of the OpenAI API; by default the stand-in stubs/RemoteServices on this machine.
        /// </summary>
        public string Endpoint { get; set; } = "http://127.0.0.1:5090/v1";
    }
}
