/*
 * Offers one POST endpoint, limited to the mailmanagement role, that passes the card request body
 * to MailmanagementManager and turns its string QueryResponse into an HTTP result through
 * handleQueryResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models.Mailmanagement;
using Models.Response;
using Models.Swagger;
using Services.Mailomanagement;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace TicketsystemAPI.Controllers
{
    [Route("api/mailmanagement")]
    [ApiController]
    [ApiVersion("1.0")]
    public class Mailmanagement : ControllerBase
    {
        public MailmanagementManager MailmanagementManager { get; }

        public Mailmanagement(MailmanagementManager mailmanagementManager)
        {
            MailmanagementManager = mailmanagementManager;
        }
        [HttpPost("card")]
        [Authorize(Roles = "mailmanagement")]
        public async Task<IActionResult> GetSettings([FromBody] MailmanagementCardRequest body)
        {
            // Nothing is checked here; the manager alone decides whether the request succeeds.
            QueryResponse<String> response = await MailmanagementManager.GetCardDatatable(body);
            return response.handleQueryResponse();
        }
    }
}
