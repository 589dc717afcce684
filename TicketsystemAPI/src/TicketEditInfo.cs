/*
 * Serves the read-only lookup data that ticket editing needs: types, groups with employees, ticket
 * states, and task templates with their items. Each action awaits one TicketEditInfoManager call
 * that returns a QueryResponse, then hands it to handleQueryResponse to build the HTTP result. The
 * controller does no filtering itself and keeps no state beyond the injected manager.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;

namespace TicketsystemAPI.Controllers
{

    [ApiController]
    [Route("api/ticket/editinfo")]
    [ApiVersion("1.0")]
    public class TicketEditInfo : ControllerBase
    {
        /// <summary>
        /// The manager comes from dependency injection and is kept in a read-only property that
        /// every action below uses.
        /// </summary>
        public TicketEditInfo(Services.TicketEditInfoManager ticketEditInfoManager)
        {
            this.TicketEditInfoManager = ticketEditInfoManager;
        }

        public Services.TicketEditInfoManager TicketEditInfoManager { get; }

        /// <summary>
        /// This endpoint is open to customers as well as employees and mail management. The search
        /// text is read from the query string and passed to getAllArts unchanged, or the parameter
        /// default if it is omitted.
        /// </summary>
        [HttpGet("art")]
        [Authorize(Roles = "employee,customer,mailmanagement")]
        [SwaggerResponse(200, "Liste von allen verfügbaren Arten", typeof(SwaggerDataResponse<Art[]>))]
        [SwaggerOperation(Summary = "Gibt alle verfügbaren Ticketarten und Kontaktarten zurück", Tags = ["Allgemeine Ticketinformationen"])]
        public async Task<IActionResult> getArts([FromQuery, SwaggerParameter("Suchtext")]string searchText = "")
        {
            Models.Response.QueryResponse<List<Art>> arts = await this.TicketEditInfoManager.getAllArts(searchText);

            return arts.handleQueryResponse();
        }

        /// <summary>
        /// Customers are excluded here. The manager returns a List&lt;Object&gt; because, per the
        /// response description, it holds two arrays of different kinds, groups first and employees
        /// second, so no typed Swagger schema is declared.
        /// </summary>
        [HttpGet("employees")]
        [Authorize(Roles = "employee,mailmanagement")]
        [SwaggerResponse(200, "Gruppen und Mitarbeiter; Erstes Array sind alle Gruppen, Zweites Array sind alle Mitarbeiter")]
        [SwaggerOperation(Summary = "Gibt alle hinterlegten Gruppen und Mitarbeite zurück", Tags = ["Allgemeine Ticketinformationen"])]
        public async Task<IActionResult> getEmployees([FromQuery, SwaggerParameter("Suchtext")]string searchText = "")
        {
            Models.Response.QueryResponse<List<Object>> employees = await this.TicketEditInfoManager.getAllEmployees(searchText);

            return employees.handleQueryResponse();
        }

        [HttpGet("ticketstates")]
        [Authorize(Roles = "employee,customer,mailmanagement")]
        [SwaggerResponse(200, "Liste aller Stati", typeof(SwaggerDataResponse<TicketState[]>))]
        [SwaggerOperation(Summary = "Gibt jeden Ticketstatus zurück den ein Ticket haben kann", Tags = ["Allgemeine Ticketinformationen"])]
        public async Task<IActionResult> getTicketStates()
        {
            Models.Response.QueryResponse<List<TicketState>> states = await this.TicketEditInfoManager.getAllTicketStates();

            return states.handleQueryResponse();
        }

        /// <summary>
        /// Task templates and their items are limited to the employee role. For the items, the
        /// template id comes from the route, so GET api/ticket/editinfo/tasktemplates/5 asks
        /// GetAllTaskTemplateItems for template 5.
        /// </summary>
        [HttpGet("tasktemplates")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200, "Liste der Task-Templates", typeof(SwaggerDataResponse<TaskTemplateBase[]>))]
        [SwaggerOperation(Summary = "Gibt die Templates für Tasks zurück", Tags = ["Tasks-Template"])]
        public async Task<IActionResult> getTaskTemplates()
        {
            Models.Response.QueryResponse<TaskTemplateBase[]> templates = await this.TicketEditInfoManager.GetAllTaskTemplates();
            return templates.handleQueryResponse();
        }

        [HttpGet("tasktemplates/{id}")]
        [Authorize(Roles = "employee")]
        [SwaggerResponse(200, "Liste der Items", typeof(SwaggerDataResponse<TaskTemplateItem[]>))]
        [SwaggerOperation(Summary = "Gibt die Items für ein Template zurück", Tags = ["Tasks-Template"])]
        public async Task<IActionResult> getTaskTemplateItems([FromRoute]int id)
        {
            Models.Response.QueryResponse<TaskTemplateItem[]> templates = await this.TicketEditInfoManager.GetAllTaskTemplateItems(id);
            return templates.handleQueryResponse();
        }
    }
}
