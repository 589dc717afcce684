/*
 * Exposes the write operations for tickets and their worksteps: type, calculate flag, contact
 * type, priority, progress, assigned employees or groups, address, online release, contact person,
 * ticket state, appointment, names, target time and tags. Each action reads ids and values from
 * the route, the query or the JSON body, makes one awaited call on the injected TicketSaveManager,
 * and turns its QueryResponse into the HTTP result with handleQueryResponse. The single-field
 * workstep edits share updateSingleWorkspaceField and differ only in the field name string and the
 * request property that supplies the value, so that string is the only thing telling the manager
 * which field to write.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Swagger;
using Swashbuckle.AspNetCore.Annotations;

namespace TicketsystemAPI.Controllers
{
    [ApiController]
    [Route("api/ticket/save")]
    [ApiVersion("1.0")]
    public class TicketSave : ControllerBase
    {
        /// <summary>
        /// TicketSaveManager is supplied by dependency injection, and the controller keeps no other
        /// state.
        /// </summary>
        public TicketSave(Services.TicketSaveManager tsManager)
        {
            this.TsManager = tsManager;
        }

        public Services.TicketSaveManager TsManager { get; }

        /// <summary>
        /// The first argument names the workstep field to change ("Typ"), the whole request is
        /// passed along for its metadata, and values.artId is the new value. The calculate, contact
        /// type and progress endpoints follow the same pattern with "Berechnen", "Kontaktart" and
        /// "Status".
        /// </summary>
        [HttpPut("ticketart")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Ändert die Art des Arbeitsschrittes", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveTicketArt([FromBody, SwaggerRequestBody("Wert und Metadaten der Art", Required = true)] WorkstepArtRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateSingleWorkspaceField("Typ", values, values.artId);

            return state.handleQueryResponse();
        }

        [HttpPut("calculate")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Ändert ob Arbeitsschritt berechnet werden soll", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveToCalculate([FromBody, SwaggerRequestBody("Wert und Metadaten der Art", Required = true)] WorkstepCalculateRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateSingleWorkspaceField("Berechnen", values, values.toCalculateState);

            return state.handleQueryResponse();
        }

        [HttpPut("contactart")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Ändert Kontaktart des Arbeitsschrittes", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveContactArt([FromBody, SwaggerRequestBody("Wert und Metadaten der Art", Required = true)] WorkstepContactArtRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateSingleWorkspaceField("Kontaktart", values, values.contactArt);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// Unlike the workstep fields, priority is a ticket field. The numeric priority (1 low, 2
        /// medium, 3 high, per the body description) is converted by Helper.getPriorityText before
        /// it goes to updateSingleTicketFiled for "Prioritaet" of ticket values.ticketId. A request
        /// with priority 2 therefore passes the text form of 2, not the number.
        /// </summary>
        [HttpPut("priority")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Ändert Priorität des Tickets", Tags = ["Tickets"])]
        public async Task<IActionResult> savePriority([FromBody, SwaggerRequestBody("Priorität als Zahl; 1 = Niedrig, 2 = Mittel, 3 = Hoch", Required = true)] TicketPriorityRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateSingleTicketFiled("Prioritaet", Services.Helper.getPriorityText(values.priority), values.ticketId);

            return state.handleQueryResponse();
        }

        [HttpPut("process")]
        [Authorize( Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Ändert Fortschritt des Arbeitsschrittes", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveProcess([FromBody, SwaggerRequestBody("Wert und Metadaten", Required = true)] WorkstepProcessRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateSingleWorkspaceField("Status", values, values.process);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// This is the only save endpoint also open to mail management. Per the summary, the change
        /// either adds or removes an employee or group, and the whole ChangeEditor body is the only
        /// input updateEmployeeList receives, so the direction comes from the body rather than from
        /// the HTTP verb.
        /// </summary>
        [HttpPut("employee")]
        [Authorize( Roles = "employee,mailmanagement")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Fügt oder entfernt einen Mitarbeiter/Gruppe vom Arbeitsschritt", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> changeEmployeeList([FromBody, SwaggerRequestBody("Mitarbeiter oder Gruppe", Required = true)] ChangeEditor values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateEmployeeList(values);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// Addresses are set per ticket, but the workstep id is passed too. The documented 400
        /// response covers a workstep that does not exist, and on success the data is the address
        /// id in the ticket system database.
        /// </summary>
        [HttpPut("address")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200, "Id der Adresse von Ticketsystem Datenbank", typeof(SwaggerDataResponse<int>))]
        [SwaggerResponse(400, "Arbeitsschritt nicht vorhanden", typeof(SwaggerErrorResponse))]
        [SwaggerOperation(Summary = "Legt beim Ticket eine Adresse fest", Tags = ["Tickets", "Adressen"])]
        public async Task<IActionResult> saveAddress([FromBody, SwaggerRequestBody("Id der Adresse und Metadaten", Required = true)] TicketAddressRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateTicketAddress(values.addressId, values.ticketId, values.workstepId);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// Besides the release state, the manager receives from the body whether to mail the
        /// contact person, that person's id and a server URL. The documented 400 response covers
        /// missing e-mail data.
        /// </summary>
        [HttpPut("onlineRelease")]
        [Authorize( Roles = "employee")]
        [SwaggerResponse(200, "", typeof(SwaggerDataResponse<int>))]
        [SwaggerResponse(400, "Keine E-Mail Daten hinterlegt", typeof(SwaggerErrorResponse))]
        [SwaggerOperation(Summary = "Legt fest ob ein Ticket auch von Kunden angesehen werden kann", Tags = ["Tickets", "Adressen"])]
        public async Task<IActionResult> saveOnlineRelease([FromBody, SwaggerRequestBody("Id des Tickets und den Status", Required = true)] OnlineReleaseRequest body)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateOnlineRelease(body.ticketId, body.state, body.SendMailToContactPerson, body.ContactPersonId, body.serverURL);
            return state.handleQueryResponse();
        }

        /// <summary>
        /// The workstep id comes from the route, while the manager and address ids come from the
        /// body. Unlike the other saves, the manager returns QueryResponse&lt;int&gt;, documented
        /// as the contact person's id.
        /// </summary>
        [HttpPut("worksteps/{workstepid}/contactperson")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200, "Id der Kontaktperson aus Ticketsystem", typeof(SwaggerDataResponse<int>))]
        [SwaggerOperation(Summary = "Setzt bei einem Arbeitsschritt einen neuen Ansprechpartner", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveContactPerson([FromBody, SwaggerRequestBody("Ids", Required = true)] WorkstepContactPersonRequest values, [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int workstepid)
        {
            Models.Response.QueryResponse<int> state = await this.TsManager.updateTicketContactPerson(workstepid, values.managerId, values.addressId);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// A 404 response is documented for an unknown ticket state id.
        /// </summary>
        [HttpPut("ticketState")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerResponse(404, "Ticketstatus nicht gefunden", typeof(SwaggerErrorResponse))]
        [SwaggerOperation(Summary = "Ändern des Ticketstatus", Tags = ["Tickets"])]
        public async Task<IActionResult> saveTicketState([FromBody, SwaggerRequestBody("", Required = true)] TicketStateRequest values)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateTicketState(values.ticketId, values.stateId);
            return state.handleQueryResponse();
        }

        /// <summary>
        /// Route values bind case-insensitively in ASP.NET Core, so the {workstepid} segment fills
        /// the workstepId parameter. The Appointment body is handed to updateAppointment whole.
        /// </summary>
        [HttpPut("worksteps/{workstepid}/appointment")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse( 201)]
        [SwaggerOperation(Summary = "Updatet einen Termin eines Arbeitsschrittes", Tags = ["Arbeitsschritte", "Termine"])]
        public async Task<IActionResult> saveAppointment([FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int workstepId,[FromBody, SwaggerRequestBody("Neuer Termin", Required = true)]Appointment appointment)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateAppointment(workstepId, appointment);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// Workstep renaming and ticket renaming both take WorkstepDescriptionRequest and use only
        /// its name. The route id is a workstep id here and a ticket id in changeTicketName.
        /// </summary>
        [HttpPut("worksteps/description/{id}")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Bezeichnung eines Arbeitsschrittes ändern", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> changeWorkstepName([FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int id, [FromBody, SwaggerRequestBody("Neue Bezeichnung des Arbeitsschrittes", Required = true)]WorkstepDescriptionRequest data)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateWorkstepName(id, data.name);

            return state.handleQueryResponse();
        }

        [HttpPut("name/{id}")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerOperation(Summary = "Bezeichnung des Tickets ändern", Tags = ["Tickets"])]
        public async Task<IActionResult> changeTicketName([FromRoute, SwaggerParameter("Id des Ticktes", Required = true)]int id, [FromBody, SwaggerRequestBody("Neue Bezeichnung des Ticekts", Required = true)]WorkstepDescriptionRequest data)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateTicketName(id, data.name);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// The body is a bare JSON number rather than an object, holding the new target time in
        /// seconds, so one hour is sent as 3600.
        /// </summary>
        [HttpPut("worksteps/{id}/targettime")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200)]
        [SwaggerResponse(500)]
        [SwaggerOperation(Summary = "Ändert die Sollzeit eines Arbeitsschrittes", Tags = ["Arbeitsschritte"])]
        public async Task<IActionResult> saveTargetTime([FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int id,[FromBody, SwaggerRequestBody("Neue Anzahl der Sollzeitz in Sekunden", Required = true)]int targetTime)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.updateTargetTime(id, targetTime);

            return state.handleQueryResponse();
        }


        /// <summary>
        /// The tag endpoints take the workstep from the route, again bound case-insensitively from
        /// {workstepid}, and the tag id from the query string. For example, POST
        /// .../worksteps/7/tag?tagid=3 passes workstep 7 and tag 3 to addTicketTag, and DELETE on
        /// the same URL passes them to removeTicketTag.
        /// </summary>
        [HttpPost("worksteps/{workstepid}/tag")]
        [SwaggerResponse(200, "Tag wurde erfolgreich hinzugefügt", typeof(SwaggerDataResponse<object>))]
        [SwaggerResponse(400, "Falsche oder keine Parameter übergeben", typeof(SwaggerDataResponse<object>))]
        [SwaggerOperation(Summary = "Fügt einen neuen tag zu eine, Arbeitsschritt hinzu", Tags = ["Ticket-Tag"])]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> addTagToTicket([FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int workstepId, [FromQuery, SwaggerParameter("Id des Tags der hinzugefügt werden soll", Required = true)]int tagid)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.addTicketTag(workstepId, tagid);

            return state.handleQueryResponse();
        }

        [HttpDelete("worksteps/{workstepid}/tag")]
        [SwaggerResponse(200, "Tag wurde erfolgreich gelöscht", typeof(SwaggerDataResponse<object>))]
        [SwaggerResponse(400, "Falsche oder keine Parameter übergeben", typeof(SwaggerDataResponse<object>))]
        [SwaggerOperation(Summary = "Löscht ein Tag eintrage eines Tickets", Tags = ["Ticket-Tag"])]
        [Authorize(Roles = "employee")]
        public async Task<IActionResult> deleteTagFromTicket([FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)]int workstepId, [FromQuery, SwaggerParameter("Id des Tags der gelöscht werden soll", Required = true)]int tagid)
        {
            Models.Response.QueryResponse<object> state = await this.TsManager.removeTicketTag(workstepId, tagid);

            return state.handleQueryResponse();
        }

    }
}
