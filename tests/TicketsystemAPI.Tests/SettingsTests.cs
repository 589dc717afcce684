using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Services;
using TelviMex.Basic;

namespace TicketsystemAPI.Tests;

/// <summary>
/// api/Settings with a token that carries access_settings; settings.dat lies in a new desktop folder.
/// </summary>
public class SettingsTests : IAsyncLifetime
{
    private const string Info = "/api/ticket/editinfo/";
    /// <summary>
    /// The temporary folder is new on every run. settings.dat goes into its "Einstellungen"
    /// subfolder, while the setting names the parent.
    /// </summary>
    private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Einstellungen")).Parent.FullName;
    private readonly ApiFactory factory = new(("TicketsystemDesktopPath", Folder));
    private HttpClient client;
    private readonly string name = Guid.NewGuid().ToString("N");

    public async Task InitializeAsync() => client = await factory.EmployeeClient((await Users.AddEmployee("x")).Id, "1.8.0");

    public async Task DisposeAsync() => await factory.DisposeAsync();

    private async Task<JsonElement> Send(string method, string url, object body = null, HttpStatusCode status = HttpStatusCode.OK, HttpClient other = null)
    {
        // A leading slash marks a full path; anything else is relative to api/Settings.
        var request = new HttpRequestMessage(new HttpMethod(method), url.StartsWith('/') ? url : "/api/Settings/" + url) { Content = body == null ? null : JsonContent.Create(body) };
        var response = await (other ?? client).SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(status == response.StatusCode, text);
        // Success bodies are read from "data" and error bodies from "message". A wrong status
        // fails first, with the response text as the message.
        return JsonDocument.Parse(text).RootElement.GetProperty(status < HttpStatusCode.BadRequest ? "data" : "message");
    }

    private async Task<int> Id(string url, object body) => (await Send("POST", url, body, HttpStatusCode.Created)).GetProperty("id").GetInt32();

    private async Task<string> Get(string url) => (await Send("GET", url)).GetRawText();

    /// <summary>
    /// Every employee gets the password "neu"; the test below expects its MD5 hash in the database.
    /// </summary>
    private static object Employee(string lastName, int[] groups, string[] permissions, int id = 0, string firstName = "Max") =>
        new { id, firstName, lastName, eMail = lastName + "@example.com", password = "neu", groups, permissions };

    [Fact]
    public async Task ArtsAndStatesAreCreatedChangedAndDeleted()
    {
        var art = await Id("art", new { type = 0, description = name, interval = 15, parentId = -1, toCalculate = 1 });
        await Send("PUT", "art", new { id = art, type = 0, description = name + "2", interval = 0, parentId = -1, toCalculate = 0 });
        // The saved interval of 0 is read back as 1.
        Assert.Contains($"\"description\":\"{name}2\",\"interval\":1,", await Get(Info + "art?searchText=" + name));
        await Send("DELETE", $"art/{art}");
        // Deleting an art keeps the row and sets Art to 255.
        Assert.Equal(255, await TestDatabase.Scalar("select Art from Ticket_Art where ID = @id", ("@id", art)));

        var state = await Id("ticketstates", new { description = name, closed = false, wait = true });
        await Send("PUT", "ticketstates", new { id = state, description = name + "2", closed = true, wait = false });
        Assert.Contains($"{{\"id\":{state},\"description\":\"{name}2\",\"closed\":true,\"wait\":false}}", await Get(Info + "ticketstates"));
        await Send("DELETE", $"ticketstates/{state}");
        Assert.DoesNotContain(name, await Get(Info + "ticketstates"));
    }

