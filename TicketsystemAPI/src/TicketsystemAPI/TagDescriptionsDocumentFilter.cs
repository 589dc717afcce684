using System.Linq;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace TicketsystemAPI
{
    /// <summary>
    /// Lists the tags that the operations use (SwaggerOperation Tags) in the document, sorted by
    /// name, so Swagger UI shows the groups in that order.
    /// </summary>
    public class TagDescriptionsDocumentFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            swaggerDoc.Tags = swaggerDoc.Paths.Values
                .SelectMany(path => path.Operations.Values)
                .SelectMany(operation => operation.Tags)
                .Select(tag => tag.Name)
                .Distinct()
                .OrderBy(name => name)
                .Select(name => new OpenApiTag { Name = name })
                .ToList();
        }
    }
}
