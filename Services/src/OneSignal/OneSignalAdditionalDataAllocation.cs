namespace OneSignal
{
    /// <summary>
    /// Push data with reason TicketAllocationChange; ticketId names the ticket concerned.
    /// </summary>
    public class OneSignalAdditionalDataAllocation : OneSignalAdditionalData
    {
        public OneSignalAdditionalDataAllocation() : base(NotificationReason.TicketAllocationChange) { }

        public int ticketId { get; set; }
    }
}
