namespace OneSignal
{
    /// <summary>
    /// Push data with reason AppointmentChange; time is the appointment start and workstepId its
    /// workstep.
    /// </summary>
    public class OneSignalAdditionalDataAppointmentChange : OneSignalAdditionalData
    {
        public OneSignalAdditionalDataAppointmentChange() : base(NotificationReason.AppointmentChange) { }

        public int workstepId { get; set; }

        public DateTime time { get; set; }
    }
}
