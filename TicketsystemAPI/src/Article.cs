/*
 * Serves a searchable, paged article list and sets an article attached to a ticket work step to
 * "zu berechnen", under api/Article. Both actions forward their bound values to ArticleManager and
 * convert the resulting QueryResponse with handleQueryResponse. The class-level Authorize
 * restricts every action to the employee role.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Models.Article;
using Models.Response;
using Models.Swagger;
using Services;

namespace TicketsystemAPI.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [Authorize(Roles = "employee")]
    public class Article : ControllerBase
    {
        public ArticleManager ArticleManager { get; }

        public Article(ArticleManager articleManager)
        {
            this.ArticleManager = articleManager;
        }

        /// <summary>
        /// Alle Artikel
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Summary = "Gibt Liste aller Artikel als Basisvariante zurück", Tags = new[] { "Artikel" })]
        [SwaggerResponse(200, "Liste der Artikel", typeof(SwaggerDataResponse<ArticleBase[]>))]
        [SwaggerResponse(409, "Keine SYRINEX-Manager Anbindung", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> getAllArticles([FromQuery, SwaggerParameter("Suchtext für Artikel", Required = false)] string searchText = "",
                                                        [FromQuery, SwaggerParameter("Maximale Anzahl an Artikel die zurückgegeben werden sollen; Standart = 20", Required = false)] int limit = 0,
                                                        [FromQuery, SwaggerParameter("Anzahl von Artikel die übersprungen werden sollen; Standart = 0", Required = false)] int offset = 0)
        {
            // All three query values are optional. limit defaults to 0 and is passed on as 0,
            // since this controller substitutes no other value. A request with no query string
            // forwards ("", 0, 0).
            QueryResponse<ArticleBase[]> response = await this.ArticleManager.getAllArticles(searchText,limit,offset);
            return response.handleQueryResponse();
        }

        /// <summary>
        /// Artikel auf zu berechnen setzen
        /// </summary>
        [HttpPut("{ticketId}/{workstepid}")]
        [SwaggerOperation(Summary = "Artikel von bestehenden Anhängen auf zu berechnen setzen", Tags = new[] { "Artikel" })]
        [SwaggerResponse(201, "Erzeugte Id adresse der Artikel", typeof(SwaggerDataResponse<int>))]
        [SwaggerResponse(404, "Artikel konnte nicht in Arbeitsschritt gefunden werden.", typeof(SwaggerErrorResponse))]
        public async Task<IActionResult> setArticlesToCalculate([FromBody, SwaggerRequestBody("Artikel der auf zu berechnen gesetzt werden soll.", Required = true)] ArticleBase article,
                                                                [FromRoute, SwaggerParameter("Id des Tickets", Required = true)] int ticketId,
                                                                [FromRoute, SwaggerParameter("Id des Arbeitsschrittes", Required = true)] int workstepId)
        {
            // The route template names the segment workstepid while the parameter is workstepId;
            // route binding ignores case, so PUT api/Article/5/9 binds ticketId 5 and workstepId
            // 9. The article comes from the body, and the manager's int result becomes the
            // response data.
            QueryResponse<int> response = await this.ArticleManager.setArticlesToCalculate(article, ticketId, workstepId);
            return response.handleQueryResponse();
        }
    }
}
