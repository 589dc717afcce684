/*
 * Contact person model built on Person, adding the manager id, salutation, department, phone
 * numbers, email and a ticket-system access flag. The three constructors differ only in which of
 * these fields they fill.
 */
using Models.Super;
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Address
{
    public class ContactPerson: Person
    {
        /// <summary>
        /// Leaves every property at its default, so callers fill the fields through the setters.
        /// </summary>
        public ContactPerson()
        {
        }

        /// <summary>
        /// Hands id and both names to the Person constructor; Telefone and Mobile stay null and
        /// OnlinePermission stays false.
        /// </summary>
        public ContactPerson(int id, int managerId, string salutation, string firstName, string lastName, string department, string email) : base(id, firstName, lastName)
        {
            ManagerId = managerId;
            Salutation = salutation;
            Department = department;
            Email = email;
        }

        /// <summary>
        /// Same as the shorter constructor but also sets Telefone and Mobile, which come before
        /// email in the argument order.
        /// </summary>
        public ContactPerson(int id, int managerId, string salutation, string firstName, string lastName, string department, string telefone, string mobile, string email) : base(id, firstName, lastName)
        {
            ManagerId = managerId;
            Salutation = salutation;
            Department = department;
            Telefone = telefone;
            Mobile = mobile;
            Email = email;
        }

        [SwaggerSchema(description: @"Id des Ansprechpartners in Manager")]
        public int ManagerId { get; set; }
        [SwaggerSchema(description: @"Anrede")]
        public string Salutation { get; set; }
        [SwaggerSchema(description: @"Abteilung")]
        public string Department { get; set; }
        [SwaggerSchema(description: @"Telefonnummer")]
        public string Telefone { get; set; }
        [SwaggerSchema(description: @"Handynummer")]
        public string Mobile { get; set; }
        [SwaggerSchema(description: @"E-Mail-Adresse")]
        public string Email { get; set; }
        [SwaggerSchema(description: @"Gibt an Ob Benutzer zugang in Ticketsystem hat")]
        public bool OnlinePermission { get; set; }
    }
}
