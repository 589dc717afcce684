using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Services;

namespace TicketsystemAPI.Tests;

public class PaymentTests
{
    /// <summary>
    /// The standalone server for a new customer of the Stripe stand-in, with an employee's token.
    /// </summary>
    private static async Task<(ApiFactory Server, HttpClient Client, string Subscription)> Standalone(long quantity = 2)
    {
        var (customer, subscription) = await StripeStandIn.NewCustomer(quantity: quantity);
        var server = StripeStandIn.Server(customer);
        var client = await server.EmployeeClient(1);
        return (server, client, subscription);
    }

    private static async Task<(HttpStatusCode Status, JsonElement Body)> Send(HttpClient client, HttpMethod method, string path, object body = null)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) });
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    private static async Task<JsonElement> Item(HttpClient client) =>
        (await Send(client, HttpMethod.Get, "/api/Payment/subscription")).Body.GetProperty("items").GetProperty("data")[0];

    [Fact]
    public async Task PricesAreFilledInByTheirIdsAndAnUnknownIdIsABadRequest()
    {
        var (server, client, _) = await Standalone();
        using var _server = server;

        var (status, body) = await Send(client, HttpMethod.Post, "/api/Payment/prices", new[] { new { priceId = "price_basic_month" }, new { priceId = "price_pro_month" } });
        var (unknownStatus, unknown) = await Send(client, HttpMethod.Post, "/api/Payment/prices", new[] { new { priceId = "price_none" } });

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { 1500L, 2500L }, body.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("unitAmount").GetInt64()));
        Assert.Equal("eur", body.GetProperty("data")[1].GetProperty("currency").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, unknownStatus);
        Assert.Equal("No such price: 'price_none'", unknown.GetProperty("message").GetString());
    }

    [Fact]
    public async Task SubscriptionIsTheCustomersAndUnpaid()
    {
        var (server, client, subscription) = await Standalone();
        using var _server = server;

        var (status, body) = await Send(client, HttpMethod.Get, "/api/Payment/subscription");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(subscription, body.GetProperty("id").GetString());
        Assert.Equal("unpaid", body.GetProperty("status").GetString());
        Assert.Equal(2, (await Item(client)).GetProperty("quantity").GetInt64());
    }

    [Fact]
    public async Task AmountSetsTheLicencesAndZeroIsRefusedBeforeTheService()
    {
        var (server, client, _) = await Standalone();
        using var _server = server;

        var (status, _) = await Send(client, HttpMethod.Put, "/api/Payment/subscription/amount", new { data = 5 });
        var (zeroStatus, zero) = await Send(client, HttpMethod.Put, "/api/Payment/subscription/amount", new { data = 0 });

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(HttpStatusCode.BadRequest, zeroStatus);
        Assert.Equal("viewError", zero.GetProperty("responseType").GetString());
        Assert.Equal(5, (await Item(client)).GetProperty("quantity").GetInt64());
        Assert.Equal(2, (await Send(client, HttpMethod.Get, "/api/Payment/invoices")).Body.GetProperty("data").GetArrayLength());
    }

    [Fact]
    public async Task ModelSwapsThePriceKeepingTheLicencesAndAnUnknownPriceIsABadRequest()
    {
        var (server, client, _) = await Standalone(quantity: 4);
        using var _server = server;

        var (status, _) = await Send(client, HttpMethod.Put, "/api/Payment/subscription/modell", new { data = "price_pro_month" });
        var (unknownStatus, _) = await Send(client, HttpMethod.Put, "/api/Payment/subscription/modell", new { data = "price_none" });

        var item = await Item(client);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(HttpStatusCode.BadRequest, unknownStatus);
        Assert.Equal("price_pro_month", item.GetProperty("price").GetProperty("id").GetString());
        Assert.Equal(4, item.GetProperty("quantity").GetInt64());
    }

    [Fact]
    public async Task InvoicesAreTheCustomersOwnNewestFirst()
    {
        await StripeStandIn.NewCustomer();
        var (server, client, _) = await Standalone(quantity: 3);
        using var _server = server;
        await Send(client, HttpMethod.Put, "/api/Payment/subscription/modell", new { data = "price_pro_month" });

        var (status, body) = await Send(client, HttpMethod.Get, "/api/Payment/invoices");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(new[] { 7500L, 4500L }, body.GetProperty("data").EnumerateArray().Select(i => i.GetProperty("total").GetInt64()));
        Assert.Equal("open", body.GetProperty("data")[0].GetProperty("status").GetString());
    }

    [Fact]
    public async Task StandaloneLoginIsRefusedWhileUnpaidAndPassesTheLicenceWhenActive()
    {
        var (customer, subscription) = await StripeStandIn.NewCustomer();
        using var server = StripeStandIn.Server(customer);
        var mail = Guid.NewGuid() + "@example.com";
        await TestDatabase.Scalar("insert into mitarbeiter (Vorname, Name, Anmeldename, E_Mail, Passwort) values ('Erika', 'Muster', 'erika', @mail, @password)",
            ("@mail", mail), ("@password", Helper.createMD5Hash("geheim")));
        var login = new { username = mail, password = "geheim", deviceDescription = "Tests" };

        var (unpaidStatus, unpaid) = await Send(server.CreateClient(), HttpMethod.Post, "/api/user/login", login);
        await StripeStandIn.SetStatus(subscription, "active");
        var (activeStatus, active) = await Send(server.CreateClient(), HttpMethod.Post, "/api/user/login", login);

        Assert.Equal(HttpStatusCode.Forbidden, unpaidStatus);
        Assert.Equal("licenseLimit", unpaid.GetProperty("responseType").GetString());
        Assert.StartsWith("Ihr Lizenz ist leider auf Grund einer überfälligen Zahlung abgelaufen.", unpaid.GetProperty("message").GetString());
        Assert.Equal(HttpStatusCode.OK, activeStatus);
        Assert.False(string.IsNullOrEmpty(active.GetProperty("data").GetProperty("token").GetString()));
    }

    [Fact]
    public async Task CustomerLoginIsAFeatureOnlyWhenTheProductsMetadataSetsIt()
    {
        var (customer, _) = await StripeStandIn.NewCustomer();
        using var server = StripeStandIn.Server(customer);
        var client = server.CreateClient();
        try
        {
            var before = JsonDocument.Parse(await client.GetStringAsync("/api/config")).RootElement;
            await StripeStandIn.SetMetadata("prod_basic", "CustomerLogin", "true");
            var after = JsonDocument.Parse(await client.GetStringAsync("/api/config")).RootElement;

            Assert.False(before.GetProperty("hasCustomerLogin").GetBoolean());
            Assert.True(after.GetProperty("hasCustomerLogin").GetBoolean());
        }
        finally
        {
            await StripeStandIn.SetMetadata("prod_basic", "CustomerLogin", "false");
        }
    }

    [Fact]
    public async Task NewEmployeeOnlyWhileTheActiveEmployeesAreFewerThanTheLicences()
    {
        var employees = (long)await TestDatabase.Scalar("select count(ID) from mitarbeiter where COALESCE(Art, 0) <> 255");
        var (full, _, _) = await Standalone(quantity: employees);
        var (room, _, _) = await Standalone(quantity: employees + 1);
        using var _full = full;
        using var _room = room;

        using var fullScope = full.Services.CreateScope();
        using var roomScope = room.Services.CreateScope();
        Assert.False(await fullScope.ServiceProvider.GetRequiredService<PaymentService>().canCreateNewEmployee(-1));
        Assert.True(await roomScope.ServiceProvider.GetRequiredService<PaymentService>().canCreateNewEmployee(-1));
    }
}
