/*
 * Exposes address and contact person operations over HTTP under api/Addresses. Each action binds
 * its route, query or body values and awaits exactly one AddressManager call. It then turns the
 * returned QueryResponse into the HTTP result through handleQueryResponse, so status codes and
 * error bodies come from that conversion rather than from this controller. Only the address search
 * also admits the mailmanagement role; every other action requires the employee role. Besides the
 * injected manager, the controller keeps no state of its own.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Models.Address;
using Models.Response;
using Models.Swagger;
using Services;

namespace TicketsystemAPI.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name, so every route below is rooted at
    /// api/Addresses. The ApiVersion attribute ties these endpoints to version 1.0.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    public class Addresses : ControllerBase
    {
        /// <summary>
        /// Set once in the constructor and the only collaborator; every action delegates its work
        /// to it.
        /// </summary>
        public AddressManager AddressManager { get; }

        /// <summary>
        /// Neue Instanz der Adressen Controller
        /// </summary>
        /// <param name="addressManager"></param>
        public Addresses(AddressManager addressManager)
        {
            this.AddressManager = addressManager;
        }

        /// <summary>
        /// Alle Adressen in der Basisvariante
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Summary = "Gibt alle Adressen in der Basisvariante", Tags = new[] { "Adressen" })]
        [SwaggerResponse(200, "Liste der Adressen", typeof(SwaggerDataResponse<AddressBase[]>))]
        [Authorize(Roles = "employee,mailmanagement")]
        public async Task<IActionResult> getAllBaseAdresses(
            [FromQuery, SwaggerParameter("Suchtext für Adressen", Required = true)]
            string searchText,
            [FromQuery, SwaggerParameter("Wie viele Adressen maximal zurückgegeben werden. Default 50 ", Required = false)]
            int limit = 50,
            [FromQuery, SwaggerParameter("Wie viele Adressen übersprungen werden sollen. Default 0", Required = false)]
            int offset = 0)
        {
            // searchText is required, while limit and offset fall back to 50 and 0. A request
            // carrying only searchText=abc therefore forwards ("abc", 50, 0). The controller
            // checks none of these values, so negative or very large numbers reach the manager
            // unchanged. The comma in the Authorize roles admits callers holding either employee
            // or mailmanagement.
            QueryResponse<List<AddressBase>> response = await AddressManager.getAllBaseAddresses(searchText, limit, offset);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Erstellt eine Adresse
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Summary = "Erstellt eine neue Adresse", Tags = new[] { "Adressen" })]
        [SwaggerResponse(201, "Erstellte Adresse", typeof(SwaggerDataResponse<Address>))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> createAddress([FromBody, SwaggerParameter("Adresse die angelegt werden soll")] Address address)
        {
            // The posted body is handed to the manager with no checks here. Whatever status the
            // QueryResponse carries, including the 201 documented above, is produced by
            // handleQueryResponse.
            QueryResponse<Address> response = await AddressManager.createAddress(address);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Updatet eine Adresse
        /// </summary>
        [HttpPut]
        [SwaggerOperation(Summary = "Updatet eine bestehende Adresse", Tags = new[] { "Adressen" })]
        [SwaggerResponse(200, "geupdatete Adresse", typeof(SwaggerDataResponse<Address>))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> updateAddress([FromBody, SwaggerParameter("Adresse die geupdatet werden soll")] Address address)
        {
            // No id appears in the route, so only the Address body reaches the manager, and the
            // record to update is identified from that object alone.
            QueryResponse<Address> response = await AddressManager.updateAddress(address);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Löscht eine Adresse
        /// </summary> 
        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "Setzt eine bestehende Adresse auf Art 255", Tags = new[] { "Adressen" })]
        [SwaggerResponse(200, "erfolgreich gelöscht", typeof(SwaggerDataResponse<Address>))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> deleteAddress([FromRoute, SwaggerParameter("Adresse die gelöscht werden soll")] int id)
        {
            // The id is taken from the route, as in DELETE api/Addresses/42, and only that number
            // is forwarded. With [ApiController], a non-numeric segment causes a model state error
            // and an automatic 400 before the manager is called.
            QueryResponse<object> response = await AddressManager.deleteAddress(id);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Erhält alle Informationen zu einer Adresse
        /// </summary>
        [HttpGet("{addressid}")]
        [SwaggerOperation(Summary = "Gibt alle Informationen einer Adresse zurück", Tags = new[] { "Adressen" })]
        [SwaggerResponse(200, "Informationen der Adresse", typeof(SwaggerDataResponse<Address>))]
        [SwaggerResponse(404, "Angebene Adresse existiert nicht", typeof(SwaggerErrorResponse))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> getSingleAddress([FromRoute, SwaggerParameter("Id der Adresse; managerId wenn Anbindung besteht")] int addressid)
        {
            // Same int route binding as the delete action, so api/Addresses/7 forwards 7. The 404
            // declared above for an unknown address can only come from the manager's
            // QueryResponse, since nothing here checks existence.
            QueryResponse<Address> response = await AddressManager.getSingleAddresses(addressid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Alle Kontaktpersonen einer Adresse 
        /// </summary>
        [HttpGet("contactpersons/{addressid}")]
        [SwaggerOperation(Summary = "Gibt alle Kontaktpersonen einer Adresse zurück.", Tags = new[] { "Adressen Kontaktpersonen" })]
        [SwaggerResponse(200, "Liste alle Kontaktpersonen", typeof(SwaggerDataResponse<ContactPerson[]>))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> getAllBaseContactPersons(
            [FromRoute, SwaggerParameter("Id der Adresse ", Required = true)]
            int addressid,
            [FromQuery, SwaggerParameter("Suchtext für Kontaktpersonen", Required = false)]
            string searchText = "")
        {
            // searchText defaults to an empty string when omitted, so GET
            // api/Addresses/contactpersons/7 forwards (7, ""). How an empty text filters the
            // persons is decided by the manager.
            QueryResponse<ContactPerson[]> response = await AddressManager.getAllBaseContactPerson(addressid, searchText);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Aktualisiert eine Kontaktperson
        /// </summary>
        [HttpPut("contactpersons")]
        [SwaggerOperation(Summary = "Bearbeiten einer Kontaktperson", Tags = new[] { "Adressen Kontaktpersonen" })]
        [SwaggerResponse(200, "Kontaktperson mit eventueller erzeugten Ticketsystem ID", typeof(SwaggerDataResponse<ContactPerson>))]
        [SwaggerResponse(404, "Angegeben Kontaktperson nicht gefunden", typeof(SwaggerErrorResponse))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> updateContactPerson(
            [FromBody, SwaggerRequestBody("Kontaktperson die geupdatet werden soll", Required = true)]
            ContactPerson contactPerson,
            [FromQuery, SwaggerParameter("Id der Adresse wo Person hinzugefügt werden soll")]
            int addressId = 0,
            [FromQuery, SwaggerParameter("URL des Servers von wo die Anfrage kommt", Required = false)]
            string url = "")
        {
            // Update and add share saveContactPerson. Here the address id is an optional query
            // value that becomes 0 when absent, whereas addContactPerson takes it from the route.
            // The url query value is forwarded unchanged.
            QueryResponse<ContactPerson> response = await this.AddressManager.saveContactPerson(contactPerson, addressId, url);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Erstellt eine Kontaktperson
        /// </summary>
        [HttpPost("contactpersons/{managerAddressId}")]
        [SwaggerOperation(Summary = "Hinzufügen einer Kontaktperson", Tags = new[] { "Adressen Kontaktpersonen" })]
        [SwaggerResponse(201, "Kontaktperson mit eventueller erzeugten Ticketsystem ID", typeof(SwaggerDataResponse<ContactPerson>))]
        [SwaggerResponse(404, "Angegeben Adresse nicht gefunden", typeof(SwaggerErrorResponse))]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> addContactPerson(
            [FromBody, SwaggerRequestBody("Kontaktperson die hinzugefügt werden soll" , Required = true)]
            ContactPerson contactPerson,
            [FromRoute, SwaggerParameter("Id der Adresse wo Person hinzugefügt werden soll")]
            int managerAddressId,
            [FromQuery, SwaggerParameter("URL des Servers von wo die Anfrage kommt")]
            string url = "")
        {
            // This is the same call as in updateContactPerson, except that the address id comes
            // from the route, so POST api/Addresses/contactpersons/12 passes 12. Any distinction
            // between creating and updating a person is therefore made inside the manager, not by
            // the HTTP verb.
            QueryResponse<ContactPerson> response = await this.AddressManager.saveContactPerson(contactPerson, managerAddressId, url);
            return response.handleQueryResponse();
        }
    }
}
