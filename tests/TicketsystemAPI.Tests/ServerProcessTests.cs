using System.Diagnostics;
using Makaretu.Dns;

namespace TicketsystemAPI.Tests;

/// <summary>
/// Starts the built server as its own process, the way the README starts it.
/// </summary>
public class ServerProcessTests
{
    private static Process StartServer(int port, params (string Key, string Value)[] settings)
    {
        // Runs the built dll from the test output folder, so the server project must be built
        // first. Each test uses its own port so a slow shutdown does not collide with the next
        // start.
        var info = new ProcessStartInfo("dotnet", $"TicketsystemAPI.dll --urls http://127.0.0.1:{port}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Double underscores are how environment variables name nested configuration keys; this is
        // how the child process gets the test database.
        info.Environment["ConnectionStrings__ticketsystem"] = TestDatabase.ConnectionString;
        info.Environment["TicketsystemDBTypes"] = "MYSQL";
        foreach (var (key, value) in settings)
        {
            // "ServerFinding:ServerPort" becomes "ServerFinding__ServerPort", because colons
            // cannot be used in variable names on every platform.
            info.Environment[key.Replace(":", "__")] = value;
        }
        var process = Process.Start(info);
        // Standard error is drained asynchronously so that a full pipe cannot block the server.
        process.BeginErrorReadLine();
        return process;
    }

    private static async Task<bool> WaitForListening(Process server)
    {
        var listening = new TaskCompletionSource();
        // The handler is attached before BeginOutputReadLine, so the listening line cannot be read
        // before anyone watches for it. The method returns false after 60 seconds without that
        // line.
        server.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Now listening on") == true) listening.TrySetResult(); };
        server.BeginOutputReadLine();
        return await Task.WhenAny(listening.Task, Task.Delay(TimeSpan.FromSeconds(60))) == listening.Task;
    }

    [Fact]
    public async Task StartAddsMissingColumnsThenListens()
    {
        await TestDatabase.Scalar("create table if not exists App_Anmeldungen (ID int auto_increment primary key, Mitarbeiter int)");
        // Datum is dropped first so that the start-up schema check has to add it again; the count
        // of 1 below proves that it did.
        await TestDatabase.Scalar("alter table App_Anmeldungen drop column if exists Datum");

        using var server = StartServer(5071);
        try
        {
            Assert.True(await WaitForListening(server));
            Assert.Equal(1L, await TestDatabase.Scalar("select count(*) from information_schema.columns where table_schema = database() and table_name = 'App_Anmeldungen' and column_name = 'Datum'"));
            using var http = new HttpClient();
            Assert.Contains("Datenbankverbindung Ticketsystem", await http.GetStringAsync("http://127.0.0.1:5071/"));
        }
        finally
        {
            // Kill(true) ends the whole process tree, which frees the port even when the
            // assertions fail.
            server.Kill(true);
        }
    }

    [Fact]
    public async Task FindAutomaticallyAdvertisesTheServiceWithHostAndDomainName()
    {
        using var server = StartServer(5072, ("ServerFinding:FindAutomatically", "true"), ("ServerFinding:ServerPort", "5072"),
            ("ServerFinding:ServerName", "ticketserver"), ("ServerFinding:DomainName", "example.org"));
        try
        {
            Assert.True(await WaitForListening(server));
            var answer = new TaskCompletionSource<Message>();
            using var mdns = new MulticastService();
            mdns.AnswerReceived += (_, e) =>
            {
                // Only answers with an SRV record for port 5072 count, so other multicast traffic
                // on the network is ignored.
                if (e.Message.Answers.OfType<SRVRecord>().Any(srv => srv.Port == 5072)) answer.TrySetResult(e.Message);
            };
            mdns.Start();
            mdns.SendQuery("local._TicketsystemAPI._tcp.local", type: DnsType.ANY);

            Assert.True(await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(10))) == answer.Task);
            var message = await answer.Task;
            // TXT strings can arrive as answers or as additional records, so both are searched.
            var properties = message.Answers.Concat(message.AdditionalRecords).OfType<TXTRecord>().SelectMany(txt => txt.Strings);
            Assert.Contains("hostname=ticketserver", properties);
            Assert.Contains("domainname=example.org", properties);
        }
        finally
        {
            server.Kill(true);
        }
    }
}
