using Services;

namespace TicketsystemAPI.Tests;

/// <summary>
/// The two database classes, built without a service provider (so without a logger).
/// </summary>
public class SqlTests
{
    [Fact]
    public async Task AFailedInsertUpdateOrDeleteWithoutALoggerIsReportedAsAFailure()
    {
        Models.Interfaces.ISQL[] databases = [new MYSQL(TestDatabase.ConnectionString, null), new MSSQL("Server=127.0.0.1,1;Connect Timeout=1;User ID=x;Password=x", null)];
        foreach (var database in databases)
        {
            Assert.Equal(-1, await database.Insert("insert into no_such_table (ID) values (1)", []));
            Assert.False(await database.UpdateOrDelete("update no_such_table set ID = 1", []));
        }
    }
}
