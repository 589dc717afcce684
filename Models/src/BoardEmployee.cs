using Models.Super;

namespace Models
{
    /// <summary>
    /// An employee assigned to the ticket TicketId.
    /// </summary>
    public class BoardEmployee : Person
    {
        public BoardEmployee(int ID, string Firstname, string Lastname, int Ticket) : base(ID, Firstname, Lastname)
        {
            TicketId = Ticket;
        }

        public int TicketId { get; set; }
    }
}
