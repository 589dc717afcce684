namespace OneSignal
{
    /// <summary>
    /// Push data with reason StateChange; ticketId names the ticket concerned.
    /// </summary>
    public class OneSignalAdditionalDataStateChange : OneSignalAdditionalData
    {
        public OneSignalAdditionalDataStateChange() : base(NotificationReason.StateChange) { }

        public int ticketId { get; set; }
    }
}
