using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// A whole workstep: its editors, its running times and its appointment. A new workstep is
    /// created with the editors it names.
    /// </summary>
    public class Workstep : WorkStepBase
    {
        public List<EmployeeGroupTicket> Employees { get; set; }
        public List<TicketTime> ActiveTimes { get; set; }
        public Appointment Appointment { get; set; }
    }
}
