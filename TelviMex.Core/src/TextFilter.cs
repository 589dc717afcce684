namespace TelviMex.Core
{
    /// <summary>
    /// No explicit values, so members number from 0 in declaration order.
    /// </summary>
    public enum TextFilter
    {
        Keiner,
        EigeneEinträge,
        Emails,
        Notizen,
        VonAdresse
    }
}
