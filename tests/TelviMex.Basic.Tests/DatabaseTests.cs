using System.Data;
using System.Globalization;
using TelviMex.Basic.Daten;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Basic.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task A_select_on_a_column_whose_name_holds_top_runs_as_written()
    {
        // Lieferstop contains "top"; the third query holds a real top 1.
        int adresse = Insert("Insert Into adressen (Suchbegriff,Lieferstop) VALUES (@S,1)", ("@S", Unique("ADR")));

        var lieferstop = db.Ticket.Select($"Select Lieferstop from adressen where ID={adresse}");
        var gefiltert = await db.Ticket.SelectAsync($"Select ID from adressen where ID={adresse} and Lieferstop=1");
        var erste = db.Ticket.Select($"Select top 1 ID from adressen where ID>={adresse} order by ID");

        Assert.Equal(1, Convert.ToInt32(Assert.Single(lieferstop.Rows.Cast<DataRow>())[0]));
        Assert.Equal(adresse, Convert.ToInt32(Assert.Single(gefiltert.Rows.Cast<DataRow>())[0]));
        Assert.Equal(adresse, Convert.ToInt32(Assert.Single(erste.Rows.Cast<DataRow>())[0]));
    }

    [Fact]
    public async Task A_database_error_is_logged_when_the_culture_writes_dates_with_slashes()
    {
        string spalte = Unique("Spalte");
        var kultur = CultureInfo.CurrentCulture;
        // Invariant culture writes dates as MM/dd/yyyy; restored after for other tests.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // The column does not exist; Select must not throw here, and the unique name
            // identifies the log entry.
            db.Ticket.Select($"Select {spalte} from ticket");
        }
        finally
        {
            CultureInfo.CurrentCulture = kultur;
        }

        string ordner = Path.Combine(AppContext.BaseDirectory, "Log");
        bool Geschrieben()
        {
            try
            {
                return Directory.Exists(ordner) && Directory.GetFiles(ordner, "*_Ticket.log").Any(f => File.ReadAllText(f).Contains(spalte));
            }
            catch (IOException)
            {
                return false;
            }
        }
        // The log may be written later: wait up to 50 × 100 ms = 5 s.
        for (int i = 0; i < 50 && !Geschrieben(); i++)
            await Task.Delay(100);
        Assert.True(Geschrieben());
    }
}
