/*
 * Forwards text optimization requests and settings lookups to OpenAiManager for callers in the
 * employee or customer role, turning each QueryResponse into an HTTP result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Models.Response;
using Models.Swagger;
using Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TicketsystemAPI.Controllers
{
    [Route("api/openai")]
    [ApiController]
    [Authorize(Roles = "employee, customer")]
    [ApiVersion("1.0")]
    public class OpenAi : ControllerBase
    {
        public OpenAiManager OpenAiManager { get; }
        public OpenAi(OpenAiManager openAiManager)
        {
            OpenAiManager = openAiManager;
        }

        [HttpPost]
        public async Task<IActionResult> GetOptimizedText([FromBody] KeyValuePair<string, string> data, string connectionId)
        {
            // Only the Value of the posted key/value pair is used and the Key is ignored;
            // connectionId is a simple parameter, so ApiController binding takes it from the query
            // string.
            QueryResponse<string> result = await OpenAiManager.ConvertProfessional(data.Value, connectionId);
            return result.handleQueryResponse();
        }

        [HttpGet("settings")]
        public IActionResult GetSettings()
        {
            return OpenAiManager.GetOpenAISettings().handleQueryResponse();
        }
    }
}
