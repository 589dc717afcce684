using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Swagger;
using Services;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace TicketsystemAPI.Controllers
{
    /// <summary>
    /// [ApiController] makes model-binding failures return 400 before the action runs, and it
    /// requires attribute routing, which the Route attribute below supplies.
    /// </summary>
    [ApiController]
    [Route("api/ticket/[controller]")]
    public class Board : ControllerBase
    {

        /// <summary>
        /// Set once from dependency injection in the constructor. Every action here forwards to it,
        /// so this class holds no board logic of its own.
        /// </summary>
        public BoardManager BoardManager { get; set; }

        /// <summary>
        /// The container supplies the BoardManager. Adding a constructor parameter means
        /// registering that type as a service too, or activating the controller fails.
        /// </summary>
        public Board(BoardManager boardManager)
        {
            BoardManager = boardManager;
        }

        /// <summary>
        /// Gibt alle Boards zurück und nur 10 Tickets in jedem Status
        /// </summary>
        /// <response code="200">Adresse des Ansprechpartners</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpGet()]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt alle Boards und deren Tickets zurück. Maximal 10 Tickets in einem Status!", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Adresse des Ansprechpartners", Type = typeof(SwaggerDataResponse<TicketBoard[]>))]
        [SwaggerResponse(400, "Falsche oder keine Queryparamerter übergeben")]
        public async Task<IActionResult> getAllBoards([FromQuery, SwaggerParameter("Angegebener Zeitraum: all, today,7Days, 30Days, 3Month, 6Month, 12Month, custom", Required = true)] string selectedDate, [FromQuery, SwaggerParameter("Tags, die den verschiedenen Arbeitsschritten zugeordent werden: 1,3,7...", Required = false)] string tags = "", [FromQuery, SwaggerParameter("BenutzerIds von denen die Tickets geholt werden sollen: 1,5,8... Wenn nichts angegeben Id aus Token.", Required = false)] string userIds = "", [FromQuery, SwaggerParameter("Suchtext nachdem gefiltert werden kannn", Required = false)] string searchText = "", [FromQuery, SwaggerParameter("Ob alle, nur beobachter oder nur nach bearbeiter: all, onlyEditor, onlyViewer", Required = false)] string editfilter = "all")
        {
            // The filters arrive as raw comma-separated strings, for example tags "1,3,7" or
            // userIds "1,5,8", and are passed unparsed. The empty-string defaults are what
            // BoardManager receives when a query key is omitted, so an empty value must keep
            // meaning "no filter" there.
            return (await BoardManager.getBoards(selectedDate, tags, userIds, searchText, editfilter)).handleQueryResponse(false);
        }


        /// <summary>
        /// Gibt die nächsten 10 Tickets eines Boards zurück
        /// </summary>
        /// <param name="boardId">Id des Boards von dem weitere Tickets geholt werden sollen</param>
        /// <param name="selectedDate">Das ausgewählte Datum</param>
        /// <param name="offset">Offset der Tickets</param>
        /// <response code="200">Weitere Tickets für ein Boards</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpGet("offset")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Die nächsten 10 Tickets eines Boards", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Weitere Tickets für ein Boards", Type = typeof(SwaggerDataResponse<BoardTicket[]>))]
        [SwaggerResponse(400, "Falsche oder keine Queryparamerter übergeben")]
        public async Task<IActionResult> getBoardTicketsWithOffset([FromQuery, SwaggerParameter("Id des Status von dem weitere Tickets geholt werden sollen", Required = true)] int boardId, [FromQuery, SwaggerParameter("Angegebener Zeitraum: all, today,7Days, 30Days, 3Month, 6Month, 12Month, custom", Required = true)] string selectedDate, [FromQuery, SwaggerParameter("Wie viele Tickets überspruchen werden sollen", Required = true)] int offset = 10, [FromQuery, SwaggerParameter("Tags, die den verschiedenen Arbeitsschritten zugeordent werden: 1,3,7...", Required = false)] string tags = "", [FromQuery, SwaggerParameter("BenutzerIds von denen die Tickets geholt werden sollen: 1,5,8... Wenn nichts angegeben Id aus Token.", Required = false)] string userIds = "", [FromQuery, SwaggerParameter("Suchtext nachdem gefiltert werden kannn", Required = false)] string searchText = "", [FromQuery, SwaggerParameter("Ob alle, nur beobachter oder nur nach bearbeiter: all, onlyEditor, onlyViewer", Required = false)] string editfilter = "all")
        {
            // When the query has no offset, binding falls back to 10 even though Swagger marks it
            // required. So a bare call gets the second block of ten, matching the first block that
            // getAllBoards already returned. Offset 20 skips 20 tickets and returns the third
            // block. boardId is the status column the page belongs to.
            return (await BoardManager.getTicketsWithOffset(boardId, selectedDate, offset, tags, userIds, searchText, editfilter)).handleQueryResponse(false);
        }


        /// <summary>
        /// Updatet das Board/Status eines Tickets
        /// </summary>
        /// <param name="ticketId">Id des Tickets welches geändert werden soll</param>
        /// <param name="newPosition">Neue Sort-Position</param>
        /// <param name="status">Der neue Status des Tickets</param>
        /// <param name="closed">Ob der Status abgeschlossen ist</param>
        /// <response code="200">Erfolgreich geupdatet</response>
        /// <response code="400">Falsche oder keine Queryparamerter übergeben</response>
        [HttpPut("item/position")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Updatet die Position/Status eines Tickets", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Erfolgreich geupdatet")]
        [SwaggerResponse(400, "Falsche oder keine Queryparamerter übergeben")]
        public async Task<IActionResult> updateItemPosition([FromQuery, SwaggerParameter("Id des Tickets welches geändert werden soll", Required = true)] int ticketId, [FromQuery, SwaggerParameter("Neue Sort-Position", Required = true)] int newPosition, [FromQuery, SwaggerParameter("Der neue Status des Tickets", Required = true)]int status, [FromQuery, SwaggerParameter("Ob der Status abgeschlossen ist", Required = true)] bool closed)
        {
            // Four query values travel together: the ticket, its new sort slot, the target status
            // and whether that status is closed. All are bound as required primitives, so a
            // missing or non-numeric value leaves the default (0 or false) unless validation
            // rejects it first.
            return (await BoardManager.updateTicketPosition(ticketId, newPosition, status, closed)).handleQueryResponse(false);
        }

        /// <summary>
        /// Gibt alle möglichen Tags zurück, die einem Ticket zugeordnet werden können
        /// </summary>
        /// <response code="200">Erfolgreich geupdatet</response>
        [HttpGet("tags")]
        [Authorize(Roles = "employee, customer")]
        [SwaggerOperation(Summary = "Gibt alle möglichen Tags zurück, die einem Ticket zugeordnet werden können.", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Erfolgreich geupdatet", Type = typeof(SwaggerDataResponse<TicketTag[]>))]
        public async Task<IActionResult> getTags()
        {
            // This is the only Board action open to both roles. Customers need the same tag list
            // when they open tickets.
            return (await BoardManager.getTags()).handleQueryResponse(false);
        }
        
        /// <summary>
        /// Updatet, die Position eines Boards
        /// </summary>
        /// <param name="boardList">Zuordnung der Boards zu ihrer neuen Position</param>
        /// <response code="200">Erfolgreich geupdatet</response>
        [HttpPut("reorder")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Passt die Position des Boards an", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Erfolgreich geupdatet")]
        public async Task<IActionResult> reorderBoards([FromBody]Dictionary<int, int> boardList)
        {
            // The JSON body is an object whose keys are board ids and whose values are their new
            // positions. For example {"3":0,"5":1} puts board 3 first and board 5 second. The keys
            // are JSON strings and must parse as int, or binding fails with 400.
            return (await BoardManager.reorderBoards(boardList)).handleQueryResponse(false);
        }

        /// <summary>
        /// Gibt die Zeit des Zeitstrahles anhand der Zeit in den einzelnen Statusen zurück
        /// </summary>
        /// <param name="statusId">Id des Status</param>
        /// <param name="ticketId">Id des Tickets</param>
        /// <response code="200">Zeiten objekt</response>
        [HttpGet("targetTime/{statusId}/{ticketId}")]
        [Authorize(Roles = "employee")]
        [SwaggerOperation(Summary = "Gibt die Zeit zurück, die ein Ticket zurückgegeben werden soll", Tags = new[] { "Board" })]
        [SwaggerResponse(200, "Zeiten objekt", Type = typeof(SwaggerDataResponse<BoardTargetTimeResponse>))]
        public async Task<IActionResult> GetTargetTimeByTicket([FromRoute]int statusId, [FromRoute]int ticketId)
        {
            // Both ids come from the path, so a request to targetTime/4/120 asks for status 4 of
            // ticket 120. The order of the segments must match the order of the parameters.
            return (await BoardManager.GetTargetTime(statusId, ticketId)).handleQueryResponse(false);
        }


    }
}
