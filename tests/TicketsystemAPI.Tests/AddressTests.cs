using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TicketsystemAPI.Tests;

public class AddressTests
{
    /// <summary>
    /// Points the manager connection at a database named manager on the same server. The
    /// replacement only works if the test connection string contains "Database=ticketsystem"
    /// exactly; otherwise both connections use one database.
    /// </summary>
    private static ApiFactory WithManager() => new(("ManagerDBTypes", "MYSQL"), ("ManagerMandant", "1"),
        ("ConnectionStrings:manager", TestDatabase.ConnectionString.Replace("Database=ticketsystem", "Database=manager")));

    /// <summary>
    /// Checks the status before reading the body, so an unexpected status fails here rather than
    /// during JSON parsing. Returns the "data" member of the response.
    /// </summary>
    private static async Task<JsonElement> Data(HttpResponseMessage response, HttpStatusCode expected)
    {
        Assert.Equal(expected, response.StatusCode);
        return (await Users.Body(response)).GetProperty("data");
    }

    /// <summary>
    /// Returns managerId, not id, because the address routes below are addressed by managerId.
    /// </summary>
    private static async Task<int> Create(HttpClient client, string description) =>
        (await Data(await client.PostAsJsonAsync("/api/Addresses", new { description, companyOne = description, town = "Berlin", email = "info@muster.example" }), HttpStatusCode.Created)).GetProperty("managerId").GetInt32();

    /// <summary>
    /// search goes into the query unescaped, which works only because callers pass 32-character hex
    /// GUIDs.
    /// </summary>
    private static async Task<string[]> List(HttpClient client, string search, int limit = 50, int offset = 0) =>
        (await Data(await client.GetAsync($"/api/Addresses?searchText={search}&limit={limit}&offset={offset}"), HttpStatusCode.OK))
            .EnumerateArray().Select(address => address.GetProperty("description").GetString()).ToArray();

    [Fact]
    public async Task AddressesAreCreatedListedPagedUpdatedAndDeleted()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(1);
        // A fresh GUID makes the search match only the rows created here, whatever other tests
        // have left in the database.
        var name = Guid.NewGuid().ToString("N");
        var first = await Create(client, name + " eins");
        await Create(client, name + " zwei");

        // Limit 1 at offset 1 returns only the second match. The assertion expects " eins", so the
        // listing puts " zwei" first.
        var page = await List(client, name, limit: 1, offset: 1);
        var updated = await client.PutAsJsonAsync("/api/Addresses", new { managerId = first, number = "K-1", description = name + " neu", town = "Hamburg" });
        var read = await Data(await client.GetAsync($"/api/Addresses/{first}"), HttpStatusCode.OK);
        var deleted = await client.DeleteAsync($"/api/Addresses/{first}");

