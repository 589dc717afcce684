using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using TelviMex.Basic;

namespace TicketsystemAPI.Tests;

/// <summary>
/// api/openai against the OpenAI part of stubs/RemoteServices (running before the tests, see README;
/// OPENAI_ENDPOINT names another one), which rewrites plainly: sentences capitalised, a full stop at the end.
/// </summary>
public class OpenAiTests
{
    private static ApiFactory Server(bool aktiviert = true, string model = "gpt-4o-mini", string apiKey = "sk-test")
    {
        var factory = new ApiFactory();
        _ = factory.Services;
        var settings = PublicSettings.Instance.OpenAI;
        (settings.Aktiviert, settings.Model, settings.ApiKey) = (aktiviert, model, apiKey);
        settings.Endpoint = Environment.GetEnvironmentVariable("OPENAI_ENDPOINT") ?? settings.Endpoint;
        return factory;
    }

    private static async Task<(HttpStatusCode, JsonElement)> Convert(HttpClient client, string connectionId = "")
    {
        var response = await client.PostAsJsonAsync($"/api/openai?connectionId={connectionId}", new { Key = "text", Value = " der drucker   druckt nicht. bitte prüfen" });
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    [Fact]
    public async Task TheRewrittenTextComesBackAndStreamsToTheHubClient()
    {
        using var factory = Server();
        var client = await factory.EmployeeClient(1);
        var hub = new HubConnectionBuilder()
            .WithUrl($"http://localhost/api/ws?access_token={client.DefaultRequestHeaders.Authorization.Parameter}", HttpTransportType.LongPolling,
                options => options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler())
            .Build();
        var parts = new List<string>();
        hub.On<string>("OpenAiMessage", parts.Add);
        await hub.StartAsync();

        var (status, body) = await Convert(client, hub.ConnectionId);
        // The parts come over long polling, possibly after the answer.
        for (var i = 0; i < 50 && parts.Count < 6; i++)
        {
            await Task.Delay(100);
        }
        await hub.DisposeAsync();
        var (wholeStatus, whole) = await Convert(factory.CustomerClient(1));

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Der drucker druckt nicht. Bitte prüfen.", body.GetProperty("data").GetString());
        Assert.Equal(["Der ", "drucker ", "druckt ", "nicht. ", "Bitte ", "prüfen."], parts);
        Assert.Equal(HttpStatusCode.OK, wholeStatus);
        Assert.Equal("Der drucker druckt nicht. Bitte prüfen.", whole.GetProperty("data").GetString());
    }

    [Fact]
    public async Task NotActivatedUnknownModelAndNoKeyAreRefused()
    {
        foreach (var (server, expected, message) in new (Func<ApiFactory>, HttpStatusCode, string)[]
        {
            (() => Server(aktiviert: false), HttpStatusCode.Forbidden, "OpenAI ist nicht aktiviert"),
            (() => Server(model: "gpt-unknown"), HttpStatusCode.BadRequest, "model_not_found"),
            (() => Server(apiKey: ""), HttpStatusCode.BadRequest, "key"),
        })
        {
            using var factory = server();
            var (status, body) = await Convert(await factory.EmployeeClient(1));
            Assert.Equal(expected, status);
            Assert.Contains(message, body.GetProperty("message").GetString());
        }
    }

    [Fact]
    public async Task SettingsAreReturned()
    {
        using var factory = Server();

        var settings = await factory.CustomerClient(1).GetFromJsonAsync<JsonElement>("/api/openai/settings");

        Assert.True(settings.GetProperty("data").GetProperty("aktiviert").GetBoolean());
        Assert.Equal("gpt-4o-mini", settings.GetProperty("data").GetProperty("model").GetString());
    }
}
