using TelviMex.Basic.Logic.Rechte;
using TelviMex.Basic.Logic.Ticket;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Basic.Tests;

public class SettingsTests
{
    [Fact]
    public void Settings_are_saved_encrypted_in_settings_dat_and_loaded_again()
    {
        PublicSettings.Instance.Allgemein.ParlamentMOD = true;
        PublicSettings.Instance.TicketApp.Host = "ticket.example.com";

        PublicSettings.Instance.SaveSettings();
        // Re-reads from the folder, so the asserts below see what was written, not what is in
        // memory.
        PublicSettings.Initialize(Folder, false);

        // The host must not appear as plain text in the file.
        Assert.DoesNotContain("ticket.example.com", File.ReadAllText(Path.Combine(Folder, "settings.dat")));
        // The connection string comes back with a ";" appended.
        Assert.Equal((true, "ticket.example.com", Ticket.ConnectionString + ";"), (PublicSettings.Instance.Allgemein.ParlamentMOD, PublicSettings.Instance.TicketApp.Host, PublicSettings.Instance.SQL.db_connstr));
    }

    [Fact]
    public async Task A_ticket_gets_its_number_from_the_template_once()
    {
        // Gives "T", the current year, "-", five digits, "/", three digits, as the regex below
        // checks.
        PublicSettings.Instance.Allgemein.TicketNr = "T{Jahr}-{Nummer}x5/{JNummer}x3";
        int ticket = Insert("Insert Into ticket (Bezeichnung) VALUES ('Nummer')"), zweites = Insert("Insert Into ticket (Bezeichnung) VALUES ('Nummer')");

        string nummer = await new TicketNumberManager().CreateTicketNumberAsync(ticket);

        Assert.Matches($@"^T{DateTime.Now.Year}-\d{{5}}/\d{{3}}$", nummer);
        Assert.Matches($@"^T{DateTime.Now.Year}-\d{{5}}/\d{{3}}$", new TicketNumberManager().CreateTicketNumber(zweites));
        Assert.Equal(nummer, Scalar("Select TicketNr from ticket where ID=@ID", ("@ID", ticket)));
        // A second call returns the stored number instead of drawing a new one.
        Assert.Equal(nummer, new TicketNumberManager().CreateTicketNumber(ticket));
        // An unknown ticket id gives "0".
        Assert.Equal("0", new TicketNumberManager().CreateTicketNumber(int.MaxValue));
        // The template lives in shared settings, so it is cleared for later tests.
        PublicSettings.Instance.Allgemein.TicketNr = null;
    }

    [Fact]
    public void Rights_are_saved_and_loaded_over_the_defaults()
    {
        int mb = Mitarbeiter(), ohneRechte = Mitarbeiter();
        var code = new cl_RechteCode();
        var rechte = code.DefaultRechte(false);

        // Only the first three rights are saved. Loading fills the rest from DefaultRechte(true),
        // so the fourth reads true.
        Assert.True(code.SaveRechteFromMitarbeiter(mb, rechte[..3]));

        var geladen = code.GetRechteFromMitarbeiter(mb);
        Assert.Equal(code.DefaultRechte(true).Length, geladen.Length);
        Assert.Equal([false, false, false, true], geladen.Take(4).Select(r => r.Erlaubt));
        // An employee without saved rights is allowed at least the first 15.
        Assert.All(code.GetRechteFromMitarbeiter(ohneRechte)[..15], r => Assert.True(r.Erlaubt));
        // Id 0 and an unknown id both throw a plain Exception.
        Assert.Throws<Exception>(() => code.GetRechteFromMitarbeiter(0));
        Assert.Throws<Exception>(() => code.GetRechteFromMitarbeiter(int.MaxValue));
    }
}
