using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The customer's view of the tickets (api/ticket/customer) behind the CanCustomerAccess policy.
/// </summary>
public class CustomerTicketTests
{
    /// <summary>
    /// Sends the ticket the customer acts on in the ticketId header. Fails with the body as message
    /// unless the status is 200, and returns the data property.
    /// </summary>
    private static async Task<JsonElement> Data(HttpClient client, string url, int ticketId)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("ticketId", ticketId.ToString());
        var response = await client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, body);
        return JsonDocument.Parse(body).RootElement.GetProperty("data");
    }

    /// <summary>
    /// Adds a visible ticket numbered T-1 on the address, with released deciding OnlineFreigabe.
    /// Its one workstep has target time 90 and the employee as editor.
    /// </summary>
    private static async Task<(int Ticket, int Workstep)> AddTicket(int address, int released, int employee)
    {
        var ticket = await TestDatabase.Insert("insert into ticket (Bezeichnung, TicketNr, Adresse, Sichtbar, OnlineFreigabe, LastUpdate) values ('Drucker', 'T-1', @address, 1, @released, now())", ("@address", address), ("@released", released));
        var workstep = await TestDatabase.Insert("insert into tickets (TICKETID, Bezeichnung, SollZeit) values (@ticket, 'Drucker', 90)", ("@ticket", ticket));
        await TestDatabase.Scalar("insert into ticket_bearbeiter (Ticket, Tickets, Mitarbeiter) values (@ticket, @workstep, @employee)", ("@ticket", ticket), ("@workstep", workstep), ("@employee", employee));
        return (ticket, workstep);
    }

    [Fact]
    public async Task CustomerSeesAddressReleasedTicketsEditorsFilesAndTargetTimeOfOwnTicketsOnly()
    {
        using var factory = new ApiFactory();
        var address = await TestDatabase.Insert("insert into adressen (Nummer, Suchbegriff, EMail) values ('7', 'Kunde 7', 'k7@example.com')");
        var contactPerson = await TestDatabase.Insert("insert into ansprechpartner (adresse, Vorname, Name) values (@address, 'Karl', 'Kunde')", ("@address", address));
        var employee = await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name) values ('Erika', 'Muster')");
        var (ticket, workstep) = await AddTicket(address, 1, employee);
        // Same address and number as the first ticket but not released, so every view must leave
        // it out.
        var (hidden, hiddenStep) = await AddTicket(address, 0, employee);
        // The Artikel row must not show among the attachments; only the two Datei rows do.
        await TestDatabase.Scalar("insert into Ticket_Anhaenge (Ticket_ID, Tickets_ID, Bezeichnung, Beschreibung, Datum) values (@ticket, @workstep, 'Datei', 'a.pdf', now()), (@ticket, @workstep, 'Artikel', 'Toner', now())", ("@ticket", ticket), ("@workstep", workstep));
        // The download of this attachment must answer 200, so Identifikation points at a file that
        // exists.
        var file = Path.GetTempFileName();
        var attachment = await TestDatabase.Insert("insert into Ticket_Anhaenge (Ticket_ID, Bezeichnung, Identifikation, Beschreibung) values (@ticket, 'Datei', @file, 'b.pdf')", ("@ticket", ticket), ("@file", file));
        var hiddenAttachment = await TestDatabase.Insert("insert into Ticket_Anhaenge (Ticket_ID, Bezeichnung, Identifikation, Beschreibung) values (@ticket, 'Datei', @file, 'c.pdf')", ("@ticket", hidden), ("@file", file));
        var client = factory.CustomerClient(contactPerson);

        Assert.Equal(address, (await Data(client, "/api/ticket/customer/address", ticket)).GetProperty("id").GetInt32());
        // Both tickets carry T-1; a single hit shows the unreleased one is filtered out.
        Assert.Equal(ticket, Assert.Single((await Data(client, "/api/ticket/customer?searchText=T-1", ticket)).EnumerateArray()).GetProperty("id").GetInt32());
        Assert.Equal("Erika", Assert.Single((await Data(client, $"/api/ticket/customer/{workstep}/employees", ticket)).EnumerateArray()).GetProperty("firstName").GetString());
        Assert.Equal(["a.pdf", "b.pdf"], (await Data(client, "/api/ticket/customer/attachments", ticket)).EnumerateArray().Select(a => a.GetProperty("description").GetString()));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/ticket/attachment/{attachment}?token={factory.CustomerToken(contactPerson)}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/ticket/attachment/{hiddenAttachment}?token={factory.CustomerToken(contactPerson)}")).StatusCode);
        // A password token is refused with 403 even for an attachment the customer may see.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/api/ticket/attachment/{attachment}?token={factory.CustomerToken(contactPerson, isPasswordToken: true)}")).StatusCode);
        Assert.Equal(90, (await Data(client, $"/api/ticket/customer/{workstep}/targettime", ticket)).GetInt32());

        // Each case must be forbidden: the hidden workstep under its own ticket, the hidden
        // workstep under the visible ticket, and the hidden ticket's attachments.
        foreach (var (url, ticketId) in new[] { ($"/api/ticket/customer/{hiddenStep}/targettime", hidden), ($"/api/ticket/customer/{hiddenStep}/targettime", ticket), ("/api/ticket/customer/attachments", hidden) })
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("ticketId", ticketId.ToString());
            Assert.Equal(HttpStatusCode.Forbidden, (await client.SendAsync(request)).StatusCode);
        }
    }

    [Fact]
    public async Task CustomerTicketIsReleasedOnTheAddressWithTheEditorsOfTheSettings()
    {
        var employee = await TestDatabase.Insert("insert into mitarbeiter (Vorname, Name) values ('Erika', 'Muster')");
        var group = await TestDatabase.Insert("insert into gruppen (Bezeichnung) values ('Support')");
        var art = await TestDatabase.Insert("insert into Ticket_Art (Art, Bezeichnung) values (0, 'Kundenwunsch')");
        var address = await TestDatabase.Insert("insert into adressen (Nummer, Suchbegriff) values ('8', 'Kunde 8')");
        var contactPerson = await TestDatabase.Insert("insert into ansprechpartner (adresse, Vorname, Name) values (@address, 'Karl', 'Kunde')", ("@address", address));

        // allocationType 0 puts the configured employee into ticket_bearbeiter, and 1 puts the
        // selected group there. Each pass needs its own factory because the settings differ.
        foreach (var (allocationType, editor, isEmployee) in new[] { ("0", employee, true), ("1", group, false) })
        {
            using var factory = new ApiFactory(("CustomerLogin:employees:0", employee.ToString()), ("CustomerLogin:selectedGroup", group.ToString()), ("CustomerLogin:ticketArt", art.ToString()), ("CustomerLogin:allocationType", allocationType));
            var response = await factory.CustomerClient(contactPerson).PostAsJsonAsync("/api/ticket/customer", new { description = "Neuer Wunsch", plainText = "Bitte" });
            var ticket = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data");

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            Assert.Equal(address, ticket.GetProperty("addressId").GetInt32());
            Assert.True(ticket.GetProperty("onlineRelease").GetBoolean());
            var workstep = ticket.GetProperty("worksteps")[0];
            Assert.Equal(art, workstep.GetProperty("artId").GetInt32());
            Assert.Equal(contactPerson, workstep.GetProperty("contactPersonId").GetInt32());
            Assert.Equal(editor, await TestDatabase.Scalar($"select {(isEmployee ? "Mitarbeiter" : "Gruppe")} from ticket_bearbeiter where Tickets = @workstep", ("@workstep", workstep.GetProperty("id").GetInt32())));
            // The text entry of the new workstep has no employee; `as int?` turns a database null
            // into null.
            Assert.Null(await TestDatabase.Scalar("select Mitarbeiter from TicketTexteHTML where TicketsID = @workstep", ("@workstep", workstep.GetProperty("id").GetInt32())) as int?);
        }
    }
}
