namespace Models
{
    /// <summary>
    /// The new name of a workstep or ticket.
    /// </summary>
    public class WorkstepDescriptionRequest
    {
        public string name { get; set; }
    }
}
