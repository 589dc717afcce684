using TelviMex.Core.Models;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class StatusTests
{
    [Fact]
    public void States_are_saved_changed_loaded_and_deleted()
    {
        var name = Unique("Status");
        var status = new clTicketStatus();
        // A non-empty list saves and returns true.
        Assert.True(status.Save(new List<clTemplateTicketStatus> { new() { Bezeichnung = name, Status = 2, Sort = 7, Reaktionszeit = TimeSpan.FromMinutes(90) } }));

        var gespeichert = Assert.Single(status.Load(), s => s.Bezeichnung == name);
        // Spans round-trip. An unset AutomatischAbschliessen loads as null.
        Assert.Equal((2, 7, (TimeSpan?)TimeSpan.FromMinutes(90), (TimeSpan?)null), (gespeichert.Status, gespeichert.Sort, gespeichert.Reaktionszeit, gespeichert.AutomatischAbschliessen));

        gespeichert.AutomatischAbschliessen = TimeSpan.FromDays(2);
        gespeichert.Reaktionszeit = null;
        // An entry with its ID is updated. Null is stored as null.
        status.Save(new List<clTemplateTicketStatus> { gespeichert });
        var geaendert = Assert.Single(status.Load(), s => s.ID == gespeichert.ID);
        Assert.Equal(((TimeSpan?)null, (TimeSpan?)TimeSpan.FromDays(2)), (geaendert.Reaktionszeit, geaendert.AutomatischAbschliessen));

        status.Delete(geaendert);
        Assert.DoesNotContain(status.Load(), s => s.ID == gespeichert.ID);
        // Both an empty list and null return false.
        Assert.False(status.Save(new List<clTemplateTicketStatus>()));
        Assert.False(status.Save(null));
    }

    [Fact]
    public void Definitions_are_listed()
    {
        var name = Unique("Definition");
        int id = Insert("Insert Into Ticket_StatusDefinition (Bezeichnung) VALUES (@B)", ("@B", name));

        Assert.Equal(name, Assert.Single(new clTicketStatus().GetTicketStatusDefinitonen(), d => d.ID == id).Bezeichnung);
    }

    [Fact]
    public void A_ticket_gets_the_next_number_once()
    {
        // The numbering below assumes standard numbers.
        Assert.True(clTicketNummer.StandardNummern);
        int a = Insert("Insert Into ticket (Bezeichnung) VALUES ('Nummer')");
        int b = Insert("Insert Into ticket (Bezeichnung) VALUES ('Nummer')");

        var nummer = clTicketNummer.SetNextTicketNummer(a);

        // The next ticket gets the number plus one.
        Assert.Equal(int.Parse(nummer) + 1, int.Parse(clTicketNummer.SetNextTicketNummer(b)));
        // Asking again returns the stored number.
        Assert.Equal(nummer, clTicketNummer.SetNextTicketNummer(a));
        Assert.Equal(nummer, Scalar("Select TicketNr from ticket where ID=@ID", ("@ID", a)));
        // An unknown ticket id gives "0".
        Assert.Equal("0", clTicketNummer.SetNextTicketNummer(int.MaxValue));
    }
}
