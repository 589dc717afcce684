using System.Net;
using System.Net.Http.Json;

namespace TicketsystemAPI.Tests;

public class MailmanagementTests
{
    [Fact]
    public async Task CardAnswersTheFirstValueOfTheSelectForTheAddress()
    {
        using var factory = new ApiFactory();
        var (employee, _) = await Users.AddEmployee("geheim");
        var address = await TestDatabase.Insert("insert into adressen (Firma1, Ort) values ('Muster GmbH', 'Berlin')");
        var client = Users.Client(factory, await Users.EmployeeToken(factory, employee, isMailmanagement: true));

        var card = await client.PostAsJsonAsync("/api/mailmanagement/card", new { sql = "select concat(Firma1, ', ', Ort) from adressen where ID = @adresse", addressId = address });

        Assert.Equal(HttpStatusCode.OK, card.StatusCode);
        Assert.Equal("Muster GmbH, Berlin", (await Users.Body(card)).GetProperty("data").GetString());
    }

    [Fact]
    public async Task CardRunsOnlySelectsAndAnswersNotFoundWithoutRows()
    {
        using var factory = new ApiFactory();
        var (employee, _) = await Users.AddEmployee("geheim");
        var client = Users.Client(factory, await Users.EmployeeToken(factory, employee, isMailmanagement: true));

        var delete = await client.PostAsJsonAsync("/api/mailmanagement/card", new { sql = "delete from adressen where ID = @adresse", addressId = 1 });
        var none = await client.PostAsJsonAsync("/api/mailmanagement/card", new { sql = "select Firma1 from adressen where ID = @adresse", addressId = -1 });

        Assert.Equal(HttpStatusCode.Forbidden, delete.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, none.StatusCode);
    }
}
