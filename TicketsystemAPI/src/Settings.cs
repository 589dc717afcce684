/*
 * Exposes administrative HTTP endpoints under api/Settings for ticket kinds, ticket states,
 * ticket-number templates, employees, employee groups, mail settings, customer-login settings, the
 * ticket report, task templates, ticket tags and OpenAI data. Each action takes its input from the
 * JSON body or an integer route segment and passes it unchanged to the single injected
 * TicketEditInfoManager. It then turns the returned QueryResponse into the HTTP result through
 * handleQueryResponse. The controller keeps no state besides that manager, so validation,
 * persistence and status codes are decided by the manager and the response helper.
 */
using TelviMex.Basic.DTO.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Models;
using Models.Response;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.ComponentModel.Design;
using System.Net.Mail;
using System.Security.Authentication;
using System.Security.Claims;
using System.Web;

namespace TicketsystemAPI.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name, so every route here starts with api/Settings,
    /// matched case-insensitively; DELETE api/Settings/tag/5 reaches deleteTicketTag with id 5.
    /// [ApiController] answers model-binding errors with 400 before an action runs, so DELETE
    /// api/Settings/art/abc never reaches deleteArt.
    /// </summary>
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "access_settings")]
    public class Settings : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor and only read afterwards. Every action delegates to it, so
        /// this controller's behaviour follows whatever this manager and its QueryResponse results
        /// do.
        /// </summary>
        public TicketEditInfoManager TicketEditInfoManager { get; }

        /// <summary>
        /// ASP.NET Core creates the controller per request and resolves the manager from the
        /// dependency-injection container; without a registered TicketEditInfoManager, activation
        /// fails before any action runs.
        /// </summary>
        public Settings(TicketEditInfoManager ticketEditInfoManager)
        {
            TicketEditInfoManager = ticketEditInfoManager;
        }

        [SwaggerOperation(Summary = "Erstellt eine neue Ticketart", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status201Created, Description = "Die erstellte Ticketart", Type = typeof(SwaggerDataResponse<Art>))]
        [HttpPost("art")]
        public async Task<IActionResult> createArt([FromBody] Art art )
        {
            // The Art from the body goes to the manager as received; this action adds no checks of
            // its own.
            QueryResponse<Art> resp = await TicketEditInfoManager.createArt(art);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet eine Ticketart", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status201Created, Description = "Die geupdatetet Ticketart", Type = typeof(SwaggerDataResponse<Art>))]
        [HttpPut("art")]
        public async Task<IActionResult> updateTicketArt([FromBody] Art art)
        {
            // Create and update share the art route and the same body type; only the HTTP verb,
            // POST versus PUT, selects which manager call runs.
            QueryResponse<Art> resp = await TicketEditInfoManager.updateArt(art);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Löscht eine Ticketart", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status200OK, Description = "", Type = typeof(SwaggerDataResponse<Art>))]
        [HttpDelete("art/{id}")]
        public async Task<IActionResult> deleteArt([FromRoute] int id)
        {
            // The result carries no typed data, hence QueryResponse<object>; the id comes from the
            // route, so DELETE api/Settings/art/3 passes 3.
            QueryResponse<object> resp = await TicketEditInfoManager.deleteArt(id);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Erstellt einen neuen Ticketstatus", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status201Created, Description = "Erstellter Status", Type = typeof(SwaggerDataResponse<TicketState[]>))]
        [HttpPost("ticketstates")]
        public async Task<IActionResult> createTicketState([FromBody] TicketState state)
        {
            // The posted state is handed whole to the manager, and the awaited result is converted
            // only after the manager call completes.
            QueryResponse<TicketState> resp = await TicketEditInfoManager.createTicketState(state);  
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Ändert einen Ticketstatus", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status200OK, Description = "Erstellter Status", Type = typeof(SwaggerDataResponse<TicketState[]>))]
        [HttpPut("ticketstates")]
        public async Task<IActionResult> changeTicketState([FromBody] TicketState state)
        {
            // This PUT route has no id segment, so whatever identifies the state to change has to
            // come from the body.
            QueryResponse<TicketState> resp = await TicketEditInfoManager.updateTicketState(state);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Setzt ein Ticekt Status auf gelöscht", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status200OK, Description = "Erfolgreich gelöscht", Type = typeof(SwaggerDataResponse<TicketState[]>))]
        [HttpDelete("ticketstates/{id}")]
        public async Task<IActionResult> deleteTicektStats([FromRoute] int id)
        {
            // Only the integer id from the route reaches the manager; no body is read for this
            // deletion.
            QueryResponse<object> resp = await TicketEditInfoManager.deleteTicketState(id);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet das Template für Ticketnummerierung", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status200OK, "Template wurde geändert")]
        [HttpPut("ticketnumbers")]
        public IActionResult updateTicketNumber([FromBody] TicketNumberUpdate ticketNumber)
        {
            // The manager method here is synchronous, so the action returns an IActionResult
            // directly instead of a Task, as do the other non-async actions in this class.
            QueryResponse<object> resp = TicketEditInfoManager.updateTicketNumber(ticketNumber);

            // This is the only action that passes ifFailedReturnExceptionMessage as false; every
            // other action relies on the helper's default for that flag.
            return resp.handleQueryResponse(ifFailedReturnExceptionMessage: false);
        }

        [SwaggerOperation(Summary = "Gibt das Template für die Ticketnummerierung zurück", Tags = ["Ticket-Einstellungen"])]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "employee")]
        [SwaggerResponse(StatusCodes.Status200OK, "das Template", Type = typeof(SwaggerDataResponse<TicketNumberUpdate>))]
        [HttpGet("ticketnumbers")]
        public IActionResult getNumberTemplate()
        {
            // No input is taken; the manager's result is converted in the same expression.
            return TicketEditInfoManager.getTicketNumberTemplate().handleQueryResponse();
        }

        /// <summary>
        /// From here on, actions carry no extra Authorize attribute, so the class-level
        /// access_settings role alone admits callers to the employee, group, mail, customer-login,
        /// report, task-template, tag and OpenAI endpoints.
        /// </summary>
        [SwaggerOperation(Summary = "erstellt einen neuen Mitarbeiter", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Mitarbeiter erfolgreich erstelle", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPost("employee")]
        public async Task<IActionResult> createEmployee([FromBody] Employee employee)
        {
            // The manager returns a QueryResponse typed to Employee, and that result, not the
            // request body, is what gets converted into the HTTP answer.
            QueryResponse<Employee> resp = await TicketEditInfoManager.createEmployee(employee);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet einen bestehenden Mitarbeiter", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Mitarbeiter erfolgreich geupdatet", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPut("employee")]
        public async Task<IActionResult> updateEmployee([FromBody] Employee employee)
        {
            // As with the other update actions, the record to change is chosen by data in the
            // body, because this PUT route has no id segment.
            QueryResponse<Employee> resp = await TicketEditInfoManager.updateEmployee(employee);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Löscht einen Mitarbeiter", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Mitarbeiter erfolgreich gelöscht", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpDelete("employee/{id}")]
        public async Task<IActionResult> deleteEmployee([FromRoute] int id)
        {
            // Deletion goes by route id only; DELETE api/Settings/employee/12 passes 12 to the
            // manager.
            QueryResponse<object> resp = await TicketEditInfoManager.deleteEmployee(id);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Erstellt eine neue Benutzergruppe ", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Benutzergruppe", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPost("employeegroup")]
        public async Task<IActionResult> createEmployeeGroup([FromBody] EmployeeGroupe group)
        {
            // Group create and update share the employeegroup route and the EmployeeGroupe body
            // type, and are told apart only by POST versus PUT.
            QueryResponse<EmployeeGroupe> resp = await TicketEditInfoManager.createEmployeeGroup(group);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet eine bestehende Benutzergruppe ", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Benutzergruppe", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPut("employeegroup")]
        public async Task<IActionResult> updateEmployeeGroup([FromBody] EmployeeGroupe group)
        {
            QueryResponse<EmployeeGroupe> resp = await TicketEditInfoManager.updateEmployeeGroup(group);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Löscht eine bestehende Benutzergruppe ", Tags = ["Mitarbeiterverwaltung"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Benutzergruppe", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpDelete("employeegroup/{id}")]
        public async Task<IActionResult> deletEmployeeGroup([FromRoute] int id)
        {
            // Only the integer route id is forwarded; the body, if any, is ignored.
            QueryResponse<object> resp = await TicketEditInfoManager.deleteEmployeeGroup(id);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet die E-Mail Einstellungen.", Tags = ["Mail-Einstellungen"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich geupdatet",Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPut("mail")]
        public IActionResult updateMailSettings([FromBody] EmailSettings mail)
        {
            // The same EmailSettings shape is accepted here for saving and by sendTestMail for a
            // trial send.
            return TicketEditInfoManager.updateEmailSettings(mail).handleQueryResponse();
        }


        [SwaggerOperation(Summary = "Gibt die Mail Einstellungen zurück", Tags = ["Mail-Einstellungen"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Mail Einstellungen", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpGet("mail")]
        public IActionResult getMailSettings()
        {
            // Takes no input; the synchronous manager result is converted directly.
            return TicketEditInfoManager.getEmailSettings().handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Sendet eine Testmail", Tags = ["Mail-Einstellungen"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Testmail erfolgreich gesendet", Type = typeof(SwaggerDataResponse<Employee>))]
        [HttpPost("mail/testmail")]
        public async Task<IActionResult> sendTestMail([FromBody] EmailSettings settings)
        {
            // The settings handed to the manager here are the ones from this request's body,
            // separate from the stored values that getMailSettings returns.
            QueryResponse<object> resp = await TicketEditInfoManager.sendTestMail(settings);
            return resp.handleQueryResponse();   
        }

        [SwaggerOperation(Summary = "Gibt die Einstellungen für Kundenanmeldung zurück",Tags = ["CustomerLogin"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Einstellungen für Kunden-Login",Type = typeof(SwaggerDataResponse<Models.User.CustomerLogin>))]
        [HttpGet("customerlogin")]
        public IActionResult getCustomerLoginSettings() {
            // Reading and saving customer-login settings share the customerlogin route, split by
            // GET and PUT.
            return TicketEditInfoManager.GetCustomerLoginSettings().handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Speichert die Einstellungen für Kundenanmeldung ", Tags = ["CustomerLogin"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Einstellungen für Kundenlogin",Type = typeof(SwaggerDataResponse<Models.User.CustomerLogin>))]
        [HttpPut("customerlogin")]
        public IActionResult updateCustomerLoginSettings([FromBody] Models.User.CustomerLogin data)
        {
            // The manager call is synchronous, so its result is converted straight away without
            // awaiting.
            return TicketEditInfoManager.UpdateCustomerLogin(data).handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet das Template für Ticketreport", Tags = ["Ticket-Report"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich geupdatet", Type = typeof(SwaggerDataResponse<Models.User.CustomerLogin>))]
        [HttpPut("ticketreport")]
        public async Task<IActionResult> updateTicketReport([FromBody] SubscriptionChange<string> body)
        {
            // The body is a SubscriptionChange of string; it goes unchanged to the manager, which
            // is awaited before conversion.
            QueryResponse<object> resp = await TicketEditInfoManager.UpdateTicketReport(body);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Erstellt ein Template für Tasks", Tags = ["Tasks-Template"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Erstelltes Template", Type = typeof(SwaggerDataResponse<Models.TaskTemplateBase>))]
        [HttpPost("tasktemplate")]
        public async Task<IActionResult> createTaskTemplate([FromBody] Models.TaskTemplateBase data)
        {
            // Task items have their own endpoint, updateTaskItems, which takes them together with
            // the id of an existing template.
            QueryResponse<Models.TaskTemplateBase> resp = await TicketEditInfoManager.CreateTaskTemplate(data);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet ein Template für Tasks", Tags = ["Tasks-Template"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich", Type = typeof(SwaggerDataResponse<Models.TaskTemplateBase>))]
        [HttpPut("tasktemplate")]
        public async Task<IActionResult> updateTaskTemplate([FromBody] Models.TaskTemplateBase data)
        {
            // The PUT route has no id segment, so the template to change is identified by the body
            // alone.
            QueryResponse<Models.TaskTemplateBase> resp = await TicketEditInfoManager.updateTaskTemplate(data);
            return resp.handleQueryResponse();
        }


        [SwaggerOperation(Summary = "Erstellt oder updatet die Template Items", Tags = ["Tasks-Template"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich", Type = typeof(SwaggerDataResponse<Models.TaskTemplateBase>))]
        [HttpPut("tasktemplate/tasks/{templateId}")]
        public async Task<IActionResult> updateTaskItems([FromBody] Models.TaskTemplateItem[] items,[FromRoute] int templateId)
        {
            // Items come from the JSON array in the body and the template id from the route; PUT
            // api/Settings/tasktemplate/tasks/7 with two items passes both items together with 7.
            QueryResponse<object> resp = await TicketEditInfoManager.UpdateTaskTemplateItems(items ,templateId);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Löscht ein Task-Template", Tags = ["Tasks-Template"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich gelöscht", Type = typeof(SwaggerDataResponse<object>))]
        [HttpDelete("tasktemplate/{templateId}")]
        public async Task<IActionResult> deleteTaskTemplate([FromRoute] int templateId)
        {
            // The id is bound from the templateId route segment, whose name matches the parameter.
            QueryResponse<object> resp = await TicketEditInfoManager.DeleteTaskTemplate(templateId);
            return resp.handleQueryResponse();
        }



        [SwaggerOperation(Summary = "Erstellt eine neuen Ticket-Tag", Tags = ["Ticket-Tags"])]
        [SwaggerResponse(StatusCodes.Status201Created, "Erfolgreich erstellt", Type = typeof(SwaggerDataResponse<TicketTag>))]
        [HttpPost("tag")]
        public async Task<IActionResult> createTicketTag([FromBody] TicketTag tag)
        {
            // Tags are created by POST and updated by PUT on the same tag route with the same
            // TicketTag body.
            QueryResponse<TicketTag> resp = await TicketEditInfoManager.CreateTicketTag(tag);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Löscht eine Ticket-Tag", Tags = ["Ticket-Tags"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich gelöscht", Type = typeof(SwaggerDataResponse<object>))]
        [HttpDelete("tag/{id}")]
        public async Task<IActionResult> deleteTicketTag([FromRoute] int id)
        {
            // Only the integer id from the route is passed; DELETE api/Settings/tag/4 passes 4.
            QueryResponse<object> resp = await TicketEditInfoManager.DeleteTicketTag(id);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet eine Ticket-Tag", Tags = ["Ticket-Tags"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich geupdatet", Type = typeof(SwaggerDataResponse<object>))]
        [HttpPut("tag")]
        public async Task<IActionResult> updateTicketTag([FromBody] TicketTag tag)
        {
            // As with the other updates, the tag to change is identified by the body, since this
            // route has no id segment.
            QueryResponse<TicketTag> resp = await TicketEditInfoManager.UpdateTicketTag(tag);
            return resp.handleQueryResponse();
        }

        [SwaggerOperation(Summary = "Updatet die daten für OpenAI", Tags = ["OpenAI"])]
        [SwaggerResponse(StatusCodes.Status200OK, "Erfolgreich geupdatet", Type = typeof(SwaggerDataResponse<Object>))]
        [HttpPut("openai")]
        public IActionResult updateTicketTag([FromBody] TelviMex.Basic.DTO.Settings.OpenAI data)
        {
            // The manager call is synchronous, so its result is converted directly without
            // awaiting.
            return TicketEditInfoManager.UpdateOpenAI(data).handleQueryResponse();
        }
    }
}
