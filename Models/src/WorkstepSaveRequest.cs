namespace Models
{
    /// <summary>
    /// Names the workstep and its ticket that a saved value belongs to.
    /// </summary>
    public class WorkstepSaveRequest
    {
        public int workstepId { get; set; }
        public int ticketId { get; set; }
    }
}
