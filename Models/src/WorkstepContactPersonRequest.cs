namespace Models
{
    /// <summary>
    /// The new contact person of a workstep (its id in the manager database, if there is one) and
    /// its address.
    /// </summary>
    public class WorkstepContactPersonRequest
    {
        public int managerId { get; set; }
        public int addressId { get; set; }
    }
}
