using TelviMex.Core.Models;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class TicketTests
{
    /// <summary>
    /// Builds a ticket with one workstep assigned to the given staff member, one customer text and
    /// the given attachments. Datum lies five minutes in the past.
    /// </summary>
    private static clTemplateTicket NeuesTicket(int adresse, int mitarbeiter, string bezeichnung, params clTemplateTicketsAnhang[] anhaenge) => new()
    {
        AdresseID = adresse, LetzterBearbeiter = mitarbeiter, Bezeichnung = bezeichnung, Datum = DateTime.Now.AddMinutes(-5),
        Unterticket = new[]
        {
            new clTemplateUnterticket
            {
                Mitarbeiter = new[] { mitarbeiter },
                Texte = new[] { new clTemplateTicketText { Datum = DateTime.Now, VonHeader = "Kunde", PlainText = "Drucker druckt nicht" } },
                Anhaenge = anhaenge
            }
        }
    };

    [Fact]
    public void A_new_ticket_is_saved_and_loaded_with_its_worksteps_texts_tasks_times_and_attachment()
    {
        int mb = Mitarbeiter(), adresse = Adresse();
        var ticket = NeuesTicket(adresse, mb, "Drucker", new clTemplateTicketsAnhang { Identifikation = "fehler.txt", Bezeichnung = "Fehlerbild", Data = "Papierstau"u8.ToArray() });

        // The ticket goes by ref because the save writes the new ticket and workstep IDs back into
        // it. The workstep ID is read from it just below.
        int id = new clTicketSpeichern().TicketSpeichern(ref ticket);

        // This is the ID of the saved workstep, taken from the object the save filled in.
        int ts = ticket.Unterticket[0].ID;
        Assert.Equal(ticket.ID, id);
        Assert.True(ts > 0);
        int taetigkeit = Insert("Insert Into Taetigkeiten (TicketsID,Bezeichnung,Sort) VALUES (@T,'Toner bestellen',1)", ("@T", ts));
        Insert("Insert Into ticket_zeiten (Ticket_ID,Tickets_ID,Mitarbeiter,Datum_von,Datum_bis,Taetigkeit_ID) VALUES (@T,@TS,@M,@V,@B,@A)",
            ("@T", id), ("@TS", ts), ("@M", mb), ("@V", DateTime.Now.AddMinutes(-20)), ("@B", DateTime.Now), ("@A", taetigkeit));

        var geladen = new clTicketLaden().LoadTicket(id);

        Assert.Equal("Drucker", geladen.Bezeichnung);
        Assert.Equal(adresse, geladen.Adresse.ID);
        Assert.False(string.IsNullOrEmpty(geladen.TicketNr));
        var schritt = Assert.Single(geladen.Unterticket);
        Assert.Equal(new[] { mb }, schritt.Mitarbeiter);
        Assert.Equal("Drucker druckt nicht", Assert.Single(schritt.Texte).PlainText);
        Assert.Single(schritt.Zeiten);
        Assert.Equal("Toner bestellen", Assert.Single(schritt.Taetigkeiten).Bezeichnung);
        Assert.Single(schritt.Taetigkeiten[0].Zeiten);
        // Attachments are written under Folder/Anhaenge/<ticket ID>/<Identifikation>, and the row
        // stores that full path.
        var datei = Path.Combine(Folder, "Anhaenge", id.ToString(), "fehler.txt");
        Assert.Equal("Papierstau", File.ReadAllText(datei));
        Assert.Equal(datei, Scalar("Select Identifikation from Ticket_Anhaenge where Tickets_ID=@T", ("@T", ts)));
        // The log row of the workstep begins with the first name of the user who is logged in.
        Assert.Equal("Erika", Scalar("Select Angemeldet from log where TicketsID=@T", ("@T", ts)).ToString().Split(' ')[0]);
    }

    [Fact]
    public void Saving_a_changed_ticket_keeps_creator_and_title_reopens_it_and_adds_a_workstep()
    {
        int mb = Mitarbeiter(), andere = Mitarbeiter(), adresse = Adresse();
        var ticket = NeuesTicket(adresse, mb, "Alt");
        int id = new clTicketSpeichern().TicketSpeichern(ref ticket);
        Insert("Update ticket set Abgeschlossen=1 where ID=@ID", ("@ID", id));

        // The change has address 0, another staff member and a new title on an existing ID. The
        // save keeps the stored title and creator, sets Mitarbeiter to the new staff member,
        // clears Abgeschlossen and appends the workstep as a second one.
        var geaendert = NeuesTicket(0, andere, "Neu");
        geaendert.ID = id;
        Assert.Equal(id, new clTicketSpeichern().TicketSpeichern(ref geaendert));

        var geladen = new clTicketLaden().LoadTicket(id);
        Assert.Equal("Alt", geladen.Bezeichnung);
        Assert.False(geladen.Abgeschlossen);
        Assert.Equal(mb, Convert.ToInt32(Scalar("Select Ersteller from ticket where ID=@ID", ("@ID", id))));
        Assert.Equal(andere, Convert.ToInt32(Scalar("Select Mitarbeiter from ticket where ID=@ID", ("@ID", id))));
        Assert.Equal(2, geladen.Unterticket.Length);
        // Given a workstep ID as well, LoadTicket loads only that workstep.
        Assert.Single(new clTicketLaden().LoadTicket(id, ticket.Unterticket[0].ID).Unterticket);
    }

    [Fact]
    public void A_ticket_without_worksteps_is_saved_and_its_id_returned()
    {
        var ticket = NeuesTicket(Adresse(), Mitarbeiter(), "Ohne Schritt");
        // With an empty workstep array the ticket row is still written and a positive ID returned.
        ticket.Unterticket = Array.Empty<clTemplateUnterticket>();

        int id = new clTicketSpeichern().TicketSpeichern(ref ticket);

        Assert.True(id > 0);
        Assert.Equal("Ohne Schritt", Scalar("Select Bezeichnung from ticket where ID=@ID", ("@ID", id)));
    }

    [Fact]
    public void Every_workstep_of_a_new_ticket_is_saved_with_its_text()
    {
        int mb = Mitarbeiter();
        var ticket = NeuesTicket(Adresse(), mb, "Zwei Schritte");
        // The second workstep comes from a throwaway ticket, and its text must be saved as well.
        ticket.Unterticket = new[] { ticket.Unterticket[0], NeuesTicket(0, mb, "").Unterticket[0] };

        int id = new clTicketSpeichern().TicketSpeichern(ref ticket);

        var geladen = new clTicketLaden().LoadTicket(id);
        Assert.Equal(2, geladen.Unterticket.Length);
        Assert.All(geladen.Unterticket, u => Assert.Single(u.Texte));
    }

    [Fact]
    public void A_new_ticket_gets_its_own_id_while_another_client_adds_tickets()
    {
        using var fertig = new CancellationTokenSource();
        // A second connection keeps inserting tickets while this loop saves. Each save must still
        // return the ID of its own row, not the latest one inserted by the other client.
        // Sichtbar=0 keeps these rows out of visible lists.
        var andererClient = Task.Run(() =>
        {
            while (!fertig.IsCancellationRequested)
                Insert("Insert Into ticket (Bezeichnung,Sichtbar) VALUES ('Anderer Client',0)");
        });
        var titel = new List<string>();
        var ids = new List<int>();
        for (int i = 0; i < 20; i++)
        {
            var ticket = new clTemplateTicket { Bezeichnung = Unique("Eigenes"), Unterticket = Array.Empty<clTemplateUnterticket>() };
            new clTicketSpeichern().TicketSpeichern(ref ticket);
            titel.Add(ticket.Bezeichnung);
            ids.Add(ticket.ID);
        }
        // Cancel and wait before the assert, so that the background loop has stopped writing.
        fertig.Cancel();
        andererClient.Wait();

        // Each returned ID must point at the title saved in the same pass. A mix-up would show
        // 'Anderer Client' or another title.
        Assert.Equal(titel, ids.Select(id => Scalar("Select Bezeichnung from ticket where ID=@ID", ("@ID", id))));
    }

    [Fact]
    public void An_unknown_ticket_is_neither_saved_nor_loaded()
    {
        var ticket = NeuesTicket(0, Mitarbeiter(), "Fehlt");
        // int.MaxValue is an ID no ticket has. The save then returns 0, and loading gives a ticket
        // with ID 0.
        ticket.ID = int.MaxValue;

        Assert.Equal(0, new clTicketSpeichern().TicketSpeichern(ref ticket));
        Assert.Equal(0, new clTicketLaden().LoadTicket(int.MaxValue).ID);
    }

    [Fact]
    public void An_attachment_whose_name_leads_out_of_the_folder_is_not_saved()
    {
        int ticketID = Insert("Insert Into ticket (Bezeichnung) VALUES ('Anhang')");
        // The name climbs two levels out of the ticket folder. Neither a row nor a file outside
        // Folder may appear.
        var anhang = new clTemplateTicketsAnhang { Identifikation = "../../ausserhalb.txt", Bezeichnung = "x", Data = new byte[] { 1 } };

        new clTicketSpeichern().SaveAttachments(ticketID, 0, new[] { anhang });

        Assert.Equal(0L, Scalar("Select Count(*) from Ticket_Anhaenge where Ticket_ID=@T", ("@T", ticketID)));
        Assert.False(File.Exists(Path.Combine(Folder, "ausserhalb.txt")));
    }

    [Fact]
    public void The_overview_lists_open_visible_tickets_by_staff_member_address_or_search()
    {
        int mb = Mitarbeiter(), adresse = Adresse();
        var betreff = Unique("Betreff");
        var offen = NeuesTicket(adresse, mb, betreff);
        var zu = NeuesTicket(adresse, mb, betreff + "zu");
        new clTicketSpeichern().TicketSpeichern(ref offen);
        new clTicketSpeichern().TicketSpeichern(ref zu);
        // The closed ticket's title starts with the open one's. Even so, each of the three queries
        // (by staff member, by address, by search text) must return only the open ticket.
        Insert("Update ticket set Abgeschlossen=1 where ID=@ID", ("@ID", zu.ID));

        var liste = new clLoadTicketliste();
        Assert.Equal(offen.ID, Assert.Single(liste.LoadUebersicht(mb)).ID);
        Assert.Equal(offen.ID, Assert.Single(liste.LoadUebersicht(0, adresse)).ID);
        var gefunden = Assert.Single(liste.LoadUebersicht(0, 0, betreff));
        Assert.Equal(betreff, gefunden.Betreff);
        Assert.Equal("Erika", gefunden.LetzterBearbeiter.Split(' ')[0]);
    }
}
