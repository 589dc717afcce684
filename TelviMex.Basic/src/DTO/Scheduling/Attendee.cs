namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// One attendee of an appointment, linked through AppointmentId.
    /// </summary>
    public class Attendee
    {
        public int ID { get; set; }
        public int AppointmentId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string ResponseStatus { get; set; }
        public bool ResponseRequested { get; set; }
    }
}
