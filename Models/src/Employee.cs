using System.Collections.Generic;
using Models.Super;

namespace Models
{
    /// <summary>
    /// An employee with contact data, the ids of his groups and his permissions
    /// (access_settings, see_other_worktimes, see_dashboard). Password is only sent to set it.
    /// </summary>
    public class Employee : Person
    {
        public Employee()
        {
        }

        public Employee(int id, string firstName, string lastName, string eMail, string telefone, string fax, string handy) : base(id, firstName, lastName)
        {
            EMail = eMail;
            Telefone = telefone;
            Fax = fax;
            Handy = handy;
        }

        public string EMail { get; set; }
        public string Telefone { get; set; }
        public string Handy { get; set; }
        public string Fax { get; set; }
        public string Password { get; set; }
        public int[] groups { get; set; }
        public List<string> permissions { get; set; }
    }
}
