namespace OneSignal
{
    /// <summary>
    /// Push data with reason ContentAdd, naming the ticket and its workstep.
    /// </summary>
    public class OneSignalAdditionalDataContentAdd : OneSignalAdditionalData
    {
        public OneSignalAdditionalDataContentAdd() : base(NotificationReason.ContentAdd) { }
        public int ticketId { get; set; }
        public int workstepId { get; set; }
    }
}
