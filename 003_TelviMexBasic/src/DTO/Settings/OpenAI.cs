namespace TelviMex.Basic.DTO.Settings
{
    public class OpenAI
    {
        public bool Aktiviert { get; set; }
    }
}
