namespace Models
{
    /// <summary>
    /// Target time and booked time in minutes of a ticket's latest workstep with a target time.
    /// </summary>
    public class BoardTargetTimeResponse
    {
        public int StatusId { get; set; }
        public int TicketId { get; set; }
        public int TargetTime { get; set; }
        public int CurrentTime { get; set; }
    }
}
