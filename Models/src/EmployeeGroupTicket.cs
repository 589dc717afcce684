namespace Models
{
    /// <summary>
    /// An editor of a workstep (table ticket_bearbeiter): an employee or a group, editor or observer.
    /// </summary>
    public class EmployeeGroupTicket
    {
        public int Id { get; set; }
        public bool IsEmployee { get; set; }
        public bool IsObserver { get; set; }
        public string Description { get; set; }
    }
}
