using Models.Address;

namespace Models
{
    /// <summary>
    /// A whole ticket: its address and its worksteps.
    /// </summary>
    public class Ticket : TicketBase
    {
        public AddressBase Address { get; set; }
        public WorkStepBase[] Worksteps { get; set; }
    }
}
