namespace Models
{
    /// <summary>
    /// The new art (Ticket_Art) of a workstep.
    /// </summary>
    public class WorkstepArtRequest : WorkstepSaveRequest
    {
        public int artId { get; set; }
    }
}
