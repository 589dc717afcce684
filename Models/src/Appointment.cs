namespace Models
{
    /// <summary>
    /// The appointment of a workstep; the time is an ISO 8601 string.
    /// </summary>
    public class Appointment
    {
        public bool Active { get; set; }
        public string TimeAsIsoString { get; set; }
        public string Location { get; set; }
    }
}
