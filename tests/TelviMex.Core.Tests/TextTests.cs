using System.Data;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class TextTests
{
    /// <summary>
    /// Makes a ticket and one work step and returns the step's ID.
    /// </summary>
    private static int Schritt(out int ticketID)
    {
        ticketID = Insert("Insert Into ticket (Bezeichnung) VALUES ('Texte')");
        return Insert("Insert Into tickets (TICKETID) VALUES (@T)", ("@T", ticketID));
    }

    /// <summary>
    /// The HTML is the plain text in &lt;p&gt;. Texte reads column rtfText, which holds this HTML.
    /// </summary>
    private static int Eintrag(int ticketID, int ts, string text, DateTime datum, int vonAdresse = 0, bool mail = false, TicketTextArt art = TicketTextArt.Normal) =>
        new cl_TicketTexteDatenbank().EintragSpeichern(new stru_TicketText
        {
            TicketID = ticketID, TicketsID = ts, Datum = datum, PlainText = text, HTMLText = $"<p>{text}</p>",
            Von_Header = "Von " + text, VonAdresse = vonAdresse, Mail = mail, Art = art
        });

    private static string[] Texte(int ticketID, int ts, TextFilter filter) =>
        new cl_TicketTexteLaden().GetTicketTexte(ticketID, ts, "my", "", 0, filter).Rows.Cast<DataRow>().Select(r => r["rtfText"].ToString()).ToArray();

    [Fact]
    public void Entries_are_saved_and_loaded_with_each_filter()
    {
        int ts = Schritt(out int t);
        var jetzt = DateTime.Now;
        // One minute apart, so loading order is newest first.
        int eigen = Eintrag(t, ts, "Eigener", jetzt.AddMinutes(-3));
        Eintrag(t, ts, "Kundenmail", jetzt.AddMinutes(-2), vonAdresse: 1, mail: true);
        Eintrag(t, ts, "Notiz", jetzt.AddMinutes(-1), art: TicketTextArt.Intern);

        // An existing ID is updated in place and returned.
        Assert.Equal(eigen, new cl_TicketTexteDatenbank().EintragSpeichern(new stru_TicketText { ID = eigen, Datum = jetzt.AddMinutes(-3), PlainText = "Eigener, korrigiert", HTMLText = "<p>Eigener, korrigiert</p>" }));

        Assert.Equal(new[] { "<p>Notiz</p>", "<p>Kundenmail</p>", "<p>Eigener, korrigiert</p>" }, Texte(t, ts, TextFilter.Keiner));
        // Entries without VonAdresse count as own, the internal note included.
        Assert.Equal(new[] { "<p>Notiz</p>", "<p>Eigener, korrigiert</p>" }, Texte(t, ts, TextFilter.EigeneEinträge));
        Assert.Equal(new[] { "<p>Kundenmail</p>" }, Texte(t, ts, TextFilter.Emails));
        Assert.Equal(new[] { "<p>Notiz</p>" }, Texte(t, ts, TextFilter.Notizen));
        Assert.Equal(new[] { "<p>Kundenmail</p>" }, Texte(t, ts, TextFilter.VonAdresse));
    }

    [Fact]
    public void A_workstep_without_entries_takes_over_its_old_text_and_chat_once()
    {
        int mb = Mitarbeiter();
        int ts = Schritt(out int t);
        // An old-style step: text only in tickets, LastUpdate an hour back and the chat half an
        // hour back.
        Insert("Update tickets set Ticket='x', Ticket_Text='Alter Problemtext', Bearbeiter=@M, LastUpdate=@D where ID=@ID", ("@M", mb), ("@D", DateTime.Now.AddHours(-1)), ("@ID", ts));
        Insert("Insert Into Chat (TicketsID,von_Mitarbeiter,Datum,nachricht_txt) VALUES (@TS,@M,@D,'Alte Chatnachricht')", ("@TS", ts), ("@M", mb), ("@D", DateTime.Now.AddMinutes(-30)));

        Assert.Equal(new[] { "Alte Chatnachricht", "Alter Problemtext" }, Texte(t, ts, TextFilter.Keiner));
        // Loading again still gives two texts, so the takeover happens once. The chat is marked
        // Uebernommen=1.
        Assert.Equal(2, Texte(t, ts, TextFilter.Keiner).Length);
        Assert.Equal(1, Convert.ToInt32(Scalar("Select Uebernommen from Chat where TicketsID=@TS", ("@TS", ts))));
    }

    [Fact]
    public void A_workstep_without_employee_takes_over_its_old_text_and_remark()
    {
        int ts = Schritt(out int t);
        Insert("Update tickets set Ticket='x', Ticket_Text='Alter Problemtext', Bemerkung='x', Bemerkung_Text='Alte Bemerkung', LastUpdate=@D where ID=@ID",
            ("@D", DateTime.Now.AddHours(-1)), ("@ID", ts));

        // Without Bearbeiter, the old remark is taken over as well.
        Assert.Equal(new[] { "Alte Bemerkung", "Alter Problemtext" }, Texte(t, ts, TextFilter.Keiner));
    }

    [Fact]
    public void The_history_runs_to_the_first_own_mail_unless_all_is_asked_for()
    {
        int ts = Schritt(out int t);
        var jetzt = DateTime.Now;
        // The history runs back from the newest entry to the first own mail. The older entry and
        // the internal note are left out.
        Eintrag(t, ts, "Ganz alt", jetzt.AddMinutes(-4));
        Eintrag(t, ts, "Eigene Mail", jetzt.AddMinutes(-3), mail: true);
        Eintrag(t, ts, "Kundenantwort", jetzt.AddMinutes(-2), vonAdresse: 1, mail: true);
        Eintrag(t, ts, "Notiz", jetzt.AddMinutes(-1), art: TicketTextArt.Intern);
        Insert("Update tickets set Ticket_text='alt' where ID=@ID", ("@ID", ts));

        var verlauf = new cl_TicketTexteFunktionen().AllesNeuAufBauen(ts);

        Assert.Contains("Kundenantwort", verlauf);
        Assert.Contains("Eigene Mail", verlauf);
        Assert.DoesNotContain("Ganz alt", verlauf);
        Assert.DoesNotContain("Notiz", verlauf);
        // Rebuilding empties the old Ticket_text.
        Assert.Equal("", Scalar("Select Ticket_text from tickets where ID=@ID", ("@ID", ts)));

        // AllesZurückgeben returns every entry, including the older one and the note.
        var alles = new cl_TicketTexteFunktionen().AllesNeuAufBauen(ts, AllesZurückgeben: true);
        Assert.Contains("Ganz alt", alles);
        Assert.Contains("Notiz", alles);
    }
}
