/*
 * Receives error reports posted by clients, stamps them with server-side values and persists them
 * by awaiting ClientError.Save.
 */
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Models.Swagger;

namespace TicketsystemAPI.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ClientLog : ControllerBase
    {
        /// <summary>
        /// Fügt ein Client Errorlog der Errorlogdatei hinzu;
        /// </summary>
        [HttpPost("")]
        [SwaggerOperation(Summary = "Fügt einen log zum Logverzeichnis hinzu", Tags = new[] { "Logging" })]
        [SwaggerResponse(201, "Log wurde hinzugefügt", typeof(SwaggerDataResponse<int>))]
        public async Task<IActionResult> handleClientError([FromBody] ClientError error)
        {
            // Time, a fresh GUID, the type "Client" and the remote IP replace whatever the client
            // sent, so each stored entry carries server-assigned values.
            error.Time = DateTime.Now;
            error.Uid = Guid.NewGuid().ToString();
            error.Type = "Client";
            error.IP = this.Request.HttpContext.Connection.RemoteIpAddress.ToString();
            await error.Save();
            return Ok("");
        }
    }
}
