/*
 * Authorization handler for CustomerRequirements, in which users in the employee or mailmanagement
 * role pass at once. Other users need an id claim and a nonzero ticketId header. When the route
 * has a workstepid, that workstep must belong to the ticket. The ID from Helper.getIdFromJWT must
 * then be a contact person of the ticket's address, and the ticket must be visible and released
 * online. Any failed query fails the requirement.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Models.Interfaces;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Models.Response;
using System.Data.SqlClient;
using System.Runtime.ConstrainedExecution;
using System.Reflection.Metadata;
using System.Data;
namespace Services.policy
{
    public class CustomerPolicy : AuthorizationHandler<CustomerRequirements>
    {
        public ISQL Sql { get; }
        public IHttpContextAccessor HttpContextAccessor { get; }
        public Helper Helper { get; }
        public ILogger<CustomerPolicy> Logger { get; }
        public License License { get; }

        public CustomerPolicy(ISQL sql, IHttpContextAccessor httpContextAccessor, Helper helper, ILogger<CustomerPolicy> logger, License license)
        {
            Sql = sql;
            HttpContextAccessor = httpContextAccessor;
            Helper = helper;
            Logger = logger;
            License = license;
        }
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, CustomerRequirements requirement)
        {
            HttpContext httpContext = HttpContextAccessor.HttpContext;
            if(httpContext.User.IsInRole("employee")|| httpContext.User.IsInRole("mailmanagement"))
            {
                context.Succeed(requirement);
                return;
            }
            int ticketId = Convert.ToInt32(httpContext.Request.Headers["ticketId"]);
            var routeValueKeys = httpContext.Request.RouteValues.Keys.ToArray();
            // This finds the position of workstepid among the route keys and reads the value at
            // the same position from Values, which relies on both enumerating in the same order.
            int index = Array.IndexOf(routeValueKeys, "workstepid");

            if (index >= 0)
            {
                int workstepId = Convert.ToInt32(httpContext.Request.RouteValues.Values.ToArray()[index]);
                var response = await Sql.Select("select t.ID from tickets ts join ticket t on t.id=ts.TICKETID where ts.ID=@workstepId and t.ID=@ticketId", new()
                {
                    new SqlParameter("@workstepId",workstepId),
                    new SqlParameter("@ticketId",ticketId)
                });
                if (!response.Success)
                {
                    context.Fail();
                    return;
                }
                if(response.Data.Rows.Count==0)
                {
                    context.Fail();
                    return;
                }
            }
            // This check runs after the workstep check, so a ticketId of 0 can still reach the
            // workstep query before being rejected here.
            if (!context.User.HasClaim(c => c.Type == "id") || ticketId == 0)
            {
                context.Fail();
                return;
            }
            int customerId = Helper.getIdFromJWT();
            var customerResponse = await Sql.Select("select t.ID from ticket t join adressen a on t.Adresse = a.ID JOIN ansprechpartner ap on ap.adresse = a.ID where ap.ID = @customerId and t.Sichtbar = 1 and t.ID = @ticketId and t.OnlineFreigabe = 1", new()
            {
                new SqlParameter("@ticketId",ticketId),
                new SqlParameter("@customerId",customerId)
            });
            if(!customerResponse.Success)
            {
                context.Fail();
                return;
            }
            // Exactly one matching row is required, and both zero and several rows fail.
            if(customerResponse.Data.Rows.Count != 1)
            {
                context.Fail();
                return;
            }

            context.Succeed(requirement);
        }
    }
    /// <summary>
    /// Marker requirement with no data, which CustomerPolicy evaluates.
    /// </summary>
    public class CustomerRequirements : IAuthorizationRequirement
    {
        public CustomerRequirements()
        {
        }
    }
}
