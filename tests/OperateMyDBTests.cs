using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Remember_v;
using SqlServerStandIn;
using Xunit;

/// <summary>
/// The program's own OperateMyDB and connection string against the SQL Server stand-in. All tests
/// need port 1433, so they stay in this one class and run one after another, each with a new,
/// empty table.
/// </summary>
public class OperateMyDBTests : IDisposable
{
    readonly Server server = new Server();

    public void Dispose()
    {
        server.Dispose();
        // Pooled connections still point at sockets that the disposed server closed, so clearing
        // the pools lets the next test's new server get fresh connections.
        SqlConnection.ClearAllPools();
    }

    static DataRow[] Rows() => OperateMyDB.GetData.Select();

    static (string, DateTime) Note(DataRow row) => ((string)row["TextRemm"], (DateTime)row["DateITime"]);

    [Fact]
    public void Add_StoresNotesThatComeBackWithTextAndTime()
    {
        Assert.Equal(0, OperateMyDB.CountRow);
        var first = new DateTime(2027, 1, 2, 3, 4, 5);
        // Both times are whole seconds, which datetime's 1/300 s steps hold exactly. For example,
        // 59 s becomes 17700 steps and then exactly 59 s again, so Equal can compare them with
        // what comes back.
        var second = new DateTime(2027, 12, 31, 23, 59, 59);

        Assert.True(OperateMyDB.InsertRow("Buy bread", first));
        Assert.True(OperateMyDB.InsertRow("Позвонить маме", second));

        Assert.Equal(2, OperateMyDB.CountRow);
        var rows = Rows();
        Assert.Equal(("Buy bread", first), Note(rows[0]));
        Assert.Equal(("Позвонить маме", second), Note(rows[1]));
    }

    [Fact]
    public void Save_UpdatesOnlyTheRowWithThatNumber()
    {
        OperateMyDB.InsertRow("first", new DateTime(2027, 1, 1, 8, 0, 0));
        OperateMyDB.InsertRow("second", new DateTime(2027, 1, 2, 8, 0, 0));
        var changed = new DateTime(2027, 3, 4, 17, 30, 15);

        Assert.True(OperateMyDB.UpdateRow((int)Rows()[1]["NumberID"], "second, later", changed));

        var rows = Rows();
        Assert.Equal(("first", new DateTime(2027, 1, 1, 8, 0, 0)), Note(rows[0]));
        Assert.Equal(("second, later", changed), Note(rows[1]));
    }

    [Fact]
    public void CleanUp_DeletesOnlyTheRowWithThatNumber()
    {
        OperateMyDB.InsertRow("past", new DateTime(2020, 1, 1, 8, 0, 0));
        OperateMyDB.InsertRow("future", new DateTime(2030, 1, 1, 8, 0, 0));

        Assert.True(OperateMyDB.DeleteRowNumber((int)Rows()[0]["NumberID"]));

        var rows = Rows();
        Assert.Equal("future", Assert.Single(rows)["TextRemm"]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DueNote_IsReturnedAndDeletedBesideANoteNotDue(bool dueFirst)
    {
        var now = StartOfRoomySecond();
        if (dueFirst) OperateMyDB.InsertRow("due now", now);
        OperateMyDB.InsertRow("later", now.AddHours(1));
        if (!dueFirst) OperateMyDB.InsertRow("due now", now);

        Assert.Equal("due now", OperateMyDB.ReadandPlay);
        Assert.Equal("later", Assert.Single(Rows())["TextRemm"]);

        Assert.Equal(string.Empty, OperateMyDB.ReadandPlay);
        Assert.Single(Rows());
    }

    [Fact]
    public void DueNote_InASecondThatGotNoTick_IsReturnedAtTheNextTick()
    {
        var now = StartOfRoomySecond();
        Assert.Equal(string.Empty, OperateMyDB.ReadandPlay);
        OperateMyDB.InsertRow("due in the skipped second", now.AddSeconds(1));

        // Sleeps until 2.2 s past the aligned second, so no ReadandPlay call happens during the
        // note's own second (now+1). The call at now+2.2 s must still pick up the missed note.
        Thread.Sleep(now.AddSeconds(2.2) - DateTime.Now);

        Assert.Equal("due in the skipped second", OperateMyDB.ReadandPlay);
        Assert.Empty(Rows());
    }

    [Fact]
    public void NoServer_CallsFailWithoutThrowing()
    {
        server.Dispose();
        SqlConnection.ClearAllPools();

        Assert.False(OperateMyDB.InsertRow("lost", DateTime.Now));
        Assert.Equal(-1, OperateMyDB.CountRow);
        Assert.Equal(0, OperateMyDB.GetData.Rows.Count);
    }

    /// <summary>
    /// ReadandPlay matches a note to the whole second, so the test waits for a new second to begin
    /// (with a connection already open) and returns that second.
    /// </summary>
    static DateTime StartOfRoomySecond()
    {
        // Opens a connection first, so connection setup does not eat into the second that follows.
        _ = OperateMyDB.CountRow;
        // Sleeps out the rest of the current second. At .250 s it sleeps 750 ms and wakes just
        // after the next second begins.
        Thread.Sleep(1000 - DateTime.Now.Millisecond);
        var now = DateTime.Now;
        // Drops the sub-second ticks, so 10:00:05.0123 becomes 10:00:05.0000.
        return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
    }
}
