using TelviMex.Basic;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using Swashbuckle.AspNetCore.Annotations;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;
using Models;
using Models.Article;
using Models.Response;
using Models.Swagger;
using Services;

namespace TicketsystemAPI.Controllers
{
    [Route("api/ticket")]
    [ApiVersion("1.0")]
    [ApiController]
    public class Ticket : ControllerBase
    {
        private readonly TicketManager ticketManager;
        private readonly Files files;
        private readonly TicketSaveManager ticketSaveManager;
        private readonly Helper helper;

        public Ticket(TicketManager ticketManager, Files files, TicketSaveManager ticketSaveManager, Helper helper)
        {
            this.ticketManager = ticketManager;
            this.files = files;
            this.ticketSaveManager = ticketSaveManager;
            this.helper = helper;
        }

        /// <summary>
        /// Gibt alle Tickets zurück
        /// </summary>
        /// <param name="state">Status des Tickets all, open, finish, wait</param>
        /// <param name="searchText">Text nachdem die Tickets gefiltert werden sollen</param>
        /// <param name="filter">Filter ob alle oder nur meine Tickets zurückgegeben werden soll my, all</param>
        /// <param name="sortfilter">Filter ob alle oder nur meine Tickets zurückgegeben werden soll my, all</param>
        /// <param name="observerFilter">Filter nur wenn bei filter my ist ob nur beobachter all, editor, observer</param>
        /// <param name="sorted">Sortiert nach Heut, Gestern, vor eine Woche oder mehr als eine Woche</param>
        /// <param name="addressId">Angeben wenn alle Tickets einer Adresse zurückgegeben werden soll</param>
        /// <param name="limit">Anzahl der Tickets die maximal zurückgegeben werden soll</param>
        /// <param name="offset">Anzahl der Tickets die übersprungen werden soll</param>
        /// <response code="200">Anfrage war erfolgreich</response>
        /// <response code="404">Wenn alle Tickets einer Adresse geholt werden soll, aber die Adresse nicht existiert.</response>
        /// <returns>Alle Tickets eines Benutzers</returns>
        [HttpGet]
        [Authorize(Roles = "employee,mailmanagement")]
        [SwaggerOperation(Summary = "Gibt alle Tickets zurück", Tags = ["Tickets"])]
        [SwaggerResponse(200, "Anfrage war erfolgreich", typeof(SwaggerDataResponse<TicketBase[]>))]
        [SwaggerResponse(404, "Wenn alle Tickets einer Adresse geholt werden soll, aber die Adresse nicht existiert.", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> getTickets(
            [FromQuery, SwaggerParameter("Status des Tickets all, open, finish, wait", Required = true)] string state = "",
            [FromQuery, SwaggerParameter("Text nachdem die Tickets gefiltert werden sollen", Required = true)] string searchText = "",
            [FromQuery, SwaggerParameter("Filter ob alle oder nur meine Tickets zurückgegeben werden soll my, all", Required = true)] string filter = "my",
            [FromQuery, SwaggerParameter("Filter ob alle oder nur meine Tickets zurückgegeben werden soll my, all", Required = true)] string sortfilter = "newest",
            [FromQuery, SwaggerParameter("Filter nur wenn bei filter my ist ob nur beobachter all, editor, observer", Required = true)] string observerFilter = "all",
            [FromQuery, SwaggerParameter("Sortiert nach Heut, Gestern, vor eine Woche oder mehr als eine Woche", Required = false)] bool sorted = true,
            [FromQuery, SwaggerParameter("Angeben wenn alle Tickets einer Adresse zurückgegeben werden soll", Required = false)] int addressId = 0,
            [FromQuery, SwaggerParameter("Anzahl der Tickets die maximal zurückgegeben werden soll", Required = false)] int limit = 0,
            [FromQuery, SwaggerParameter("Anzahl der Tickets die übersprungen werden soll", Required = false)] int offset = 0
        )
        {
            QueryResponse<object> response = await ticketManager.getTicketsByUserID(state, searchText, filter, limit, offset, sorted, addressId, sortfilter, observerFilter);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle Daten eines Tickets zurück
        /// </summary>
        /// <param name="ticketid">Id des Tickets welches zurückgegeben werden soll</param>
        /// <response code="200">Anfragte war erfolgreich</response>
        /// <response code="404">Angegebenes Ticket existiert nicht</response>
        /// <returns>Komplettes Ticket</returns>
        [HttpGet("{ticketid}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt alle Daten eines Tickets zurück", Tags = ["Tickets"])]
        [SwaggerResponse(200, "Anfragte war erfolgreich", typeof(SwaggerDataResponse<Models.Ticket>))]
        [SwaggerResponse(404, "Angegebenes Ticket existiert nicht", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> getTicketByID(
            [FromRoute, SwaggerParameter("Id des Tickets welches zurückgegeben werden soll", Required = true)] int ticketid)
        {
            QueryResponse<Models.Ticket> response = await ticketManager.getTicketById(ticketid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Erstellt ein neues Ticket
        /// </summary>
        /// <param name="body">Ticket was erstellt werden soll</param>
        /// <response code="201">Neu erstelltes Ticket mit erzeugter Id</response>
        /// <response code="400">Nicht angegebener Parameter</response>
        /// <returns>Das neue erzeugte Ticket</returns>
        [HttpPost]
        [Authorize(Roles = "employee,mailmanagement")]
        [SwaggerOperation(Summary = "Erstellt ein neues Ticket", Tags = ["Tickets"])]
        [SwaggerResponse(201, "Neu erstelltes Ticket mit erzeugter Id", typeof(SwaggerDataResponse<TicketBase>))]
        [SwaggerResponse(400, "Nicht angegebener Parameter", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> postNewTicket(
            [FromBody, SwaggerRequestBody("Ticket was erstellt werden soll", Required = true)] NewTicket body)
        {
            QueryResponse<Models.TicketBase> response = await ticketManager.createNewTicket(body);
            return response.handleQueryResponse();
        }
        /// <summary>
        /// Löscht ein Ticket anhand der ID 
        /// </summary>
        /// <param name="ticketid">Id des Tickets, welches gelöscht werden soll</param>
        /// <response code="200">Löschen des Tickets war erfolgreich</response>
        /// <response code="400">Falsche Ticket-Id übergeben</response>
        /// <returns>Response - status code 200 bei Erfolg</returns>
        [HttpDelete("{ticketid}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Löscht ein Ticket anhand der ID", Tags = ["Tickets"])]
        [SwaggerResponse(200, "Löschen des Tickets war erfolgreich", typeof(SwaggerDataResponse<TicketBase>))]
        [SwaggerResponse(400, "Falsche Ticket-Id übergeben", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> deleteTicketById(
            [FromRoute, SwaggerRequestBody("Id des Tickets, welches gelöscht werden soll", Required = true)] int ticketid)
        {
            QueryResponse<object> response = await ticketManager.deleteSingleTicket(ticketid);

            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle Arbeitsschritte eines Tickets zurück
        /// </summary>
        /// <param name="ticketid">Id des Tickets von denen die Arbeitsschritte kommen sollen.</param>
        /// <response code="200">Alle Basisinformationen der Arbeitsschritte</response>
        /// <returns>Liste aller Arbeitsschritten eines Tickets</returns>
        [HttpGet("{ticketid}/worksteps")]
        [Authorize(Roles = "employee,customer")]
        [SwaggerOperation(Summary = "Gibt alle Arbeitsschritte eines Tickets zurück", Tags = ["Arbeitsschritte"])]
        [SwaggerResponse(200, "Alle Basisinformationen der Arbeitsschritte", typeof(SwaggerDataResponse<WorkStepBase[]>))]
        public async Task<IActionResult> getWorksteps(
            [FromRoute, SwaggerParameter("Id des Tickets von denen die Arbeitsschritte kommen sollen.", Required = true)] int ticketid)
        {
            QueryResponse<WorkStepBase[]> response = await ticketManager.getAllWorkSteps(ticketid);
            return response.handleQueryResponse();
        }

        /// <summary>
        ///  Gibt einen Arbeitsschritt zurück.
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <param name="excludedTimeIds">Ids der laufenden Zeiten, die nicht zurückgegeben werden sollen. Schema: id-id-id (1-5-9)</param>
        /// <response code="200">Alle Daten des Arbeitsschrittes</response>
        /// <response code="404">Der angegebene Arbeitsschritt konnte nicht gefunden werden</response>
        [HttpGet("worksteps/{workstepid}")]
        [Authorize(Roles = "employee,customer")]
        [SwaggerOperation(Summary = "Gibt einen einen Kompletten Arbeitsschritt zurück.", Tags = ["Arbeitsschritte"])]
        [SwaggerResponse(200, "Alle Daten des Arbeitsschrittes", typeof(SwaggerDataResponse<Workstep>))]
        [SwaggerResponse(404, "Der angegebene Arbeitsschritt konnte nicht gefunden werden", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> getSingleWorkstep(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid,
            [FromQuery, SwaggerParameter("Ids der laufenden Zeiten, die nicht zurückgegeben werden sollen. Schema: id-id-id (1-5-9)", Required = false)] string? excludedTimeIds = null)
        {
            QueryResponse<Workstep> response = await ticketManager.getSingleWorkstep(workstepid, excludedTimeIds);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle eingetragenen Inhalte des Arbeitsschrittes zurück 
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <param name="offset">Wie viele EInträge übersprungen werden sollen</param>
        /// <param name="searchtext">Suchtext für Inhalt</param>
        /// <param name="contentId">Id des Contents</param>
        /// <response code="200">Alle Eintrage des übergeben Arbeitsschrittes</response>
        [HttpGet("worksteps/{workstepid}/content")]
        [Authorize(Roles = "employee,customer")]
        [SwaggerOperation(Summary = "Gibt alle eingetragenen Inhalte des Arbeitsschrittes zurück", Tags = ["Arbeitsschritte Einträge"])]
        [SwaggerResponse(200, "Alle Eintrage des übergeben Arbeitsschrittes", typeof(SwaggerDataResponse<WorkstepContent[]>))]
        public async Task<IActionResult> getWorkstepContent(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid,
            [FromQuery, SwaggerParameter("Wie viele EInträge übersprungen werden sollen", Required = true)] int offset = 0,
            [FromQuery, SwaggerParameter("Suchtext für Inhalt", Required = false)] string searchtext = "",
            [FromQuery, SwaggerParameter("Id des Contents", Required = false)] int contentId = -1)
        {
            QueryResponse<List<WorkstepContent>> response = await ticketManager.getWorkstepContent(searchtext, workstepid, -1, offset, contentId);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Updatet einen bestehenden Eintrag des Arbeitsschrittes 
        /// </summary>
        /// <param name="contentid">Id des Inhaltes</param>
        /// <param name="content">Neuer Inhalt</param>
        [HttpPut("worksteps/content/{contentid}")]
        [Authorize(Roles = "employee,customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Updatet einen bestehenden Eintrag des Arbeitsschrittes", Tags = ["Arbeitsschritte Einträge"])]
        [SwaggerResponse(200)]
        public async Task<IActionResult> updateWorkstepContent(
            [FromRoute, SwaggerParameter("Id des Inhaltes", Required = true)] int contentid,
            [FromBody, SwaggerRequestBody("Neuer Inhalt", Required = true)] WorkstepContent content)
        {
            QueryResponse<object> response = await ticketSaveManager.updateWorkstepContent(content, contentid);
            return response.handleQueryResponse();
        }

        /// <summary>
        ///     Fügt neuen Eintrag zum Arbeitsschritt hinzu
        /// </summary>
        /// <param name="content">Inhalt des Arbeitsschrittes</param>
        /// <param name="sendCustomerMail">Ob den Ansprechpartnern eine Mail gesendet werden soll dass neuer Eintrag gemacht wurde</param>
        /// <response code="201">Erstellten Inhalt mit erzeugten ID</response>
        /// <response code="400">Daten wurden vergessen anzugeben</response>
        [HttpPost("worksteps/content")]
        [Authorize(Roles = "employee,customer,mailmanagement", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Fügt neuen Eintrag zum Arbeitsschritt hinzu", Tags = ["Arbeitsschritte Einträge"])]
        [SwaggerResponse(201, "Erstellten Inhalt mit erzeugten ID", typeof(SwaggerDataResponse<WorkstepContent>))]
        [SwaggerResponse(400, "Daten wurden vergessen anzugeben", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> createWorkstepContent(
            [FromBody, SwaggerRequestBody("Inhalt des Arbeitsschrittes", Required = true)] WorkstepContent content,
            [FromQuery, SwaggerParameter("Ob den Ansprechpartnern eine Mail gesendet werden soll dass neuer Eintrag gemacht wurde", Required = false)] bool sendCustomerMail = false)
        {
            QueryResponse<WorkstepContent> response = await ticketManager.createNewWorkstepContent(content, sendCustomerMail, Request.Headers["X-BaseURL"]);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Löschen eines Arbeitsschritt Eintrag
        /// </summary>
        /// <param name="id">Id des Inhalts welcher gelöscht werden soll</param>
        /// <response code="200">Inhalt erfolgreich gelöscht</response>
        /// <response code="400">Keine richtige Id angegeben</response>
        /// <returns>Response 200 at Success</returns>
        [HttpDelete("worksteps/content/{id}")]
        [Authorize(Roles = "employee,customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Löschen eines Arbeitsschritt Eintrag", Tags = ["Arbeitsschritte Einträge"])]
        [SwaggerResponse(200, "Inhalt erfolgreich gelöscht", typeof(IActionResult))]
        [SwaggerResponse(400, "Keine richtige Id angegeben", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> deleteWorkstepContent(
            [FromRoute, SwaggerParameter("Id des Inhalts welcher gelöscht werden soll", Required = true)] int id)
        {
            QueryResponse<object> response = await ticketManager.deleteWorkstepContent(id);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Dem Arbeitsschritt zugeordnete Mitarbeiter 
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Liste von zugeortneten Mitabeitern und Gruppen</response>
        /// <returns>Liste der zugeordneten Mitarbeiter</returns>
        [HttpGet("worksteps/{workstepid}/employees")]
        [Authorize(Roles = "employee,customer")]
        [SwaggerOperation(Summary = "Dem Arbeitsschritt zugeordnete Mitarbeiter", Tags = ["Arbeitsschritte"])]
        [SwaggerResponse(200, "Liste von zugeortneten Mitabeitern und Gruppen", typeof(SwaggerDataResponse<EmployeeGroupTicket[]>))]
        public async Task<IActionResult> getWorkstepEmployees(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid)
        {
            QueryResponse<List<EmployeeGroupTicket>> response = await ticketManager.getActiveEmployees(workstepid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Liste der erfassten Zeites eines Arbeitsschrittes 
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Liste aller erfassten Zeiten</response>
        /// <returns>Liste der erfassten Zeiten</returns>
        [HttpGet("worksteps/{workstepid}/times")]
        [Authorize(Roles = "employee,customer", Policy = "CanCustomerAccess")]
        [SwaggerOperation(Summary = "Liste der erfassten Zeites eines Arbeitsschrittes", Tags = ["Zeiten"])]
        [SwaggerResponse(200, "Liste aller erfassten Zeiten", typeof(SwaggerDataResponse<TicketTime[]>))]
        public async Task<IActionResult> getWorkstepTimes(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid)
        {
            QueryResponse<List<TicketTime>> response = await ticketManager.getAllWorkstepTimes(workstepid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt Termin eines Arbeitsschrittes zurück
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Termin des Arbeitsschrittes</response>
        /// <response code="404">Übergeben Arbeitsschritt konnte nicht gefunden werden.</response>
        /// <returns>Termin</returns>
        [HttpGet("worksteps/{workstepid}/appointment")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt Termin eines Arbeitsschrittes zurück", Tags = ["Termine"])]
        [SwaggerResponse(200, "Termin des Arbeitsschrittes", typeof(SwaggerDataResponse<Appointment>))]
        [SwaggerResponse(404, "Übergeben Arbeitsschritt konnte nicht gefunden werden.", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> getWorkstepAppointment(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid)
        {
            QueryResponse<Appointment> response = await ticketManager.getWorkstepAppointment(workstepid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt eine Liste der Tätigkeiten eines Arbeitsschrittes zurück
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <response code="200">Liste alle Tätigkeiten</response>
        /// <returns>Liste von Tätigkeiten</returns>
        [HttpGet("worksteps/{workstepid}/tasks")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt eine Liste der Tätigkeiten eines Arbeitsschrittes zurück", Tags = ["Tätigkeiten"])]
        [SwaggerResponse(200, "Liste alle Tätigkeiten", typeof(SwaggerDataResponse<WTask[]>))]
        public async Task<IActionResult> getWorkstepTasks(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid)
        {
            QueryResponse<WTask[]> response = await ticketManager.getAllWorkstepTasks(workstepid);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Für eine neue Tätigkeit dem Arbeitsschritt hinzu
        /// </summary>
        /// <param name="workstepid">Id des Arbeitsschrittes</param>
        /// <param name="task">Neue Tätigkeit</param>
        /// <response code="201">Erstellte Tätigkeit mit generierter Id</response>
        /// <returns>Erstellte Tätigkeit</returns>
        [HttpPost("worksteps/{workstepid}/tasks")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Für eine neue Tätigkeit dem Arbeitsschritt hinzu", Tags = ["Tätigkeiten"])]
        [SwaggerResponse(201, "Erstellte Tätigkeit mit generierter Id", typeof(SwaggerDataResponse<WTask>))]
        public async Task<IActionResult> addNewTaskToWorstep(
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepid,
            [FromBody, SwaggerRequestBody("Neue Tätigkeit", Required = true)] WTask task)
        {
            QueryResponse<WTask> response = await ticketManager.addNewTask(workstepid, task);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Updatet eine vorhanden Tätigkeit
        /// </summary>
        /// <param name="task">Komplette Tätigkeit die geupdatet werden soll</param>
        /// <response code="200">Geupdatete Tätigkeit</response>
        /// <returns>Geupdatete Tätigkeit</returns>
        [HttpPut("worksteps/tasks")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "ordnet die Tätigkeiten neu", Tags = ["Tätigkeiten"])]
        [SwaggerResponse(200, "Geupdatete Tätigkeit", typeof(SwaggerDataResponse<WTask>))]
        public async Task<IActionResult> updateWorkstepTask(
            [FromBody, SwaggerRequestBody("Komplette Tätigkeit die geupdatet werden soll")] WTask task)
        {
            QueryResponse<WTask> response = await ticketManager.updateTask(task);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// ordnet die Tätigkeiten neu
        /// </summary>
        /// <param name="task">Paare aus Tätigkeit und neuer Position</param>
        /// <response code="200">Geupdatete Tätigkeit</response>
        /// <returns>Geupdatete Tätigkeit</returns>
        [HttpPut("worksteps/tasks/reorder")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Updatet eine vorhanden Tätigkeit", Tags = ["Tätigkeiten"])]
        [SwaggerResponse(200, "Geupdatete Tätigkeit", typeof(SwaggerDataResponse<WTask>))]
        public async Task<IActionResult> reorderWorkstepTask(
            [FromBody, SwaggerRequestBody("Komplette Tätigkeit die geupdatet werden soll")] List<KeyValuePair<int, int>> task)
        {
            QueryResponse<object> response = await ticketManager.reorderWorkstepTasks(task);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Löschen einer Tätigkeit
        /// </summary>
        /// <param name="id">Id der Tätigkeit, die gelöscht werden soll</param>

        [HttpDelete("worksteps/tasks/{id}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Löschen einer Tätigkeit", Tags = ["Tätigkeiten"])]
        [SwaggerResponse(200)]
        public async Task<IActionResult> deleteWorkstepTask(
            [FromRoute, SwaggerParameter("Id der Tätigkeit, die gelöscht werden soll", Required = true)] int id)
        {
            QueryResponse<object> response = await ticketManager.deleteTask(id);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle Inhalte anhand einer Tätigkeit zurück
        /// </summary>
        /// <param name="id">Id der Tätigkeit</param>
        /// <response code="200">Liste der Inhalte</response>
        
        [HttpGet("worksteps/tasks/{id}/content")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt alle Inhalte anhand einer Tätigkeit zurück", Tags = ["Tätigkeiten", "Arbeitsschritte Einträge"])]
        [SwaggerResponse(200, "Liste der Inhalte", typeof(SwaggerDataResponse<WorkstepContent[]>))]
        public async Task<IActionResult> getAllContentByTask(
            [FromRoute, SwaggerParameter("Id der Tätigkeit", Required = true)] int id)
        {
            QueryResponse<List<WorkstepContent>> response = await ticketManager.getWorkstepContent("", -1, id, 0, -1);
            return response.handleQueryResponse();
        }
        
        /// <summary>
        /// Alle Zeiten, die gerade am Laufen sind
        /// </summary>
        /// <response code="200">Alle laufenden Zeiten</response>
        [HttpGet("worksteps/activetimes")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Alle Zeiten, die gerade am Laufen sind", Tags = ["Zeiten"])]
        [SwaggerResponse(200, "Alle laufenden Zeiten", typeof(SwaggerDataResponse<ActiveTicketTime[]>))]
        public async Task<IActionResult> getAllActiveWorkTimes()
        {
            QueryResponse<List<ActiveTicketTime>> response = await ticketManager.getAllActiveWorkTimes();
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Fügt einen neuen Arbeitsschritt hinzu 
        /// </summary>
        /// <param name="body">Neu zu erstellender Arbeitsschritt</param>
        /// <response code="201">Gibt des den Erzeugten Arbeitsschritt mit Basisinformattionen zurück</response>
        [HttpPost("workstep")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Fügt einen neuen Arbeitsschritt hinzu ", Tags = ["Arbeitsschritte"])]
        [SwaggerResponse(201, "Gibt des den Erzeugten Arbeitsschritt mit Basisinformattionen zurück", typeof(SwaggerDataResponse<WorkStepBase>))]
        public async Task<IActionResult> postNewWorkstep(
            [FromBody, SwaggerRequestBody("Neu zu erstellender Arbeitsschritt", Required = true)] Workstep body)
        {
            QueryResponse<Models.WorkStepBase> response = await ticketManager.createNewWorkstep(body);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Fügt eine neue Zeit hinzu oder gestoppt eine bestehende
        /// </summary>
        /// <param name="time">Zeit die erstellt oder gestoppt werden soll; id ist 0 -> neu erstellen; id ist nicht 0 -> Zeit wird gestoppt</param>
        /// <response code="200">Neue Zeit wurde erfolgreich eingetragen</response>
        /// <response code="409">Die gestoppte Zeit ist mehr als 24 Stunden alt</response>
        [HttpPost("time")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Fügt eine neue Zeit hinzu oder gestoppt eine bestehende", Tags = ["Zeiten"])]
        [SwaggerResponse(200, "Neue Zeit wurde erfolgreich eingetragen", typeof(SwaggerDataResponse<TicketTime>))]
        [SwaggerResponse(409, "Die gestoppte Zeit ist mehr als 24 Stunden alt", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> postNewTime(
            [FromBody, SwaggerRequestBody("Zeit die erstellt oder gestoppt werden soll; id ist 0 -> neu erstellen; id ist nicht 0 -> Zeit wird gestoppt", Required = true)] TicketTime time)
        {
            QueryResponse<TicketTime> response = await ticketManager.addNewTicketTime(time);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Angeben Zeit wird gelöscht
        /// </summary>
        /// <param name="id">Id der Zeit die gelöscht werden sol</param>
        /// <response code="400">Falsche angabe einer Zeiten ID</response>
        [HttpDelete("time/{id}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Angegeben Zeit wird gelöscht", Tags = ["Zeiten"])]
        [SwaggerResponse(200)]
        [SwaggerResponse(400, "Falsche angabe einer Zeiten ID", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> deleteTime(
            [FromRoute, SwaggerParameter("Id der Zeit die gelöscht werden sol", Required = true)] int id)
        {
            QueryResponse<object> response = await ticketManager.deleteTicketTime(id);
            return response.handleQueryResponse();
        }
        /// <summary>
        /// Hochladen einer Datei
        /// </summary>
        /// <response code="201">Datei erfolgreich gespeichert mit Erzeugter Anhang Id</response>
        /// <response code="400">Keine Datei übergeben</response>
        /// <response code="409">Datei existiert bereits</response>
        /// <returns>Gibt die Anhang Id zurück</returns>
        [HttpPost("file")]
        [Authorize(Roles = "employee,customer", Policy = "CanCustomerAccess")]
        [DisableRequestSizeLimit]
        [DisableFormValueModelBinding]
        [SwaggerOperation(Summary = "Hochladen einer Datei", Tags = ["Anhänge"])]
        [SwaggerResponse(201, "Datei erfolgreich gespeichert mit Erzeugter Anhang Id", typeof(SwaggerDataResponse<int>))]
        [SwaggerResponse(400, "Keine Datei übergeben", typeof(SwaggerErrorResponse))]
        [SwaggerResponse(409, "Datei existiert bereits", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> uploadFile()
        {
            QueryResponse<int> response = await files.saveFile(HttpContext);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Erstellt einen Ticketbericht
        /// </summary>
        /// <response code="500">Fehler beim Speichern</response>
        /// <response code="403">Datei existiert bereits</response>
        /// <returns>Gibt die Anhang Id zurück</returns>
        [HttpPost("file/ticketreport")]
        [SwaggerOperation(Summary = "Angegeben Zeit wird gelöscht", Tags = ["Anhänge"])]
        [SwaggerResponse(201)]
        [SwaggerResponse(500, "Fehler beim Speichern", typeof(SwaggerErrorResponse))]
        [SwaggerResponse(403, "Datei existiert bereits", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> createPDF([FromBody] TicketReportRequest report)
        {
            QueryResponse<int> response = await files.createTicketReportOnWeb(report);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Löschen eines Anhangs
        /// </summary>
        /// <param name="id">Id des Anhangs, welcher gelöscht werden soll</param>
        /// <response code="404">Angegebener Anhang konnte nicht gefunden werden</response>
        [HttpDelete("attachment/{id}/{ticketid}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Löschen eines Anhangs", Tags = ["Anhänge"])]
        [SwaggerResponse(200)]
        [SwaggerResponse(404, "Angegebener Anhang konnte nicht gefunden werden", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> deleteAttachment(
            [FromRoute, SwaggerParameter("Id des Anhangs, welcher gelöscht werden soll", Required = true)] int id)
        {
            QueryResponse<object> response = await files.deleteAttachment(id);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Herunterladen eines Anhangs
        /// </summary>
        /// <param name="id">Id des Anhangs, welcher heruntergeladen werden soll</param>
        /// <response code="200">Inhalt der heruntergeladenen Datei</response>
        /// <response code="401">kein token angeben oder token nicht gültig</response>
        /// <response code="404">Angegebener Anhang konnte nicht gefunden werden.</response>
        [HttpGet("attachment/{id}")]
        [AllowAnonymous]
        [SwaggerOperation(Summary = "Herunterladen eines Anhangs", Tags = ["Anhänge"])]
        [SwaggerResponse(401, "kein token angeben oder token nicht gültig", typeof(SwaggerErrorResponse))]
        [SwaggerResponse(404, "Angegebener Anhang konnte nicht gefunden werden.", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> downloadAttachment([FromRoute] int id, string token)
        {
            if (token == null)
            {
                return Unauthorized();
            }

            if (!await isValidToken(token))
            {
                return Unauthorized();
            }

            var jwtToken = new JwtSecurityToken(token);
            if (jwtToken == null || jwtToken.ValidFrom > DateTime.UtcNow || jwtToken.ValidTo < DateTime.UtcNow)
            {
                return Unauthorized();
            }

            // Employees get any attachment, customers those of their own released tickets, other roles none.
            string[] roles = jwtToken.Claims.Where(c => c.Type == "role").Select(c => c.Value).ToArray();
            if (!roles.Contains("employee") && !roles.Contains("customer"))
            {
                return Forbid();
            }

            QueryResponse<Dictionary<string, FileStream>> response = await files.downloadFile(id, roles.Contains("employee") ? 0 : Convert.ToInt32(jwtToken.Claims.First(c => c.Type == "id").Value));
            if (!response.Success)
            {
                return response.handleQueryResponse();
            }

            return File(response.Data.ElementAt(0).Value, "application/octet-stream", response.Data.ElementAt(0).Key);
        }

        private async Task<bool> isValidToken(string token)
        {
            JwtBearerOptions options = HttpContext.RequestServices
                .GetRequiredService<IOptionsMonitor<JwtBearerOptions>>()
                .Get(JwtBearerDefaults.AuthenticationScheme);
            TokenValidationParameters parameters = options.TokenValidationParameters.Clone();
            if (options.ConfigurationManager is BaseConfigurationManager configurationManager)
            {
                parameters.ConfigurationManager = configurationManager;
            }

            foreach (TokenHandler handler in options.TokenHandlers)
            {
                TokenValidationResult result = await handler.ValidateTokenAsync(token, parameters);
                if (result.IsValid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fügt einen Artikel zu einem Arbeitsschritt hinzu
        /// </summary>
        /// <param name="article">Artikel der hinzugefügt werden soll</param>
        /// <param name="ticketId">Id des Tickets</param>
        /// <param name="workstepId">Id des Arbeitsschrittes</param>
        /// <response code="201">Artikel erfolgreich hinzugefügt</response>
        /// <returns>Artikel Id</returns>
        [Authorize(Roles = "employee")]
        [HttpPost("{ticketId}/worksteps/{workstepId}/attachment/article")]
        [SwaggerOperation(Summary = "Fügt einen Artikel zu einem Arbeitsschritt hinzu", Tags = ["Artikel", "Arbeitsschritte"])]
        [SwaggerResponse(201, "Artikel erfolgreich hinzugefügt", typeof(SwaggerDataResponse<int>))]
        public async Task<IActionResult> addAttachments(
            [FromBody, SwaggerRequestBody("Artikel der hinzugefügt werden soll", Required = true)] ArticleBase article,
            [FromRoute, SwaggerParameter("Id des Tickets", Required = true)] int ticketId,
            [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepId)
        {
            QueryResponse<int> response = await files.addArticle(article, ticketId, workstepId);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle seine Termine für ein Datum zurück
        /// </summary>
        /// <param name="dateString">datum von wann Termine sein sollen -> DD-MM-YYYY</param>
        /// <response code="200">Liste aller Termine</response>
        /// <returns>Liste der Termine</returns>
        [HttpGet("appointment/{dateString}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt alle seine Termine für ein Datum zurück", Tags = ["Termine"])]
        [SwaggerResponse(200, "Liste aller Termine", typeof(SwaggerDataResponse<AppointmentItem[]>))]
        public async Task<IActionResult> getAllAppointmentsOfDate(
            [FromRoute, SwaggerParameter("datum von wann Termine sein sollen -> DD-MM-YYYY", Required = true)] string dateString)
        {
            DateTime dateTime = DateTime.ParseExact(dateString, "d-M-yyyy", CultureInfo.InvariantCulture);
            int userId = helper.getIdFromJWT();
            QueryResponse<AppointmentItem[]> response = await ticketManager.getAllAppointmentsByDate(dateTime, userId);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle seine Termine für ein Datum und einen Mitarbeiter zurück (ab version 1.8.0)
        /// </summary>
        /// <param name="dateString">datum von wann Termine sein sollen -> DD-MM-YYYY</param>
        /// <param name="userId">Id des User von denen die Termine sein sollen</param>
        /// <response code="200">Liste aller Termine</response>
        /// <returns>Liste der Termine</returns>
        [HttpGet("appointment/{dateString}/{userid}")]
        [Authorize(Roles = "see_other_worktimes")]
        [SwaggerOperation(Summary = "Gibt alle seine Termine für ein Datum und einen Mitarbeiter zurück (ab version 1.8.0)", Tags = ["Termine"])]
        [SwaggerResponse(200, "Liste aller Termine", typeof(SwaggerDataResponse<AppointmentItem[]>))]
        public async Task<IActionResult> getAllAppointmentsOfDateByUserId(
            [FromRoute, SwaggerParameter("datum von wann Termine sein sollen -> DD-MM-YYYY", Required = true)] string dateString, 
            [FromRoute, SwaggerParameter("Id des Mitarebeiters", Required = true)] int userId)
        {
            DateTime dateTime = DateTime.ParseExact(dateString, "d-M-yyyy", CultureInfo.InvariantCulture);
            QueryResponse<AppointmentItem[]> response = await ticketManager.getAllAppointmentsByDate(dateTime, userId);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Gibt alle Inhalte anhand eines Suchtextes zurück
        /// </summary>
        /// <param name="searchtext">Text nach dem gesucht werden soll</param>
        /// <response code="200">Alle Inhalte von Quicksearch</response>
        [HttpGet("quicksearch/content/{searchtext}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt alle Inhalte anhand eines Suchtextes zurück", Tags = ["Quicksearch"])]
        [SwaggerResponse(200, "Alle Inhalte von Quicksearch", typeof(SwaggerDataResponse<ContentQuickSearch[]>))]
        public async Task<IActionResult> getAllContentQuickSearch([FromRoute, SwaggerParameter("Text nach dem gesucht werden soll", Required = true)] string searchtext)
        {
            QueryResponse<ContentQuickSearch[]> response = await ticketManager.getAllTicketContent(searchtext);
            return response.handleQueryResponse();
        }
    }
}
