using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TicketsystemAPI.Tests;

public class ClientLogTests
{
    [Fact]
    public async Task ClientErrorIsAddedToTheErrorLogWithTheServersStamp()
    {
        using var factory = new ApiFactory();
        var marker = Guid.NewGuid().ToString();

        // Type goes out as Server on purpose. The stored entry must read Client, so the type comes
        // from the server and not from the posted body.
        var response = await factory.CreateClient().PostAsJsonAsync("/api/ClientLog", new { Type = "Server", message = marker, stack = "at Page.load" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The entry checked is the file's last line.
        var line = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Log", "ClientError.log")).Last();
        var entry = JsonDocument.Parse(line).RootElement;
        Assert.Equal(marker, entry.GetProperty("message").GetString());
        Assert.Equal("at Page.load", entry.GetProperty("stack").GetString());
        Assert.Equal("Client", entry.GetProperty("Type").GetString());
        Assert.True(Guid.TryParse(entry.GetProperty("Uid").GetString(), out _));
    }
}
