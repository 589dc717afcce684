/*
 * Request and response model for a full address: it extends AddressBase with salutation, a second
 * company name, street, title, country, phone, fax and website fields, plus a flag for online
 * permission of contact persons. Each property carries a SwaggerSchema description that
 * Swashbuckle shows in the generated API schema.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Address
{
    public class Address: AddressBase
    {
        /// <summary>
        /// Forwards eight values to the longer AddressBase constructor without an email, so Email
        /// becomes the empty string and Id stays 0; every property declared here starts null or
        /// false.
        /// </summary>
        public Address(int managerId, string number, string description, string plz, string town, string firstName, string lastName, string companyOne) : base(managerId, number, description, plz, town, firstName, lastName, companyOne)
        {
        }
        [SwaggerSchema(description: @"Anrede")]
        public string Salutation { get; set; }
        [SwaggerSchema(description: @"Zweite Bezeichnung der Adresse")]
        public string CompanyTwo { get; set; }
        [SwaggerSchema(description: @"Straße")]
        public string Street { get; set; }
        [SwaggerSchema(description: @"Title")]
        public string Titel { get; set; }
        [SwaggerSchema(description: @"Land")]
        public string Country { get; set; }
        [SwaggerSchema(description: @"Telfonnummer")]
        public string telefone { get; set; }
        [SwaggerSchema(description: @"Zweite Telefonnummer")]
        public string telefoneTwo { get; set; }
        [SwaggerSchema(description: @"Handynummer")]
        public string Mobile { get; set; }
        [SwaggerSchema(description: @"Telefax Nummer")]
        public string Telefax { get; set; }
        [SwaggerSchema(description: @"Web Adresse")]
        public string Website { get; set; }
        [SwaggerSchema(description: @"Gibt an Ob Onlineanmeldung eines Ansprechpartner erlaubt ist (Bei jedem Ansprechpartner gleich je nachdem was in Setup eingestellt wurde!)")]
        public bool EmployeeCanSetOnlinePermission {get;set;}
    }
}
