namespace Models.User
{
    /// <summary>
    /// Grants (Active) or removes the online access of a contact person. ServerURL is the address
    /// the password mail links to.
    /// </summary>
    public class OnlineAccessRequest
    {
        public int ContactPersonID { get; set; }
        public bool Active { get; set; }
        public string ServerURL { get; set; }
    }
}
