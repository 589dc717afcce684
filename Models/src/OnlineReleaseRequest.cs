namespace Models
{
    /// <summary>
    /// Releases a ticket to the customer or takes the release back; a release can be mailed to a
    /// contact person with the link serverURL.
    /// </summary>
    public class OnlineReleaseRequest
    {
        public int ticketId { get; set; }
        public bool state { get; set; }
        public bool SendMailToContactPerson { get; set; }
        public int ContactPersonId { get; set; }
        public string serverURL { get; set; }
    }
}
