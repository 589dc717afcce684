/*
 * Returns one day's ticket time items for a timeline view, either for the calling employee or,
 * with an extra role, for another user. Both actions pass a user id and the unparsed date string
 * to TicketTimelineManager.getTimeItems and differ only in where that id comes from.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace TicketsystemAPI.Controllers
{
    [Route("api/ticket/timeline")]
    [ApiController]
    [Authorize(Roles = "employee")]
    public class timeline : Controller
    {
        public Services.TicketTimelineManager TtManager { get; }
        public Services.Helper Helper { get; }

        public timeline(Services.TicketTimelineManager ttManager, Services.Helper helper)
        {
            this.Helper = helper;
            this.TtManager = ttManager;
        }

        [HttpGet("")]
        [SwaggerOperation(Summary = "Gibt die Ticketzeiten für einen tag zurück", Tags = ["Ticketzeiten Timeline"])]
        [SwaggerResponse(200)]
        public async Task<IActionResult> getTimeline(string date)
        {
            // The id is read from the caller's JWT through Helper, so this route can only show the
            // caller's own items.
            int adminId = Helper.getIdFromJWT();

            Models.Response.QueryResponse<List<Models.TicketTimelineItem>> state = await TtManager.getTimeItems(adminId, date);

            return state.handleQueryResponse();
        }

        /// <summary>
        /// This role check adds to the class-level employee requirement, so the caller needs both
        /// roles. The date is bound from the query string.
        /// </summary>
        [HttpGet("{userId}")]
        [Authorize(Roles = "see_other_worktimes")]
        [SwaggerOperation(Summary = "Gibt die Ticketzeiten für einen anderen Mitarbeiter für einen tag zurück", Tags = ["Ticketzeiten Timeline"])]
        [SwaggerResponse(200)]
        public async Task<IActionResult> getTimelineByUser([FromRoute]int userId, string date)
        {
            Models.Response.QueryResponse<List<Models.TicketTimelineItem>> state = await TtManager.getTimeItems(userId, date);

            return state.handleQueryResponse();
        }
    }
}
