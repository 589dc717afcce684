namespace Models.Settings
{
    /// <summary>
    /// Another name under which the server is reached.
    /// </summary>
    public class ServerAlias
    {
    }
}