        Assert.Equal(new[] { name + " eins" }, page);
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal(("K-1", "Hamburg"), (read.GetProperty("number").GetString(), read.GetProperty("town").GetString()));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        // The deleted address now reads " neu" and still contains the search name, so its absence
        // proves the delete.
        Assert.Equal(new[] { name + " zwei" }, await List(client, name));
    }

    [Fact]
    public async Task WithAManagerDatabaseAddressesAndContactPersonsLiveThereAndAreTakenOver()
    {
        using var factory = WithManager();
        var client = await factory.EmployeeClient(1);
        var name = Guid.NewGuid().ToString("N");
        var managerId = await Create(client, name);

        var person = await Data(await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{managerId}", new { firstName = "Karl", lastName = name }), HttpStatusCode.Created);
        var personManagerId = person.GetProperty("managerId").GetInt32();
        var updated = await client.PutAsJsonAsync("/api/Addresses/contactpersons", new { managerId = personManagerId, firstName = "Karla", lastName = name, department = "Einkauf" });
        // Written straight into the manager database, so this person has no local ansprechpartner
        // row until the update below takes it over.
        var notTakenOver = await TestDatabase.Insert("insert into manager.Ansprechpartner (Adresse, Vorname, Name) values (@address, 'Berta', @name)", ("@address", managerId), ("@name", name));
        var updatedBefore = await client.PutAsJsonAsync($"/api/Addresses/contactpersons?addressId={managerId}", new { managerId = notTakenOver, firstName = "Berta", lastName = name });
        // Only Karla's department matches "Eink", so Single also shows that Berta, who has no
        // department, is left out.
        var persons = await Data(await client.GetAsync($"/api/Addresses/contactpersons/{managerId}?searchText=Eink"), HttpStatusCode.OK);
        // The response is not checked. Its effect is asserted through the read email and the local
        // Suchbegriff.
        await client.PutAsJsonAsync("/api/Addresses", new { managerId, description = name + " neu", email = "neu@muster.example" });
        var read = await Data(await client.GetAsync($"/api/Addresses/{managerId}"), HttpStatusCode.OK);
        var deleted = await client.DeleteAsync($"/api/Addresses/{managerId}");

        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal("Karla", Assert.Single(persons.EnumerateArray()).GetProperty("firstName").GetString());
        // id is the local ansprechpartner key and managerId its Fremd_ID, the key on the manager
        // side.
        Assert.Equal("Karla", await TestDatabase.Scalar("select Vorname from ansprechpartner where ID = @id and Fremd_ID = @managerId", ("@id", person.GetProperty("id").GetInt32()), ("@managerId", personManagerId)));
        Assert.Equal(HttpStatusCode.OK, updatedBefore.StatusCode);
        // The taken-over person must point at the local address row that mirrors the manager
        // address, not at the manager id.
        Assert.Equal(await TestDatabase.Scalar("select ID from adressen where Fremd_ID = @id", ("@id", managerId)),
            await TestDatabase.Scalar("select adresse from ansprechpartner where Fremd_ID = @id", ("@id", notTakenOver)));
        Assert.Equal("neu@muster.example", read.GetProperty("email").GetString());
        Assert.Equal(name + " neu", await TestDatabase.Scalar("select Suchbegriff from adressen where Fremd_ID = @id", ("@id", managerId)));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        // Deleting keeps the manager row and sets Art to 255. The listing below must leave such
        // rows out.
        Assert.Equal(255, await TestDatabase.Scalar("select Art from manager.adressen where Adresse = @id", ("@id", managerId)));
        Assert.Empty(await List(client, name));
    }

    [Fact]
    public async Task ContactPersonsAreAddedSearchedAndUpdated()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(1);
        var address = await Create(client, Guid.NewGuid().ToString("N"));
        // The mail is unique because a mail already used by a contact person or an employee is
        // refused with 409.
        var mail = Guid.NewGuid() + "@example.com";

        var added = await Data(await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{address}", new { salutation = "Herr", firstName = "Karl", lastName = "Kunde", email = mail }), HttpStatusCode.Created);
        await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{address}", new { firstName = "Berta", lastName = "Bote" });
        // Access is enabled twice and the responses are not checked. The test only requires that
        // no OnlineAccounts row for the person remains after the update.
        for (var i = 0; i < 2; i++)
        {
            await client.PostAsJsonAsync("/api/user/customer/onlineAccess", new { contactPersonID = added.GetProperty("id").GetInt32(), active = true, serverURL = "https://tickets.example/password" });
        }
        var updated = await client.PutAsJsonAsync($"/api/Addresses/contactpersons?addressId={address}", new { managerId = added.GetProperty("managerId").GetInt32(), firstName = "Karl", lastName = "Kunde", department = "IT", email = mail });
        // "Kar" finds Karl Kunde but not Berta Bote.
        var found = await Data(await client.GetAsync($"/api/Addresses/contactpersons/{address}?searchText=Kar"), HttpStatusCode.OK);

        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        var person = Assert.Single(found.EnumerateArray());
        Assert.Equal(("IT", mail), (person.GetProperty("department").GetString(), person.GetProperty("email").GetString()));
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from OnlineAccounts where AnsprechpartnerID = @id", ("@id", added.GetProperty("id").GetInt32())));
    }

    [Fact]
    public async Task OnlineAccessSendsThePasswordMailAndIsTakenBack()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(1);
        var mail = Guid.NewGuid() + "@example.com";
        // Inserted directly, so the ids are the local keys and the person has a mail without using
        // the contact-person route.
        var address = await TestDatabase.Insert("insert into adressen (Suchbegriff) values ('Online')");
        var person = await TestDatabase.Insert("insert into ansprechpartner (adresse, Vorname, Name, EMail) values (@address, 'Karl', 'Kunde', @mail)", ("@address", address), ("@mail", mail));
        const string Url = "https://tickets.example/password";

        var enabled = await client.PostAsJsonAsync("/api/user/customer/onlineAccess", new { contactPersonID = person, active = true, serverURL = Url });
        // Takes the token from the link in the password mail. If the link is not exactly
        // Url?token=..., the group is empty and the next request carries an empty token.
        var token = Regex.Match(Users.MailTo(mail).HtmlBody, "href=\"" + Regex.Escape(Url) + "\\?token=([^\"]+)\"").Groups[1].Value;
        var password = await Users.Client(factory, token).PutAsJsonAsync("/api/user/customer/credantials", new { username = mail, password = "kunde1" });
        // Disabling needs no serverURL. The count below shows that it deletes the OnlineAccounts
        // row.
        var disabled = await client.PostAsJsonAsync("/api/user/customer/onlineAccess", new { contactPersonID = person, active = false });

        Assert.Equal(HttpStatusCode.OK, enabled.StatusCode);
        Assert.Equal(HttpStatusCode.OK, password.StatusCode);
        Assert.Equal(HttpStatusCode.OK, disabled.StatusCode);
        Assert.Equal(0L, await TestDatabase.Scalar("select count(*) from OnlineAccounts where AnsprechpartnerID = @id", ("@id", person)));
    }

    [Fact]
    public async Task UnknownIdsTakenMailsAndMissingMailDataAreRefused()
    {
        using var factory = new ApiFactory();
        var client = await factory.EmployeeClient(1);
        var address = await Create(client, Guid.NewGuid().ToString("N"));
        // An employee's mail counts as taken for contact persons as well.
        var (_, employeeMail) = await Users.AddEmployee("geheim");
        var mail = Guid.NewGuid() + "@example.com";
        var person = await Data(await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{address}", new { firstName = "Karl", email = mail }), HttpStatusCode.Created);
        var withoutMail = await TestDatabase.Insert("insert into ansprechpartner (adresse, Vorname) values (@address, 'Ohne')", ("@address", address));

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Addresses/-1")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{address}", new { firstName = "Zweiter", email = mail })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync($"/api/Addresses/contactpersons/{address}", new { firstName = "Dritter", email = employeeMail })).StatusCode);
        // Updating a person with its own unchanged mail is not a conflict.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/Addresses/contactpersons", new { managerId = person.GetProperty("managerId").GetInt32(), firstName = "Karl", email = mail })).StatusCode);
        // An unknown person and a person without a mail give 404. An empty serverURL for a valid
        // person gives 500.
        foreach (var (id, url, status) in new[] { (-1, "https://x", HttpStatusCode.NotFound), (withoutMail, "https://x", HttpStatusCode.NotFound), (person.GetProperty("id").GetInt32(), "", HttpStatusCode.InternalServerError) })
        {
            Assert.Equal(status, (await client.PostAsJsonAsync("/api/user/customer/onlineAccess", new { contactPersonID = id, active = true, serverURL = url })).StatusCode);
        }
    }
}
