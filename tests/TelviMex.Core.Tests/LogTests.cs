using System.Globalization;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class LogTests
{
    [Fact]
    public void An_entry_is_logged_when_the_culture_writes_dates_with_slashes()
    {
        string text = Unique("Eintrag");
        var kultur = CultureInfo.CurrentCulture;
        // Invariant culture writes dates with slashes. The entry must still reach a *_Ticket.log
        // file under Log.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            SYRINEXLog.Write(text, this, false);
        }
        finally
        {
            CultureInfo.CurrentCulture = kultur;
        }

        Assert.Contains(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Log"), "*_Ticket.log"), f => File.ReadAllText(f).Contains(text));
    }
}
