namespace Models
{
    /// <summary>
    /// Whether a workstep is calculated: 0 no, otherwise yes.
    /// </summary>
    public class WorkstepCalculateRequest : WorkstepSaveRequest
    {
        public int toCalculateState { get; set; }
    }
}
