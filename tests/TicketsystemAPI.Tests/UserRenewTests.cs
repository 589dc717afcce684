using System.IdentityModel.Tokens.Jwt;
using System.Net;

namespace TicketsystemAPI.Tests;

public class UserRenewTests
{
    [Fact]
    public async Task MailmanagementAndActiveCustomerTokensAreRenewed()
    {
        using var factory = new ApiFactory();
        var (employee, _) = await Users.AddEmployee("geheim");
        var (customer, _) = await Users.AddContactPerson();

        // The renewed token sits directly in data, not in data.token, and keeps its original role.
        foreach (var (token, role) in new[] { (await Users.EmployeeToken(factory, employee, isMailmanagement: true), "mailmanagement"), (Users.CustomerToken(factory, customer), "customer") })
        {
            var response = await Users.Client(factory, token).GetAsync("/api/user/login/renew");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var renewed = new JwtSecurityTokenHandler().ReadJwtToken((await Users.Body(response)).GetProperty("data").GetString());
            Assert.Equal(role, renewed.Claims.Single(claim => claim.Type == "role").Value);
        }
    }

    [Fact]
    public async Task EmployeeRenewMeetsTheLicenceCheckAndGoneUsersAreRefused()
    {
        using var factory = new ApiFactory();
        var (employee, _) = await Users.AddEmployee("geheim");
        var (deleted, _) = await Users.AddEmployee("geheim", 255);
        var (inactive, _) = await Users.AddContactPerson(active: false);

        // A plain employee, a deleted employee and an inactive contact person all get the same 403
        // "licenseLimit" on renew.
        foreach (var token in new[] { await Users.EmployeeToken(factory, employee), await Users.EmployeeToken(factory, deleted), Users.CustomerToken(factory, inactive) })
        {
            var response = await Users.Client(factory, token).GetAsync("/api/user/login/renew");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("licenseLimit", (await Users.Body(response)).GetProperty("responseType").GetString());
        }
        // A refused renew writes no login row.
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from App_Anmeldungen where Mitarbeiter = @id", ("@id", employee)));
    }
}
