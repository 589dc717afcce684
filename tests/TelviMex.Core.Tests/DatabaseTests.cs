using System.Data;
using TelviMex.Basic;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class DatabaseTests
{
    private static int[] Zahlen(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Zahl"])).ToArray();

    [Fact]
    public void A_select_after_a_line_break_returns_its_rows()
    {
        // A leading line break and spaces must not keep the statement from being run as a query.
        Assert.Equal(new[] { 5 }, Zahlen(db.Ticket.SQLausführen("\r\n    Select 5 as Zahl", false)));
    }

    [Fact]
    public void A_select_with_uppercase_TOP_returns_that_many_rows()
    {
        // Upper-case TOP 2 must still limit the sorted result to 1 and 2.
        Assert.Equal(new[] { 1, 2 }, Zahlen(db.Ticket.SQLausführen("SELECT TOP 2 Zahl FROM (Select 1 as Zahl union Select 2 union Select 3) z ORDER BY Zahl", false)));
    }

    [Fact]
    public void Rtf_fields_are_inserted()
    {
        var text = Unique("Rtf");

        // Column names and values are parallel arrays.
        db.Ticket.insert_rtf("TicketTexteHTML", "", new[] { "PlainText" }, new object[] { text });

        Assert.Equal(1L, Scalar("Select Count(*) from TicketTexteHTML where PlainText=@P", ("@P", text)));
    }

    [Fact]
    public void Without_settings_for_the_manager_database_there_is_none()
    {
        var anbindung = PublicSettings.Instance.SQLAnbindung;
        try
        {
            // The setting is shared, so it is restored and the connections reset in finally. Later
            // tests then get the manager database back.
            PublicSettings.Instance.SQLAnbindung = null;
            db.Reset();
            Assert.Null(db.Fremd);
        }
        finally
        {
            PublicSettings.Instance.SQLAnbindung = anbindung;
            db.Reset();
        }
    }
}
