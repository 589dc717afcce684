namespace TelviMex.Basic.DTO
{
    /// <summary>
    /// No explicit values, so members number from 0 in declaration order.
    /// </summary>
    public enum MessageType
    {
        UserMessage,
        AcisstenMessage
    }
}
