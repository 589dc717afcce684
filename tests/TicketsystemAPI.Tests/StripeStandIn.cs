using System.Net.Http.Json;
using System.Text.Json;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The Stripe part of stubs/RemoteServices (running before the tests, see README): each test makes its own
/// customer there and the server in standalone mode for it.
/// </summary>
public static class StripeStandIn
{
    public static readonly string ApiBase = Environment.GetEnvironmentVariable("STRIPE_API_BASE") ?? "http://127.0.0.1:5090";

    private static readonly HttpClient client = new() { BaseAddress = new Uri(ApiBase) };

    /// <summary>
    /// A new customer with an unpaid subscription of the given price and licences.
    /// </summary>
    public static async Task<(string Customer, string Subscription)> NewCustomer(string price = "price_basic_month", long quantity = 2)
    {
        var response = await client.PostAsJsonAsync("/test/stripe/customers", new { price, quantity });
        var body = JsonDocument.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync()).RootElement;
        return (body.GetProperty("customer").GetString(), body.GetProperty("subscription").GetString());
    }

    public static async Task SetStatus(string subscription, string status) =>
        (await client.PostAsJsonAsync($"/test/stripe/subscriptions/{subscription}/status", new { status })).EnsureSuccessStatusCode();

    public static async Task SetMetadata(string product, string key, string value) =>
        (await client.PostAsJsonAsync($"/test/stripe/products/{product}/metadata", new Dictionary<string, string> { [key] = value })).EnsureSuccessStatusCode();

    public static ApiFactory Server(string customer) => new(("LicenseKey", ""), ("Standalone:isStandalone", "true"),
        ("Standalone:Stripe:customer", customer), ("Standalone:Stripe:secretKey", "sk_test_tests"), ("Standalone:Stripe:apiBase", ApiBase));
}
