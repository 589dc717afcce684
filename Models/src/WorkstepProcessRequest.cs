namespace Models
{
    /// <summary>
    /// The new progress of a workstep.
    /// </summary>
    public class WorkstepProcessRequest : WorkstepSaveRequest
    {
        public int process { get; set; }
    }
}
