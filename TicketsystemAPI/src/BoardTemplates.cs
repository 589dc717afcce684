/*
 * Serves the board-template endpoints under api/boards/templates, open only to the employee role
 * because the class-level Authorize applies to every action. Each action binds its id from the
 * route and any template or filter list from the JSON body, hands them to BoardTemplateManager,
 * and turns the awaited result into the HTTP reply with handleQueryResponse(false). The controller
 * keeps no state of its own between requests. The four filter routes all call one manager method,
 * UpdateBoardTemplateFilter, and differ only in the BoardTemplateUpdateFilter value they pass and
 * the list type they bind.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Response;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace TicketsystemAPI.Controllers
{
    /// <summary>
    /// With ApiController, a body that cannot be bound or a non-numeric route id makes the request
    /// fail with 400 before the action body runs.
    /// </summary>
    [ApiController]
    [Route("api/boards/templates")]
    [Authorize(Roles = "employee")]
    public class BoardTemplates : ControllerBase
    {

        /// <summary>
        /// Set once by the constructor from dependency injection.
        /// </summary>
        public BoardManager BoardManager { get; set; }
        /// <summary>
        /// Every action in this controller goes through this manager.
        /// </summary>
        public BoardTemplateManager BoardTemplateManager { get; set; }


        /// <summary>
        /// ASP.NET Core builds the controller per request and resolves both managers from the
        /// service container, so both must be registered there or activation fails.
        /// </summary>
        public BoardTemplates(BoardManager boardManager, BoardTemplateManager boardTemplateManager)
        {
            BoardManager = boardManager;
            BoardTemplateManager = boardTemplateManager;
        }

        /// <summary>
        /// Gibt alle BoardTemplates zurück
        /// </summary>
        [HttpGet()]
        [SwaggerOperation(Summary = "Gibt alle Board-Templates zurück", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Angefragten Templates", Type = typeof(SwaggerDataResponse<BoardTemplateBase[]>))]
        public async Task<IActionResult> GetTemplates()
        {
            // The list is returned as stored; this action applies no filtering or paging.
            return (await BoardTemplateManager.GetBoardTemplates()).handleQueryResponse(false);
        }

        /// <summary>
        /// Erstellt ein neues Board Template
        /// </summary>
        /// <param name="boardTemplate">Das neue Template</param>
        [HttpPost()]
        [SwaggerOperation(Summary = "Erstellt ein neues Board Template", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich erstellt", Type = typeof(SwaggerDataResponse<BoardTemplate>))]
        public async Task<IActionResult> CreateTemplate([FromBody, SwaggerParameter("Neues Board Template", Required = true)] BoardTemplate boardTemplate)
        {
            // The posted template reaches the manager as bound; the controller sets no fields
            // itself.
            return (await BoardTemplateManager.CreateBoardTemplate(boardTemplate)).handleQueryResponse(false);
        }

        /// <summary>
        /// Gibt ein BoardTemplate anhand des ID zurück
        /// </summary>
        /// <param name="id">Id des Templates</param>
        [HttpGet("{id}")]
        [SwaggerOperation(Summary = "Gibt ein Board Template zurück", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Angefragtes Template", Type = typeof(SwaggerDataResponse<BoardTemplate>))]
        [SwaggerResponse(404, "Angegebenes Template existiert nicht", Type = typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> GetTemplate([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id)
        {
            // A template that does not exist is reported by the manager as 404, and
            // handleQueryResponse passes that status on.
            return (await BoardTemplateManager.GetBoardTemplate(id)).handleQueryResponse(false);
        }

        /// <summary>
        /// Löscht ein BoardTemplate anhand des ID
        /// </summary>
        /// <param name="id">Id des Templates</param>
        [HttpDelete("{id}")]
        [SwaggerOperation(Summary = "Löscht ein Board Template", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich gelöscht", Type = typeof(SwaggerDataResponse<object>))]
        public async Task<IActionResult> DeleteTemplate([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id)
        {
            // Only the id is sent; the manager decides what a missing id returns.
            return (await BoardTemplateManager.DeleteBoardTemplate(id)).handleQueryResponse(false);
        }

        /// <summary>
        /// Aktulisiert ein Board Template anhand des ID
        /// </summary>
        /// <param name="id">Id des Templates</param>
        /// <param name="boardTemplate">Geändertes Template</param>
        [HttpPut("{id}")]
        [SwaggerOperation(Summary = "Aktualisiert ein Board Template", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich aktualisiert", Type = typeof(SwaggerDataResponse<BoardTemplate>))]
        public async Task<IActionResult> UpdateTemplate([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id, [FromBody, SwaggerParameter("Neues Template", Required = true)] BoardTemplate boardTemplate)
        {
            // The route id and the body template are passed separately, and the controller does
            // not check them against each other, so UpdateBoardTemplate determines which record
            // changes.
            return (await BoardTemplateManager.UpdateBoardTemplate(id, boardTemplate)).handleQueryResponse(false);
        }

        /// <summary>
        /// Updatet die Tag-Filter eines Board Templates
        /// </summary>
        /// <param name="id">Id des Templates</param>
        /// <param name="tags">Geänderte Filter</param>
        [HttpPut("{id}/tags")]
        [SwaggerOperation(Summary = "Aktualisiert die Tags eines Board Templates", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich aktualisiert", Type = typeof(SwaggerDataResponse<List<TicketTag>>))]
        public async Task<IActionResult> UpdateTemplateTags([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id, [FromBody, SwaggerParameter("Neue Tags", Required = true)] List<TicketTag> tags)
        {
            // The enum value tells the shared method which filter to replace; for example, PUT
            // .../5/tags with two tags in the body calls UpdateBoardTemplateFilter(Tags, 5,
            // thoseTwoTags).
            return (await BoardTemplateManager.UpdateBoardTemplateFilter(BoardTemplateUpdateFilter.Tags, id, tags)).handleQueryResponse(false);
        }

        /// <summary>
        /// Updatet die Mitarbeiter eines Board Templates
        /// </summary>
        /// <param name="id">Id des Templates</param>
        /// <param name="employees">Geänderte Filter</param>
        [HttpPut("{id}/employees")]
        [SwaggerOperation(Summary = "Aktualisiert die Mitarbeiter eines Board Templates", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich aktualisiert", Type = typeof(SwaggerDataResponse<List<Employee>>))]
        public async Task<IActionResult> UpdateTemplateTags([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id, [FromBody, SwaggerParameter("Neue Mitarbeiter", Required = true)] List<Employee> employees)
        {
            // This action shares the name UpdateTemplateTags with the tags action, but attribute
            // routing tells them apart by route, so it handles .../{id}/employees and passes
            // BoardTemplateUpdateFilter.Employees with the bound employee list.
            return (await BoardTemplateManager.UpdateBoardTemplateFilter(BoardTemplateUpdateFilter.Employees, id, employees)).handleQueryResponse(false);
        }

        /// <summary>
        /// Updatet die Status-View-Selects eines Board Templates
        /// </summary>
        /// <param name="id">Id des Templates</param>
        /// <param name="views">Geänderte Filter</param>
        [HttpPut("{id}/status-view-select")]
        [SwaggerOperation(Summary = "Aktualisiert die Status-View-Selects eines Board Templates", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich aktualisiert", Type = typeof(SwaggerDataResponse<List<BoardStatusViewSelect>>))]
        public async Task<IActionResult> UpdateTemplateStatusViewSelect([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id, [FromBody, SwaggerParameter("Neue Status-View-Selects", Required = true)] List<BoardStatusViewSelect> views)
        {
            // Same pattern as the tag and employee routes, with StatusViewSelect choosing the
            // status-view list.
            return (await BoardTemplateManager.UpdateBoardTemplateFilter(BoardTemplateUpdateFilter.StatusViewSelect, id, views)).handleQueryResponse(false);
        }

        /// <summary>
        /// Updatet die Card-View-Selects eines Board Templates
        /// </summary>
        /// <param name="id">Id des Templates</param>
        /// <param name="views">Geänderte Filter</param>
        [HttpPut("{id}/card-view")]
        [SwaggerOperation(Summary = "Aktualisiert die Card-View-Selects eines Board Templates", Tags = new[] { "Board Template" })]
        [SwaggerResponse(200, "Erfolgreich aktualisiert", Type = typeof(SwaggerDataResponse<List<BoardCardView>>))]
        public async Task<IActionResult> UpdateTemplateCardView([FromRoute, SwaggerParameter("Id des Templates", Required = true)] int id, [FromBody, SwaggerParameter("Neue Card-View-Selects", Required = true)] List<BoardCardView> views)
        {
            // The route segment is card-view while the enum member is CardView; renaming either
            // one changes the URL or the filter branch on its own.
            return (await BoardTemplateManager.UpdateBoardTemplateFilter(BoardTemplateUpdateFilter.CardView, id, views)).handleQueryResponse(false);
        }

    }
}
