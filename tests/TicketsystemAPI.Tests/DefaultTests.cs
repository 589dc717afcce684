using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TelviMex.Basic;

namespace TicketsystemAPI.Tests;

public class DefaultTests
{
    /// <summary>
    /// The expected identifier is "~X" followed by the uppercase hex MD5 of "USERPW" plus the text.
    /// </summary>
    private static string PasswordHash(string text) => "~X" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("USERPW" + text)));

    [Fact]
    public async Task CompanyIdentifierIsTheHashOfTheLicenceKeyElseOfTheStripeCustomer()
    {
        using var licensed = new ApiFactory(("LicenseKey", "key-of-company"));
        // With an empty licence key in standalone mode, the identifier falls back to the Stripe
        // customer.
        using var standalone = new ApiFactory(("LicenseKey", ""), ("Standalone:isStandalone", "true"), ("Standalone:Stripe:customer", "cus_123"));

        var fromKey = JsonDocument.Parse(await licensed.CreateClient().GetStringAsync("/api"));
        var fromCustomer = JsonDocument.Parse(await standalone.CreateClient().GetStringAsync("/api"));

        Assert.Equal(PasswordHash("key-of-company"), fromKey.RootElement.GetProperty("companyIdentifier").GetString());
        Assert.Equal(PasswordHash("cus_123"), fromCustomer.RootElement.GetProperty("companyIdentifier").GetString());
    }

    [Fact]
    public async Task ConfigComesFromKonfigurationWithTheFlagsSet()
    {
        var desktop = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(desktop, "Einstellungen"));
        // The settings are saved before the factory starts, so the app finds OpenAI enabled.
        PublicSettings.Initialize(Path.Combine(desktop, "Einstellungen"), true);
        PublicSettings.Instance.OpenAI.Aktiviert = true;
        PublicSettings.Instance.SaveSettings();
        using var factory = new ApiFactory(("TicketsystemDesktopPath", desktop), ("ConnectionStrings:manager", "Server=manager"), ("Konfiguration:Version", "0.0.1"), ("CustomerLogin:SendMail", "3"));

        var config = JsonDocument.Parse(await factory.CreateClient().GetStringAsync("/api/config")).RootElement;

        // The reported version is 1.10.1, not the configured 0.0.1.
        Assert.Equal("1.10.1", config.GetProperty("version").GetString());
        Assert.False(config.GetProperty("isStandalone").GetBoolean());
        Assert.True(config.GetProperty("hasManagerConnection").GetBoolean());
        Assert.True(config.GetProperty("hasDesktopPfad").GetBoolean());
        Assert.True(config.GetProperty("openAiActive").GetBoolean());
        Assert.Equal(3, config.GetProperty("customerMailSend").GetInt32());
        // Setting CustomerLogin:SendMail alone does not make hasCustomerLogin true.
        Assert.False(config.GetProperty("hasCustomerLogin").GetBoolean());
    }

    [Fact]
    public async Task SwaggerDescribesTheApiWithTheBearerScheme()
    {
        using var factory = new ApiFactory();
        var client = factory.CreateClient();

        var document = JsonDocument.Parse(await client.GetStringAsync("/swagger/v1/swagger.json")).RootElement;

        Assert.True(document.GetProperty("paths").TryGetProperty("/api/user/login", out _));
        // Renew demands the Bearer scheme, while login carries no security requirement.
        Assert.Equal("Bearer", document.GetProperty("paths").GetProperty("/api/user/login/renew").GetProperty("get").GetProperty("security")[0].EnumerateObject().Single().Name);
        Assert.False(document.GetProperty("paths").GetProperty("/api/user/login").GetProperty("post").TryGetProperty("security", out _));
        Assert.Contains("swagger-ui", await client.GetStringAsync("/swagger/index.html"));
    }
}