    [Fact]
    public async Task TicketNumberTemplateAndOpenAiSettingsAreSavedInSettingsDat()
    {
        // With no template stored, the ticket number is just "{Nummer}".
        Assert.Equal("{\"template\":\"{Nummer}\"}", await Get("ticketnumbers"));
        await Send("PUT", "ticketnumbers", new { template = "T{Jahr}-{Nummer}" });
        await Send("PUT", "openai", new { aktiviert = true, apiKey = "sk-neu", model = "gpt-4o", endpoint = "http://127.0.0.1:1/v1" });
        Assert.Equal("{\"template\":\"T{Jahr}-{Nummer}\"}", await Get("ticketnumbers"));

        // Reads settings.dat from disk again. This shows both PUTs were written to the file and
        // the OpenAI save did not drop the template.
        PublicSettings.Initialize(Path.Combine(Folder, "Einstellungen"), false);
        var saved = PublicSettings.Instance;
        Assert.Equal(("T{Jahr}-{Nummer}", true, "sk-neu", "gpt-4o", "http://127.0.0.1:1/v1"),
            (saved.Allgemein.TicketNr, saved.OpenAI.Aktiviert, saved.OpenAI.ApiKey, saved.OpenAI.Model, saved.OpenAI.Endpoint));
    }

    [Fact]
    public async Task EmployeesGetTheirGroupsAndRightsAndGroupsAreKept()
    {
        var support = await Id("employeegroup", new { description = "Support" });
        var technik = await Id("employeegroup", new { description = "Technik" });
        await Send("PUT", "employeegroup", new { id = technik, description = name });

        // An empty entry names no right.
        var employee = await Id("employee", Employee(name, [support, technik], ["see_other_worktimes", ""]));
        var list = await Get(Info + "employees?searchText=" + name);
        // The empty permission is dropped, and the groups keep the order they were sent in.
        Assert.Contains($"\"groups\":[{support},{technik}],\"permissions\":[\"see_other_worktimes\"]", list);
        Assert.Contains($"{{\"id\":{technik},\"description\":\"{name}\"}}", list);

        // The PUT replaces groups and permissions instead of adding to them.
        await Send("PUT", "employee", Employee(name, [technik], ["access_settings", "see_dashboard"], employee, "Moritz"));
        Assert.Contains($"\"groups\":[{technik}],\"permissions\":[\"access_settings\",\"see_dashboard\"],\"id\":{employee},\"firstName\":\"Moritz\"", await Get(Info + "employees?searchText=" + name));
        Assert.Equal(Helper.createMD5Hash("neu"), await TestDatabase.Scalar("select Passwort from mitarbeiter where ID = @id", ("@id", employee)));

        await Send("DELETE", $"employee/{employee}");
        await Send("DELETE", $"employeegroup/{technik}");
        // Both lists come back empty for this search: the renamed group is deleted and the
        // employee is gone.
        Assert.Equal("[[],[]]", await Get(Info + "employees?searchText=" + name));
    }

