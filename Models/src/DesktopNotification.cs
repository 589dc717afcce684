namespace Models
{
    /// <summary>
    /// A change made in the desktop program (table Log) for one employee to be notified.
    /// </summary>
    public class DesktopNotification
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TicketId { get; set; }
        public int WorkstepId { get; set; }
        public string LogDescription { get; set; }
        public string TicketDescription { get; set; }
        public string LogCreater { get; set; }
    }
}
