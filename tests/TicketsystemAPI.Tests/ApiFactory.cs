using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Services;
using Services.HostedServices;
using Services.Scheduler;
using Services.SQL;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The server in process with a complete setup (the licence key only marks setup as done: the
/// licence library is missing, so booking a licence always fails) plus the given settings; the
/// column migration runs first, as Program.Main runs it.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    public const string JwtSecret = "0123456789abcdef0123456789abcdef-tests";

    private readonly Dictionary<string, string> settings = new()
    {
        ["LicenseKey"] = "unlicensed-test-install",
        ["TicketsystemDBTypes"] = "MYSQL",
        ["ConnectionStrings:ticketsystem"] = TestDatabase.ConnectionString,
        ["JwtConfig:Issuer"] = "Tests",
        ["JwtConfig:Secret"] = JwtSecret,
    };

    /// <summary>
    /// The two timed services (desktop notifications, appointment reminders) run only for the tests
    /// of their jobs, so that no timer outlives another test's server.
    /// </summary>
    public bool WithHostedServices { get; init; }

    public ApiFactory(params (string Key, string Value)[] overrides)
    {
        foreach (var (key, value) in overrides)
        {
            settings[key] = value;
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseContentRoot(AppContext.BaseDirectory);
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(settings));
        builder.ConfigureServices(services =>
        {
            services.AddTransient<IStartupFilter, LoopbackClient>();
            if (!WithHostedServices)
            {
                foreach (var timed in services.Where(d => d.ImplementationType == typeof(DesktopNotifications) || d.ImplementationType == typeof(AutomatedReminderService)).ToList())
                {
                    services.Remove(timed);
                }
            }
        });
    }

    /// <summary>
    /// The test server's requests come from no address; a real client has one.
    /// </summary>
    private class LoopbackClient : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress = IPAddress.Loopback;
                return nextMiddleware();
            });
            next(app);
        };
    }

    /// <summary>
    /// An employee token from the program's own Helper.generateToken; with an app version the token
    /// carries the roles of the employee's rights.
    /// </summary>
    public async Task<string> EmployeeToken(int id, string appVersion = null, string uid = "tests-1", bool isMailmanagement = false)
    {
        var accessor = Services.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext();
        if (appVersion != null)
        {
            accessor.HttpContext.Request.Headers["App-Version"] = appVersion;
        }
        var token = await Services.GetRequiredService<Helper>().generateToken(id, "Erika", "Muster", "erika", "Tests", uid, isMailmanagement: isMailmanagement);
        accessor.HttpContext = null;
        return token;
    }

    public async Task<HttpClient> EmployeeClient(int id, string appVersion = null) => Client(await EmployeeToken(id, appVersion));

    public string CustomerToken(int contactPersonId, bool isPasswordToken = false) =>
        Services.GetRequiredService<Helper>().generateCustomerToken(contactPersonId, "kunde", "Karl", "Kunde", isPasswordToken: isPasswordToken);

    public HttpClient CustomerClient(int contactPersonId) => Client(CustomerToken(contactPersonId));

    public HttpClient Client(string token)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    protected override IHost CreateHost(IHostBuilder builder)
    {
        var host = base.CreateHost(builder);
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<SQLColumnManager>().CreateNewColumns().GetAwaiter().GetResult();
        return host;
    }
}
