namespace OneSignal
{
    /// <summary>
    /// Push data with reason Desktop, naming the ticket and its workstep.
    /// </summary>
    public class OneSignalAdditionalDataDesktopChange : OneSignalAdditionalData
    {
        public OneSignalAdditionalDataDesktopChange() : base(NotificationReason.Desktop) { }

        public int ticketId { get; set; }

        public int workstepId { get; set; }
    }
}
