namespace Services
{
    /// <summary>
    /// Rewrites texts with OpenAI for the clients (singleton).
    /// </summary>
    public class OpenAiManager
    {
    }
}
