using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Address;
using Models.Super;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace TicketsystemAPI.Controllers
{
    /// <summary>
    /// With the class-level Authorize, every action needs the customer role. Actions that repeat it
    /// or add a policy must satisfy both their own attribute and this one.
    /// </summary>
    [Route("api/ticket/customer")]
    [ApiController]
    [Authorize(Roles = "customer")]
    public class CustomerTicket : ControllerBase
    {
        /// <summary>
        /// This is the only dependency. All customer data is resolved through it, and the caller's
        /// identity comes from the token rather than from parameters.
        /// </summary>
        private readonly TicketManager ticketManager;

        /// <summary>
        /// The TicketManager must be registered with the container for this controller to activate.
        /// </summary>
        public CustomerTicket(TicketManager ticketManager)
        {
            // Assigned once. The field is readonly, so it cannot be swapped after construction.
            this.ticketManager = ticketManager;
        }


        #region Ticket

        /// <summary>
        /// Gibt die Adresse zurück, der der anfragende Ansprechpartner zugeordnet ist
        /// </summary>
        /// <response code="200">Adresse des Ansprechpartners</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        [HttpGet("address")]
        [Authorize(Roles = "customer")]
        [SwaggerOperation(Summary = "Gibt die Adresse zurück dem der anfragene Ansprechpartner zugeordnet ist", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Adresse des Ansprechpartners", Type = typeof(SwaggerDataResponse<AddressBase>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> getCurrentAddress([FromHeader, SwaggerParameter("Id des Tickets für die Authorisierung", Required = true)] int ticketId)
        {
            // The address is looked up from the caller's token. The ticketId header is still bound
            // as required, so a request without it is rejected before this line runs.
            return (await ticketManager.getCurrentAddressForCustomer()).handleQueryResponse(false);
        }


        /// <summary>
        /// Gibt alle Tickets anhand des Ansprechpartners zurück
        /// </summary>
        /// <param name="searchtext">Text nach dem gesucht werden soll</param>
        /// <response code="200">Alle Tickets der Adresse des Ansprechpartners</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpGet()]
        [Authorize(Roles = "customer")]
        [SwaggerOperation(Summary = "Gibt alle Tickets anhand der Ansprechparter ID im JWT zurück", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Alle Tickets der Adresse des Ansprechpartners", Type = typeof(SwaggerDataResponse<TicketBase[]>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> getAllTicketsByCustomer([FromRoute, SwaggerParameter("Text nach dem gesucht werden soll", Required = true)] string searchtext, [FromHeader, SwaggerParameter("Id des Tickets für die Authorisierung", Required = true)] int ticketId, [FromQuery, SwaggerParameter("Suchtext für Bezeichnung oder Ticketnummer", Required = false)] string searchText = "")
        {
            // Only the query value searchText reaches the manager, and it filters by description
            // or ticket number. The customer is taken from the contact id in the JWT, so one
            // customer never passes another's id here.
            return (await ticketManager.getTicketsByCustomerId(searchText)).handleQueryResponse(false);
        }

        // Bearbeiter eines Arbeitsschrittes
        /// <summary>
        /// Gibt alle Bearbeiter eines Arbeitsschrittes zurück
        /// </summary>
        /// <param name="ticketId">Id des Tickets für die Authorisierung</param>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Alle Berabeiter eines Arbeitsschrittes</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        [HttpGet("{workstepid}/employees")]
        [Authorize(Roles = "customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Gibt alle Bearbeiter eines Arbeitsschrittes zurück", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Alle Berabeiter eines Arbeitsschrittes", Type = typeof(SwaggerDataResponse<Person[]>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> getWorkstepEmployees([FromRoute, SwaggerParameter("id des Arbeitsschrittes", Required = true)] int workstepid, [FromHeader, SwaggerParameter("Id des Tickets für die Authorisierung", Required = true)] int ticketId)
        {
            // The CanCustomerAccess policy runs before this action and has to pass together with
            // the role. The ticketId header is what the summary names for that authorization, and
            // only workstepid is forwarded.
            return (await ticketManager.getEmployeesForCustomer(workstepid)).handleQueryResponse(false);
        }

        // Anhänge
        /// <summary>
        /// Gibt alle Anhänge eines Tickets zurück
        /// </summary>
        /// <param name="ticketId">Id des Tickets für die Authorisierung</param>
        /// <response code="200">Alle Anhänge eines Tickets</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        [HttpGet("attachments")]
        [Authorize(Roles = "customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Gibt alle Anhänge eines Tickets zurück", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Alle Anhänge eines Tickets", Type = typeof(SwaggerDataResponse<Attachment[]>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> getAttachmentsEmployees([FromHeader, SwaggerParameter("Id des Tickets für die Authorisierung", Required = true)] int ticketId)
        {
            // This is the only action that passes the header ticketId on to the manager. The same
            // value therefore both feeds the policy and selects whose attachments are returned.
            return (await ticketManager.getAttachmentsForCustomer(ticketId)).handleQueryResponse(false);
        }

        // Sollzeit
        /// <summary>
        /// Gibt die Sollzeit in Minuten eines Arbeitsschrittes zurück
        /// </summary>
        /// <param name="ticketId">Id des Tickets für die Authorisierung</param>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Sollzeit eines Arbeitsschrittes</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpGet("{workstepid}/targettime")]
        [Authorize(Roles = "customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Gibt die Sollzeit eines Arbeitsschrittes zurück", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Sollzeit eines Arbeitsschrittes", Type = typeof(SwaggerDataResponse<int>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> getTargetWorkstepTime([FromRoute, SwaggerParameter("id des Arbeitsschrittes", Required = true)] int workstepid, [FromHeader, SwaggerParameter("Id des Tickets für die Authorisierung", Required = true)] int ticketId)
        {
            // The target time comes back as a plain int number of minutes. For example, 90 means
            // one and a half hours, and callers must not treat it as hours.
            return (await ticketManager.getWorkstepTargetTime(workstepid)).handleQueryResponse(false);
        }

        /// <summary>
        /// Legt ein neues Ticket für den Kunden an. Und gibt das neu angelegte Ticket zurück
        /// </summary>
        /// <param name="ticket">Neues Ticket welches angelegt werden soll</param>
        /// <response code="200">Angelegtes Ticket in Basisvariante</response>
        /// <response code="403">Keine Zugriffsrechte auf die Recource</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpPost()]
        [Authorize(Roles = "customer")]
        [SwaggerOperation(Summary = "Legt ein Neues Ticket für den Kunden an", Tags = new[] { "Kunde" })]
        [SwaggerResponse(200, "Angelegtes Ticket in Basisvariante", Type = typeof(SwaggerDataResponse<TicketBase>))]
        [SwaggerResponse(403, "Keine Zugriffsrechte auf die Recource")]
        public async Task<IActionResult> addNewTicket([FromBody, SwaggerParameter("Neues Tickets weleches angelegt werden soll", Required = true)] NewTicket ticket)
        {
            // No policy applies here because a new ticket has no id to authorize against yet. The
            // role check alone admits the call, and the created ticket is returned in its base
            // form.
            return (await ticketManager.createNewTicketByCustomer(ticket)).handleQueryResponse(false);
        }

        #endregion
    }
}
