using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class TimeTests
{
    [Fact]
    public void The_five_loads_select_times_by_ticket_workstep_period_address_and_task()
    {
        int mb = Mitarbeiter(), adresse = Adresse();
        int art = Insert("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Support',15)");
        int t = Insert("Insert Into ticket (Adresse) VALUES (@A)", ("@A", adresse));
        int ts1 = Insert("Insert Into tickets (TICKETID,Typ) VALUES (@T,@Art)", ("@T", t), ("@Art", art));
        int ts2 = Insert("Insert Into tickets (TICKETID,Typ) VALUES (@T,@Art)", ("@T", t), ("@Art", art));
        int aufgabe = Insert("Insert Into Taetigkeiten (TicketsID,Bezeichnung) VALUES (@T,'Aufgabe')", ("@T", ts1));
        // The start is a random day up to 3000 days after the base date, so the period query
        // seldom meets rows of earlier runs. It is still filtered by ticket.
        var beginn = new DateTime(2001, 2, 3, 8, 0, 0).AddDays(new Random().Next(3000));
        // Inserts a time entry on ticket t for the given workstep, starting at beginn and lasting
        // the given number of minutes.
        int Zeit(int ts, int minuten, object customInterval = null, object taetigkeit = null) =>
            Insert("Insert Into ticket_zeiten (Ticket_ID,Tickets_ID,Mitarbeiter,Datum_von,Datum_bis,CustomInterval,Taetigkeit_ID,Adresse,Notiz) VALUES (@T,@TS,@M,@V,@B,@C,@A,@Adr,'Notiz')",
                ("@T", t), ("@TS", ts), ("@M", mb), ("@V", beginn), ("@B", beginn.AddMinutes(minuten)), ("@C", customInterval), ("@A", taetigkeit), ("@Adr", adresse));
        int z1 = Zeit(ts1, 20, taetigkeit: aufgabe);
        Zeit(ts2, 10, customInterval: 5);
        var laden = new clZeitenLaden();

        Assert.Equal(2, laden.LoadTimesTicket(t).Length);
        var zeit = Assert.Single(laden.LoadTimesTickets(ts1));
        // Without CustomInterval the entry takes the Intervall of its workstep's type, which is
        // 15.
        Assert.Equal((z1, 15, 15.0, beginn, "Notiz", "Erika"), (zeit.ID, zeit.Intervall, zeit.IntervallArt, zeit.Start, zeit.Notiz, zeit.Mitarbeiter.Vorname));
        // A CustomInterval of 5 takes precedence over the type's 15.
        Assert.Equal(5, Assert.Single(laden.LoadTimesTickets(ts2)).Intervall);
        // A one-second window around the shared start catches both entries. Rows of other tickets
        // in that window are left out by TicketID.
        Assert.Equal(2, laden.LoadTimesZeitraum(beginn.AddSeconds(-1), beginn.AddSeconds(1)).Count(z => z.TicketID == t));
        Assert.Equal(2, laden.LoadTimesAdresse(adresse).Length);
        Assert.Equal(z1, Assert.Single(laden.LoadTimesTaetigkeiten(aufgabe)).ID);
    }

    [Fact]
    public void Computing_takes_the_type_of_the_time_entry_when_its_workstep_has_none_and_the_address_of_its_ticket()
    {
        int mb = Mitarbeiter();
        int art = Insert("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Telefon',10)");
        int adresse = Adresse();
        int t = Insert("Insert Into ticket (Bezeichnung,Adresse) VALUES ('ohne Art',@A)", ("@A", adresse));
        int ts = Insert("Insert Into tickets (TICKETID) VALUES (@T)", ("@T", t));
        Insert("Insert Into ticket_zeiten (Ticket_ID,Tickets_ID,Mitarbeiter,Datum_von,Datum_bis,TicketArt) VALUES (@T,@TS,@M,@V,@V,@Art)",
            ("@T", t), ("@TS", ts), ("@M", mb), ("@V", DateTime.Now), ("@Art", art));

        // The workstep has no type, so without ZeitBerechnen the interval stays 0.
        Assert.Equal(0, Assert.Single(new clZeitenLaden().LoadTimesTickets(ts)).Intervall);
        var berechnet = Assert.Single(new clZeitenLaden().LoadTimesTickets(ts, ZeitBerechnen: true));
        // With ZeitBerechnen, the entry's own TicketArt supplies the interval 10, and the address
        // comes from the ticket.
        Assert.Equal((10, 10.0, art, adresse), (berechnet.Intervall, berechnet.IntervallArt, berechnet.Art, berechnet.Adresse));
    }
}
