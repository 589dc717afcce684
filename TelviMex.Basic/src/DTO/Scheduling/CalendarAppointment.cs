namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// An appointment tied to an Outlook 365 event, with its attendees and an optional recurrence
    /// pattern.
    /// </summary>
    public class CalendarAppointment
    {
        public int ID { get; set; }
        public string Outlook365EventId { get; set; }
        /// <summary>
        /// In Outlook 365 the series master id links an occurrence to its series.
        /// </summary>
        public string Outlook365SeriesMasterId { get; set; }
        public string Subject { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }
        public string Body { get; set; }
        public string Importance { get; set; }
        public string ShowAs { get; set; }
        public string Organizer { get; set; }
        public bool IsOnlineMeeting { get; set; }
        public string OnlineMeetingUrl { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public DateTime LastModifiedDateTime { get; set; }
        public string ICalUId { get; set; }
        public bool HasAttachments { get; set; }
        /// <summary>
        /// Nullable, so an appointment may have no recurrence pattern.
        /// </summary>
        public int? RecurrencePatternId { get; set; }
        public bool IsCancelled { get; set; }
        public RecurrencePattern RecurrencePattern { get; set; }
        public List<Attendee> Attendees { get; set; }
    }
}
