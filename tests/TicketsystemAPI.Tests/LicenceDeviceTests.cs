using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Models.Interfaces;
using Models.Response;

namespace TicketsystemAPI.Tests;

public class LicenceDeviceTests
{
    private static Task<object> Devices(int employee) =>
        TestDatabase.Scalar("select group_concat(deviceUID order by deviceUID) from App_Anmeldungen where Mitarbeiter = @id", ("@id", employee));

    [Fact]
    public async Task ADeviceIsAddedOncePerUidAndAtMostThreePerUser()
    {
        using var factory = new ApiFactory();
        var (employee, _) = await Users.AddEmployee("geheim");
        using var scope = factory.Services.CreateScope();
        var license = scope.ServiceProvider.GetRequiredService<ILicense>();

        foreach (var uid in new[] { "a", "b", "a", "c" })
        {
            Assert.True((await license.addUserLoginToDataBase(employee, "Gerät " + uid, uid)).Success);
        }
        var fourth = await license.addUserLoginToDataBase(employee, "Gerät d", "d");

        Assert.False(fourth.Success);
        Assert.Equal(ResponseType.misc, fourth.ResponseType);
        Assert.Equal(3, fourth.Data.Length);
        Assert.Equal("a,b,c", await Devices(employee));
    }

    [Fact]
    public async Task DevicesAreRemovedByIdAndByTheTokensUidTheLastOneReleasingTheLicence()
    {
        using var factory = new ApiFactory();
        var client = factory.CreateClient();
        var (employee, _) = await Users.AddEmployee("geheim");
        foreach (var uid in new[] { "a", "b", "c" })
        {
            await TestDatabase.Scalar("insert into App_Anmeldungen (Mitarbeiter, Geraetebezeichnung, deviceUID, Datum) values (@id, 'Gerät', @uid, now())", ("@id", employee), ("@uid", uid));
        }
        var idOfA = await TestDatabase.Scalar("select ID from App_Anmeldungen where Mitarbeiter = @id and deviceUID = 'a'", ("@id", employee));

        var byId = await client.DeleteAsync($"/api/user/license/devices/{idOfA}");
        var current = await Users.Client(factory, await Users.EmployeeToken(factory, employee, "b")).DeleteAsync("/api/user/licenses/devices");
        Assert.Equal(HttpStatusCode.OK, byId.StatusCode);
        Assert.Equal(HttpStatusCode.OK, current.StatusCode);
        Assert.Equal("c", await Devices(employee));

        var last = await Users.Client(factory, await Users.EmployeeToken(factory, employee, "c")).DeleteAsync("/api/user/licenses/devices");

        Assert.Equal(HttpStatusCode.InternalServerError, last.StatusCode);
        Assert.Equal(DBNull.Value, await Devices(employee));
    }
}