    [Fact]
    public async Task MailAndCustomerLoginSettingsAreWrittenBesideTheProgramAndATestMailArrives()
    {
        // These settings are written to appsettings.json beside the test binaries. The original
        // text is put back in finally so later tests read the same file.
        var file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var original = File.ReadAllText(file);
        var mail = name + "@example.com";
        try
        {
            // Sending back the full GET result keeps every other mail setting unchanged.
            var settings = (await Send("GET", "mail")).Deserialize<Dictionary<string, object>>();
            settings["mailaddress"] = mail;
            await Send("PUT", "mail", settings);
            Assert.Contains($"\"mailaddress\":\"{mail}\"", await Get("mail"));
            // The file uses PascalCase keys such as "Mailaddress", while the API answers in
            // camelCase.
            Assert.Contains($"\"Mailaddress\": \"{mail}\"", File.ReadAllText(file));
            await Send("POST", "mail/testmail", settings);
            Assert.Equal("Test-E-Mail", Users.MailTo(mail).Subject);

            // A new request reads the file again, once the configuration has reloaded it.
            var login = JsonSerializer.Serialize(new { withLogin = true, sendMail = 3, employees = new[] { 7 }, selectedGroup = 2, ticketArt = 4, allocationType = 1 });
            // Sent as a parsed document so that the body is exactly the string compared below;
            // this save answers 201.
            await Send("PUT", "customerlogin", JsonDocument.Parse(login), HttpStatusCode.Created);
            // Polls up to 50 times at 100 ms, about 5 seconds in total, until the reloaded
            // configuration returns the new values.
            for (var i = 0; i < 50 && await Get("customerlogin") != login; i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(login, await Get("customerlogin"));
        }
        finally
        {
            File.WriteAllText(file, original);
        }
    }

    [Fact]
    public async Task TaskTemplateItemsAreReplacedAndTagsChanged()
    {
        var template = await Id("tasktemplate", new { description = "Einrichtung" });
        await Send("PUT", "tasktemplate", new { id = template, description = name });
        await Send("PUT", $"tasktemplate/tasks/{template}", new[] { new { description = "Auspacken", sort = 1 }, new { description = "Anschließen", sort = 2 } });
        // The second PUT replaces the whole item list, so only "Test" remains.
        await Send("PUT", $"tasktemplate/tasks/{template}", new[] { new { description = "Test", sort = 1 } });
        Assert.Contains($"{{\"id\":{template},\"description\":\"{name}\"}}", await Get(Info + "tasktemplates"));
        Assert.Matches($"^\\[{{\"id\":\\d+,\"description\":\"Test\",\"templateId\":{template},\"sort\":1}}]$", await Get(Info + $"tasktemplates/{template}"));
        await Send("DELETE", $"tasktemplate/{template}");
        Assert.DoesNotContain(name, await Get(Info + "tasktemplates"));
        // Deleting the template also removes its items.
        Assert.Equal("[]", await Get(Info + $"tasktemplates/{template}"));

        var tag = await Id("tag", new { description = "Eilt", color = "#ff0000" });
        await Send("PUT", "tag", new { id = tag, description = name, color = "#00ff00" });
        Assert.Contains($"\"description\":\"{name}\",\"color\":\"#00ff00\"", await Get("/api/ticket/Board/tags"));
        await Send("DELETE", $"tag/{tag}");
        Assert.DoesNotContain(name, await Get("/api/ticket/Board/tags"));
    }

    [Fact]
    public async Task MissingRightsUsedMailsFailedSavesUnreachableServersAndBookedLicencesAreRefused()
    {
        var (other, used) = await Users.AddEmployee("x");
        var group = await Id("employeegroup", new { description = "Leer" });
        var taken = used.Replace("@example.com", "");

        // A client for employee 1 is refused with 403 on the settings API.
        Assert.Equal(HttpStatusCode.Forbidden, (await (await factory.EmployeeClient(1)).GetAsync("/api/Settings/mail")).StatusCode);
        // The local part of another employee's address is used, and Employee() builds the same
        // address from it. Both POST and PUT are refused with 400.
        Assert.Contains("bereits von Erika Muster", (await Send("POST", "employee", Employee(taken, [group], []), HttpStatusCode.BadRequest)).GetString());
        Assert.Contains("bereits von Erika Muster", (await Send("PUT", "employee", Employee(taken, [group], [], 1), HttpStatusCode.BadRequest)).GetString());
        // A name too long for its column: the employee is not saved and nobody is given the group.
        await Send("POST", "employee", Employee(name, [group], [], firstName: new string('x', 150)), HttpStatusCode.InternalServerError);
        // The group assignment must not survive the failed save.
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from gruppen_mitarbeiter where Gruppe = @g", ("@g", group)));
        // Nothing answers SMTP on port 1 of the local host, so the test mail fails with 500.
        await Send("POST", "mail/testmail", new { mailaddress = "a@example.com", server = "127.0.0.1", port = 1 }, HttpStatusCode.InternalServerError);

        var (customer, _) = await StripeStandIn.NewCustomer(quantity: 1);
        using var standalone = StripeStandIn.Server(customer);
        // With a quantity of 1, a new employee on this standalone server is refused because every
        // licence is booked.
        var refused = await Send("POST", "employee", Employee(name, [group], []), HttpStatusCode.BadRequest, await standalone.EmployeeClient(other, "1.8.0"));
        Assert.StartsWith("Alle Lizenzen ausgebucht", refused.GetString());
    }
}
