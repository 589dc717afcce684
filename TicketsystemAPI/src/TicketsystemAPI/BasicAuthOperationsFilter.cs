using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace TicketsystemAPI
{
    /// <summary>
    /// Marks every action that needs a token (Authorize on the action or its controller, no
    /// AllowAnonymous) with the Bearer scheme that Startup defines, so Swagger UI sends the JWT.
    /// </summary>
    public class BasicAuthOperationsFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var attributes = context.MethodInfo.GetCustomAttributes(true).Concat(context.MethodInfo.DeclaringType.GetCustomAttributes(true));
            if (!attributes.OfType<AuthorizeAttribute>().Any() || attributes.OfType<AllowAnonymousAttribute>().Any())
            {
                return;
            }
            var scheme = new OpenApiSecurityScheme { Reference = new OpenApiReference { Id = "Bearer", Type = ReferenceType.SecurityScheme } };
            operation.Security.Add(new OpenApiSecurityRequirement { [scheme] = new string[0] });
        }
    }
}
