using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class ReportTests
{
    /// <summary>Today a ticket of the address gets 20 minutes on a work step of the first art, then a phone call of the second art and the given minutes.</summary>
    private static int ZeitUndTelefonat(int adresse, int mb, int artSchritt, int artTelefonat, int minutenTelefonat)
    {
        // The ticket number "T-1" reappears in the report line as "T-1: Drucker Schritt".
        int t = Insert("Insert Into ticket (Adresse,TicketNr,Bezeichnung) VALUES (@A,'T-1','Drucker')", ("@A", adresse));
        int ts = Insert("Insert Into tickets (TICKETID,Typ,Bezeichnung) VALUES (@T,@Art,'Schritt')", ("@T", t), ("@Art", artSchritt));
        var heute = DateTime.Today.AddHours(1);
        // A 20-minute step at 01:00. The call starts at 02:00.
        Insert("Insert Into ticket_zeiten (Ticket_ID,Tickets_ID,Mitarbeiter,Datum_von,Datum_bis) VALUES (@T,@TS,@M,@V,@B)",
            ("@T", t), ("@TS", ts), ("@M", mb), ("@V", heute), ("@B", heute.AddMinutes(20)));
        Insert("Insert Into Telefon_log (Adresse,Mitarbeiter,TicketArt,Datum_von,Datum_bis,Bemerkung) VALUES (@A,@M,@Art,@V,@B,'Rueckruf')",
            ("@A", adresse), ("@M", mb), ("@Art", artTelefonat), ("@V", heute.AddHours(1)), ("@B", heute.AddHours(1).AddMinutes(minutenTelefonat)));
        return t;
    }

    [Fact]
    public async Task A_report_lists_ticket_times_and_phone_calls_without_ticket_in_whole_intervals()
    {
        int mb = Mitarbeiter(), adresse = Adresse();
        // An interval of 15 minutes.
        int art = Insert("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Support',15)");
        // The 20-minute step rounds up to two intervals, 30 minutes. The 30-minute call stays at
        // 30.
        int t = ZeitUndTelefonat(adresse, mb, art, art, 30);

        var bericht = await new TicketberichtManager().GetBericht(adresse, DateTime.Today, DateTime.Today);

        Assert.Equal(adresse, bericht.Adresse.ID);
        Assert.Equal(new[] { "T-1: Drucker Schritt", "Telefonat: Rueckruf" }, bericht.Zeiten.Select(z => z.Bezeichnung));
        Assert.Equal(new[] { 30.0, 30.0 }, bericht.Zeiten.Select(z => z.Dauer.TotalMinutes));
        // A time entry carries its ticket id. A phone call without ticket carries 0.
        Assert.Equal(new[] { t, 0 }, bericht.Zeiten.Select(z => z.TicketsID));
        Assert.Contains(await new TicketberichtManager().LoadAll(DateTime.Today, DateTime.Today), b => b.Adresse.ID == adresse);
        // Days without entries give no report for the address.
        Assert.DoesNotContain(await new TicketberichtManager().LoadAll(DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-2)), b => b.Adresse.ID == adresse);

        // LoadBerichte takes its period from the saved settings. Heute covers today's entries.
        new clEinstellungenTicketbericht { Zeitraum = clEinstellungenTicketbericht.Zeitraeume.Heute }.Save();
        Assert.Contains(await new TicketberichtManager().LoadBerichte(), b => b.Adresse.ID == adresse);
    }

    [Fact]
    public async Task Phone_calls_are_rounded_up_to_their_interval_and_times_without_interval_keep_their_minutes()
    {
        int mb = Mitarbeiter(), adresse = Adresse();
        int viertel = Insert("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Support',15)");
        int ohne = Insert("Insert Into Ticket_Art (Bezeichnung,Intervall) VALUES ('Intern',0)");
        // The step's art has interval 0, so its 20 minutes stay. The call's 15-minute interval
        // turns 20 into 30.
        ZeitUndTelefonat(adresse, mb, ohne, viertel, 20);

        var bericht = await new TicketberichtManager().GetBericht(adresse, DateTime.Today, DateTime.Today);

        // The step comes first, then the call.
        Assert.Equal(new[] { 20.0, 30.0 }, bericht.Zeiten.Select(z => z.Dauer.TotalMinutes));
    }

    [Fact]
    public async Task Reports_are_loaded_when_the_address_of_a_ticket_was_deleted()
    {
        var tag = new DateTime(2001, 2, 3);
        int geloescht = Adresse(), adresse = Adresse();
        foreach (var a in new[] { geloescht, adresse })
        {
            int t = Insert("Insert Into ticket (Adresse,Bezeichnung) VALUES (@A,'Drucker')", ("@A", a));
            Insert("Insert Into ticket_zeiten (Ticket_ID,Datum_von,Datum_bis) VALUES (@T,@V,@B)", ("@T", t), ("@V", tag.AddHours(9)), ("@B", tag.AddHours(10)));
        }
        // Its ticket stays. LoadAll must still succeed, and Adresse may be null for that report.
        Scalar("Delete from adressen where ID=@A", ("@A", geloescht));

        Assert.Contains(await new TicketberichtManager().LoadAll(tag, tag), b => b.Adresse?.ID == adresse);
    }

    [Fact]
    public void Report_settings_are_saved_and_loaded_and_default_when_unreadable()
    {
        var datei = Path.Combine(AppContext.BaseDirectory, "Einstellungen", "Ticketbericht.xml");
        var gespeichert = new clEinstellungenTicketbericht { Zeitraum = clEinstellungenTicketbericht.Zeitraeume.frei, FreiStart = new DateTime(2024, 5, 13), Betreff = "Ihr Bericht", PostfachID = 3 };
        gespeichert.Save();

        var geladen = clEinstellungenTicketbericht.Load();
        Assert.Equal((gespeichert.Zeitraum, gespeichert.FreiStart, gespeichert.Betreff, gespeichert.PostfachID), (geladen.Zeitraum, geladen.FreiStart, geladen.Betreff, geladen.PostfachID));

        // An unreadable file loads defaults with period Heute. The file is removed afterwards.
        File.WriteAllText(datei, "kein xml");
        Assert.Equal(clEinstellungenTicketbericht.Zeitraeume.Heute, clEinstellungenTicketbericht.Load().Zeitraum);
        File.Delete(datei);
    }
}
