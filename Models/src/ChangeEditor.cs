namespace Models
{
    /// <summary>
    /// Adds (IsAdd) or removes the employee or group (IsEmployee) Id as editor or observer of a
    /// workstep.
    /// </summary>
    public class ChangeEditor
    {
        public int Id { get; set; }
        public int WorkstepId { get; set; }
        public int TicketId { get; set; }
        public bool IsObserver { get; set; }
        public bool IsEmployee { get; set; }
        public bool IsAdd { get; set; }
    }
}
