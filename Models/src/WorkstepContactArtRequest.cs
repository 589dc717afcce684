namespace Models
{
    /// <summary>
    /// The new contact art (Ticket_Art) of a workstep.
    /// </summary>
    public class WorkstepContactArtRequest : WorkstepSaveRequest
    {
        public int contactArt { get; set; }
    }
}
