namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// Scheduler appointment. Nearly every field is nullable, so unset values stay null instead of
    /// taking type defaults.
    /// </summary>
    public class CustomAppointment
    {
        public int ID { get; set; }
        public int? Type { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// The query range is kept apart from the appointment's own StartDate and EndDate.
        /// </summary>
        public DateTime? QueryStartDate { get; set; }
        public DateTime? QueryEndDate { get; set; }
        public bool? AllDay { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        public int? Label { get; set; }
        public int? ResourceID { get; set; }
        public string ResourceIDs { get; set; }
        public string ReminderInfo { get; set; }
        public string RecurrenceInfo { get; set; }
        public string TimeZoneId { get; set; }
        public int? TicketsId { get; set; }
        public string OutlookEntryID { get; set; }
        public string Outlook365CalendarId { get; set; }
        public string Outlook365EventId { get; set; }
        public string Outlook365EventUniqueId { get; set; }
        /// <summary>
        /// Separate UTC change stamps for the scheduler side and the Outlook 365 side.
        /// </summary>
        public DateTime? SchedulerLastChangedUTC { get; set; }
        public DateTime? Outlook365LastChangedUTC { get; set; }
    }
}
