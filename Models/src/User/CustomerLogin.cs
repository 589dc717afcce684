namespace Models.User
{
    /// <summary>
    /// Settings of the customer login (appsettings section CustomerLogin): whether contact persons
    /// may log in, when they get a mail, and which employees, group and ticket art a ticket
    /// created by a customer gets.
    /// </summary>
    public class CustomerLogin
    {
        public bool WithLogin { get; set; }
        public CustomerLoginMailSendState SendMail { get; set; }
        public int[] Employees { get; set; }
        public int SelectedGroup { get; set; }
        public int TicketArt { get; set; }
        public int AllocationType { get; set; }
    }
}
