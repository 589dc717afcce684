using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class LockTests
{
    [Fact]
    public void An_opened_ticket_shows_others_until_they_close_it_or_log_out()
    {
        int a = Mitarbeiter(), b = Mitarbeiter();
        int ticket = Insert("Insert Into ticket (Bezeichnung) VALUES ('offen')");
        var nameA = Scalar("Select Name from mitarbeiter where ID=@ID", ("@ID", a));

        clTicketGeoeffnet.SetTicketGeoeffnet(a, ticket, true);
        // Opening twice must still leave one line for the other employee.
        clTicketGeoeffnet.SetTicketGeoeffnet(a, ticket, true);
        // Lines are split on NewLine. A's line starts with first name, name and " - ".
        Assert.Single(clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(b, ticket).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries), z => z.StartsWith($"Erika {nameA} - "));
        // The opener never sees their own lock.
        Assert.Equal("", clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(a, ticket));

        clTicketGeoeffnet.SetTicketGeoeffnet(a, ticket, false);
        Assert.Equal("", clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(b, ticket));

        clTicketGeoeffnet.SetTicketGeoeffnet(a, ticket, true);
        // Logging out everywhere drops all of A's locks.
        clTicketGeoeffnet.UeberallAbmelden(a);
        Assert.Equal("", clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(b, ticket));
    }

    [Fact]
    public void A_lock_older_than_a_day_is_neither_shown_nor_kept()
    {
        int a = Mitarbeiter(), b = Mitarbeiter();
        int ticket = Insert("Insert Into ticket (Bezeichnung) VALUES ('alt')");
        // 25 hours old, past the one-day limit.
        Insert("Insert Into GeoeffneteTickets (MitarbeiterID,TicketID,Datum) VALUES (@M,@T,@D)", ("@M", a), ("@T", ticket), ("@D", DateTime.Now.AddHours(-25)));

        Assert.Equal("", clTicketGeoeffnet.GetCurrentMitarbeiterForTicket(b, ticket));
        // Closing by another employee still removes the stale row, so none is left for the ticket.
        clTicketGeoeffnet.SetTicketGeoeffnet(b, ticket, false);
        Assert.Equal(0L, Scalar("Select Count(*) from GeoeffneteTickets where TicketID=@T", ("@T", ticket)));
    }
}
