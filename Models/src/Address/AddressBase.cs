/*
 * Core address fields shared by Address: ids, number, description, postcode, town, names, first
 * company name, email and a delivery-stop flag. Two constructors fill different subsets, and
 * whatever a constructor skips keeps its default.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Address
{
    public class AddressBase
    {
        /// <summary>
        /// Sets only id, number, description, manager id and email; Plz, Town, the names and
        /// CompanyOne stay null and DeliveryStop stays false.
        /// </summary>
        public AddressBase(int id, string number, string description, int managerId, string email)
        {
            Id = id;
            Number = number;
            Description = description;
            ManagerId = managerId;
            Email = email;
        }

        /// <summary>
        /// Takes the manager id first rather than the id, so Id stays 0; email defaults to the
        /// empty string when omitted.
        /// </summary>
        public AddressBase(int managerId, string number, string description, string plz, string town, string firstName, string lastName, string CompanyOne , string email = "")
        {
            ManagerId = managerId;
            Number = number;
            Description = description;
            Plz = plz;
            Town = town;
            this.firstName = firstName;
            this.lastName = lastName;
           // The parameter has the same name as the property, so this. is needed here; without it
           // the parameter would be assigned to itself.
           this.CompanyOne = CompanyOne;
            Email = email;
        }

        [SwaggerSchema(description: @"Identifier der Adresse", ReadOnly = true)]
        public int Id { get; set; }
        [SwaggerSchema(description: @"Nummer der Adresse")]
        public string Number { get; set; }
        [SwaggerSchema(description: @"Bezeichnung der Adresse")]
        public string Description { get; set; }
        [SwaggerSchema(description: @"Id der Adresse in SYRINEX-Manager")]
        public int ManagerId { get; set; }
        [SwaggerSchema(description: @"Postleizahl der Adresse")]
        public string Plz { get; set; }
        [SwaggerSchema(description: @"Ort der Adresse")]
        public string Town { get; set; }
        [SwaggerSchema(description: @"Vorname")]
        public string firstName {get; set;}
        [SwaggerSchema(description: @"Nachname")]
        public string lastName {get; set;}
        [SwaggerSchema(description: @"Erste Firmenbezeichnung")]
        public string CompanyOne { get; set; }
        [SwaggerSchema(description: @"E-Mail Adresse")]
        public string Email { get; set; }
        [SwaggerSchema(description: @"Ob Kunde ein Lieferstop hat")]
        public bool DeliveryStop { get; set; }
    }
}
