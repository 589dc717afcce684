namespace Models
{
    /// <summary>
    /// The new address of a ticket; the contact person of the workstep is cleared.
    /// </summary>
    public class TicketAddressRequest
    {
        public int addressId { get; set; }
        public int ticketId { get; set; }
        public int workstepId { get; set; }
    }
}
