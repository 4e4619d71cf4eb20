/*
 * Tests the ky_db_data layer against a live MySQL database: note records from Note are inserted,
 * then counted, paged, listed, grouped, deleted and partitioned, and reference tables are read.
 * Most tests tag their rows with a machine number built from a tick-based suffix, then check
 * results through ky_db_data or through raw SQL via DbHelperMySQL. All tests share one database,
 * and some truncate ky_data. That only works because KyBllTests turns off parallel runs for the
 * whole assembly. The last test also runs the external indexer and polls the search-backed query
 * until it answers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using dorrelia.TortaTra.Framework.KYBLL;
using Xunit;
using static dorrelia.TortaTra.Framework.KYBLL.KYDataLayer1;

public class DatabaseTests
{
    /// <summary>
    /// Builds a note with fixed currency, version, user 0001, branch B01, node N01 and a zeroed
    /// 1536-byte image, so tests can filter on any of these; only serial, machine, time and value
    /// vary.
    /// </summary>
    public static SignTypeL2 Note(string sign, string machine, DateTime date, int value = 100)
    {
        return new SignTypeL2
        {
            Date = date, Sign = sign, Version = "2015", Currency = "CNY", Value = value, True = "真币", MachineType = "A类点钞机",
            MachineMac = machine, UserNum = "0001", NodeCode = "N01", BranchCode = "B01", ErrorCode = "0000", imageData = new byte[1536]
        };
    }

    /// <summary>
    /// Query bounds are this date through the same date plus " 23:59:59", which covers the whole
    /// day.
    /// </summary>
    static string Day(DateTime d) { return d.ToString("yyyy-MM-dd"); }

    /// <summary>
    /// Counts every ky_data row for one machine number, whatever its date, so inserts and deletes
    /// can be checked without a date range.
    /// </summary>
    static int Count(string machine)
    {
        return Convert.ToInt32(DBUtility.DbHelperMySQL.GetSingle("select count(*) from ky_data where kMachineNumber='" + machine + "'"));
    }

    [Fact]
    public void NotesAreStoredWithAndWithoutImages()
    {
        DateTime now = DateTime.Today.AddHours(9);
        // Ticks % 100000 gives a 0–99999 suffix, so a run usually doesn't count rows left by
        // earlier runs.
        string m = "STORE" + now.Ticks % 100000;
        // The test expects the plain and Old insert variants to store the image bytes, and the
        // WithNoImg variant to leave kImageSNo null.
        Assert.True(ky_db_data.InsertSignDataToDb(new[] { Note("AB12345678", m, now), Note("AB12345679", m, now) }));
        Assert.True(ky_db_data.InsertSignDataToDbOld(new[] { Note("AB12345680", m, now) }));
        Assert.True(ky_db_data.InsertSignDataToDbWithNoImg(new[] { Note("AB12345681", m, now) }));
        Assert.Equal(4, Count(m));
        // Ordering by kSign puts serial ...678 first and the no-image serial ...681 last, so row 0
        // carries the 1536 bytes and row 3 carries DBNull.
        DataTable images = DBUtility.DbHelperMySQL.Query("select kImageSNo from ky_data where kMachineNumber='" + m + "' order by kSign").Tables[0];
        Assert.Equal(1536, ((byte[])images.Rows[0][0]).Length);
        Assert.Equal(DBNull.Value, images.Rows[3][0]);
        // An empty batch is expected to return false rather than true.
        Assert.False(ky_db_data.InsertSignDataToDb(new SignTypeL2[0]));
    }

    [Fact]
    public void SerialsAreCountedAndPaged()
    {
        DateTime day = DateTime.Today.AddDays(-1);
        string m = "PAGE" + DateTime.Now.Ticks % 100000;
        var notes = new List<SignTypeL2>();
        for (int i = 0; i < 5; i++)
            notes.Add(Note("QZ0000000" + i, m, day.AddMinutes(i)));
        Assert.True(ky_db_data.InsertSignDataToDb(notes.ToArray()));
        string from = Day(day), to = Day(day) + " 23:59:59";
        // "QZ" is treated as a serial prefix, and the empty user, branch and node strings apply no
        // filter, so all five notes are counted.
        Assert.Equal(5, ky_db_data.QuerySignCnt("QZ", "", m, from, to, "", ""));
        Assert.Equal(3, ky_db_data.QuerySign("QZ", "", m, from, to, "", "", 1, 3).Rows.Count);
        // Page 2 with size 3 skips three rows and returns the last two, QZ00000003 and QZ00000004,
        // even with the user, branch and node filters that Note's values satisfy.
        DataTable page2 = ky_db_data.QuerySign("QZ", "0001", m, from, to, "B01", "N01", 2, 3);
        Assert.Equal(new[] { "QZ00000003", "QZ00000004" }, new[] { page2.Rows[0]["kSign"], page2.Rows[1]["kSign"] });
        Assert.Single(ky_db_data.QuerySign("QZ00000002", "", m, from, to, "", "", 1, 3).Rows);
        // Page 3 with size 3 starts at offset 6, past the five rows, so it returns no rows rather
        // than failing.
        Assert.Empty(ky_db_data.QuerySign("QZ", "", m, from, to, "", "", 3, 3).Rows);
    }

    [Fact]
    public void NotesAreListedByMachineAndDateAndForExport()
    {
        DateTime day = DateTime.Today.AddDays(-2);
        string m = "BYDATE" + DateTime.Now.Ticks % 100000;
        Assert.True(ky_db_data.InsertSignDataToDb(new[] { Note("CD00000001", m, day.AddHours(8)), Note("CD00000002", m, day.AddHours(9)) }));
        // Returns rows from every machine in the range, so the asserts below narrow them with
        // DataTable.Select; passing true reverses the time order.
        DataTable asc = ky_db_data.QuerySignByMachineAndDate(Day(day), Day(day) + " 23:59:59");
        DataTable desc = ky_db_data.QuerySignByMachineAndDate(Day(day), Day(day) + " 23:59:59", true);
        Assert.Equal("CD00000001", asc.Select("kMachineNumber='" + m + "'")[0]["kSign"]);
        // In descending order the 9:00 note comes before the 8:00 note.
        Assert.Equal("CD00000002", desc.Select("kMachineNumber='" + m + "'")[0]["kSign"]);
        Assert.Equal(2, ky_db_data.QueryKyDataByDate2WriteGH(Day(day), Day(day) + " 23:59:59").Select("kMachineNumber='" + m + "'").Length);
    }

    [Fact]
    public void StatisticsGroupByCurrencyBranchOutletAndMachine()
    {
        DateTime day = DateTime.Today.AddDays(-3);
        string m = "STAT" + DateTime.Now.Ticks % 100000;
        // Truncating first means the grouped totals below see only these three notes.
        ky_db_data.TruncateTable("ky_data");
        // Values 100, 50 and 100 give a total of 250 in two distinct values.
        Assert.True(ky_db_data.InsertSignDataToDb(new[] { Note("EF00000001", m, day.AddHours(8), 100), Note("EF00000002", m, day.AddHours(8), 50), Note("EF00000003", m, day.AddHours(8), 100) }));
        string from = Day(day), to = Day(day.AddDays(1));
        // Both statistics methods share one signature and are checked for models 0 to 3; the upper
        // bound is the next day's date, which covers the 8:00 notes.
        foreach (var statistics in new Func<string, string, bool, int, DataTable>[] { ky_db_data.Statistics, ky_db_data.StatisticsFSN })
            for (int model = 0; model < 4; model++)
            {
                DataTable byValue = statistics(from, to, true, model);
                // Grouping by value yields a row for 100 and a row for 50, whose fSum values add
                // to 250 for every model.
                Assert.Equal(2, byValue.Rows.Count);
                Assert.Equal(250m, Convert.ToDecimal(byValue.Compute("sum(fSum)", "")));
                // Without value grouping, the three notes from one machine, branch and node
                // collapse into a single row.
                Assert.Single(statistics(from, to, false, model).Rows);
            }
        // Model 3 without value grouping reports all three notes in fCount.
        Assert.Equal(3L, Convert.ToInt64(ky_db_data.StatisticsFSN(from, to, false, 3).Rows[0]["fCount"]));
    }

    [Fact]
    public void DataIsDeletedByRangeAndByDay()
    {
        DateTime day = DateTime.Today.AddDays(-4);
        string m = "DEL" + DateTime.Now.Ticks % 100000;
        // Notes fall on day, day + 1 and day + 2, so each delete call below can be seen removing
        // exactly one of them.
        Assert.True(ky_db_data.InsertSignDataToDb(new[] { Note("GH00000001", m, day.AddHours(8)), Note("GH00000002", m, day.AddDays(1).AddHours(8)), Note("GH00000003", m, day.AddDays(2).AddHours(8)) }));
        // A full-day range removes only the first note.
        Assert.True(ky_db_data.DeleteDataFromDB(Day(day) + " 00:00:00", Day(day) + " 23:59:59"));
        Assert.Equal(2, Count(m));
        // A by-day range with equal start and end removes that single day.
        Assert.True(ky_db_data.DeleteDataFromDbByDay(day.AddDays(1), day.AddDays(1)));
        Assert.Equal(1, Count(m));
        // A start after the end is expected to return false and delete nothing.
        Assert.False(ky_db_data.DeleteDataFromDbByDay(day.AddDays(2), day.AddDays(1)));
        Assert.Equal(1, Count(m));
        // For this range the partition-based delete is expected to report false.
        Assert.False(ky_db_data.DeleteDataFromDBWithPartition(Day(day), Day(day)));
        Assert.True(ky_db_data.TruncateTable("ky_data"));
        // Truncation empties ky_data entirely, so even rows from other machines are gone.
        Assert.Equal(0, Count(m));
    }

    [Fact]
    public void PartitionsAreAddedListedAndDropped()
    {
        // After Partition, the test expects the newest partition to be named for today plus five
        // days, as yyyyMMdd.
        ky_db_data.Partition();
        string last = ky_db_data.GetLastPartition();
        Assert.Equal(DateTime.Today.AddDays(5).ToString("yyyyMMdd"), last);
        DateTime next = DateTime.Today.AddDays(9);
        Assert.True(ky_db_data.AddPartition(next));
        Assert.Equal(next.ToString("yyyyMMdd"), ky_db_data.GetPartition());
        // Adding a partition for a day that already has one is expected to fail.
        Assert.False(ky_db_data.AddPartition(next));
        // DeletePartition takes the partition name, "p" followed by the yyyyMMdd day.
        Assert.True(ky_db_data.DeletePartition("p" + next.ToString("yyyyMMdd")));
        Assert.Equal(last, ky_db_data.GetLastPartition());
        // After PartitionAll(120), GetAllPartition lists the oldest partition first, and that
        // partition is at most 121 days before today.
        Assert.True(ky_db_data.PartitionAll(120));
        DataTable all = ky_db_data.GetAllPartition();
        Assert.Equal(ky_db_data.GetFirstPartition(), all.Rows[0][0]);
        Assert.True(DateTime.Today - DateTime.ParseExact(ky_db_data.GetFirstPartition(), "yyyyMMdd", null) <= TimeSpan.FromDays(121));
    }

    [Fact]
    public void UsersMachinesBranchesAndNodesAreRead()
    {
        // The tick suffix keeps user, node, machine and branch keys apart between runs.
        string n = (DateTime.Now.Ticks % 100000).ToString();
        // Two users with different privilege values let GetAllUser be checked as a filter on
        // privilege.
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_user(kUserNumber,kPassWord,kPrivilege,kUserName) values('U" + n + "','pw','普通用户','张三'),('A" + n + "','pw','系统管理员','admin')");
        // The node refers to its branch by branch name, and the machine below refers to the node.
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_node(kNodeNumber,kNodeName,kNodeCode,kBranchName) values('N" + n + "','网点','C" + n + "','支行" + n + "')");
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_machine(kMachineType,kMachineNumber,kIpAddress,kNodeNumber) values('A类点钞机','M" + n + "','127.0.0.1','N" + n + "')");
        Assert.True(ky_db_data.ConnecttingTest());
        Assert.Single(ky_db_data.GetUser("U" + n).Rows);
        Assert.Single(ky_db_data.GetAllUser("系统管理员").Tables[0].Select("kUserNumber='A" + n + "'"));
        Assert.Empty(ky_db_data.GetAllUser("普通用户").Tables[0].Select("kUserNumber='A" + n + "'"));
        // ExistMachineNumber returns a positive count for a known machine and 0 for an unknown
        // one.
        Assert.True(ky_db_data.ExistMachineNumber("M" + n) > 0);
        Assert.Equal(0, ky_db_data.ExistMachineNumber("none"));
        Assert.Equal("N" + n, ky_db_data.GetNodeNumberWithMachine("M" + n));
        Assert.Contains(ky_db_data.GetMachineNumIp().Select(), r => (string)r["kMachineNumber"] == "M" + n);
        // If the branch table lacks kBranchCode, UpdateTableBranch is expected to add it before
        // AddBranch writes a code.
        if (!ky_db_data.GetAllBranch().Columns.Contains("kBranchCode"))
            Assert.True(ky_db_data.UpdateTableBranch());
        Assert.True(ky_db_data.AddBranch("支行" + n, "B" + n, "code", "启用"));
        Assert.Equal("B" + n, ky_db_data.GetBranchNumber("支行" + n));
        // Both lookups follow node to branch name to branch number.
        Assert.Equal("B" + n, ky_db_data.GetBranchAndNodeNumber("N" + n));
        Assert.Equal("B" + n, ky_db_data.GetBranchNumberWithNodeNumber("N" + n));
        // The branch's kId is the key that UpdateBranch and GetBranch use.
        int kid = (int)ky_db_data.ExistBranchNumber("B" + n).Rows[0]["kId"];
        Assert.True(ky_db_data.UpdateBranch(kid, "支行" + n, "B" + n, "code2", "停用"));
        Assert.Equal("code2", ky_db_data.GetBranch(kid).Rows[0]["kBranchCode"]);
        // GetMachineData is expected to expose the branch number reached through machine, node and
        // branch.
        Assert.Equal("B" + n, ky_db_data.GetMachineData("M" + n).Rows[0]["kBranchNumber"]);
        Assert.Equal("网点", ky_db_data.GetNodeName("N" + n));
    }

    [Fact]
    public void UnknownOutletHasNoBranch()
    {
        // For an unknown outlet, two lookups return "" while GetBranchAndNodeNumber throws, so
        // callers must handle each differently.
        Assert.Equal("", ky_db_data.GetBranchNumberWithNodeNumber("no-such-outlet"));
        Assert.ThrowsAny<Exception>(() => ky_db_data.GetBranchAndNodeNumber("no-such-outlet"));
        Assert.Equal("", ky_db_data.GetNodeName("no-such-outlet"));
    }

    [Fact]
    public void FailingStatementRollsBackTheTransaction()
    {
        string n = "ROLLBACK" + DateTime.Now.Ticks % 100000;
        // The second statement fails, so ExecuteSqlTran returns -1 and the first insert is rolled
        // back.
        int rows = DBUtility.DbHelperMySQL.ExecuteSqlTran(new List<string> { "insert into ky_user(kUserNumber) values('" + n + "')", "insert into no_such_table values(1)" });
        Assert.Equal(-1, rows);
        Assert.Empty(ky_db_data.ExistUserNumber(n).Rows);
        // GetSingle returns null when the query finds no row.
        Assert.Null(DBUtility.DbHelperMySQL.GetSingle("select kUserNumber from ky_user where kUserNumber='" + n + "'"));
    }

    [Fact]
    public void VersionTableIsCreated()
    {
        // Creating the version table is expected to seed kVersion with "V1.0".
        Assert.True(ky_db_data.CreateDbVerTable());
        Assert.True(ky_db_data.TableIsExist("ky_dbversion"));
        Assert.Equal("V1.0", DBUtility.DbHelperMySQL.GetSingle("select kVersion from ky_dbversion"));
        // AddFuncition is expected to report false for this script name.
        Assert.False(ky_db_data.AddFuncition("unused.sql"));
    }

    [Fact]
    public void SphinxFindsAStoredSerial()
    {
        DateTime day = DateTime.Today.AddDays(-1);
        // The serial is "SX" plus eight digits from the clock, so a search hit belongs to this
        // run.
        string sign = "SX" + (DateTime.Now.Ticks % 100000000).ToString("D8");
        Assert.True(ky_db_data.InsertSignDataToDb(new[] { Note(sign, "SPHINX01", day.AddHours(10)) }));
        string many = "SPHINXP" + sign.Substring(2);
        // A second machine gets 1005 notes, SP00000000..SP00001004, for the paging check below.
        Assert.True(ky_db_data.InsertSignDataToDb(Enumerable.Range(0, 1005).Select(i => Note("SP" + i.ToString("D8"), many, day.AddHours(11))).ToArray()));
        // The external indexer rebuilds and rotates all indexes; the test waits for it to exit
        // before searching.
        Process.Start(new ProcessStartInfo("indexer", "--all --rotate --quiet") { UseShellExecute = false }).WaitForExit();
        DataTable found = null;
        int total = 0, match = 0;
        // Polls up to 40 times, 250 ms apart (about 10 s), because the rotated index may not
        // answer at once.
        for (int i = 0; i < 40 && (found == null || found.Rows.Count == 0); i++)
        {
            Thread.Sleep(250);
            // Only six characters from the middle of the serial are searched, so a partial serial
            // must match.
            found = ky_db_data.QuerySignSphinx(sign.Substring(2, 6), "", "SPHINX01", Day(day), Day(day) + " 23:59:59", "", "", 1, 10, out total, out match);
        }
        Assert.Equal(sign, found.Rows[0]["kSign"]);
        Assert.Equal(1, match);
        // Page 51 with size 20 starts at offset 1000, leaving 5 rows that end in SP00001004, while
        // match still counts all 1005 hits.
        found = ky_db_data.QuerySignSphinx("", "", many, Day(day), Day(day) + " 23:59:59", "", "", 51, 20, out total, out match);
        Assert.Equal(("SP00001004", 5, 1005), (found.Rows[4]["kSign"], found.Rows.Count, match));
        // A range four to five days before the notes returns no rows.
        Assert.Empty(ky_db_data.QuerySignSphinx(sign, "", "", Day(day.AddDays(-5)), Day(day.AddDays(-4)), "", "", 1, 10, out total, out match).Rows);
    }
}
