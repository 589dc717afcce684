namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// Recurrence rule. Day, month, dates and occurrence count are nullable, so each may be unset.
    /// </summary>
    public class RecurrencePattern
    {
        public int ID { get; set; }
        public string PatternType { get; set; }
        public int Recurrence_interval { get; set; }
        public string DaysOfWeek { get; set; }
        public int? DayOfMonth { get; set; }
        public int? Month { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
    }
}
