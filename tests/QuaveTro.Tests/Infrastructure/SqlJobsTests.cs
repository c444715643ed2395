using System.IO;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Queen;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>The engine's database jobs against a database made from the template.</summary>
    public class SqlJobsTests
    {
        private const string Id = "1900000000000000001", Id2 = "1900000000000000002";

        public SqlJobsTests() => EngineDb.Reset();

        [Fact]
        public void CommandPoll_QueuesEachPendingServerCommandOnce()
        {
            // As GetFromServer writes them: serverorui and isFinish come from the defaults.
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId) VALUES ('204', @p0, 's', 'r')", Id + "-a.mp4");
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId, serverorui) VALUES ('505', 'x', '', '', 'UI')");
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId, isFinish) VALUES ('503', '', '', '', 'YES')");

            Assert.True(SqlJobs.sqlwork("", "GetCommandsnow"));
            Assert.True(SqlJobs.sqlwork("", "GetCommandsnow"));

            var command = GlobalQueue1.Dequeue();
            Assert.Equal((1, "204", Id + "-a.mp4", "s", "r"), (command.id, command.Code, command.msg, command.sendId, command.receiveId));
            Assert.Null(GlobalQueue1.Dequeue());
            Assert.False(SqlJobs.sqlwork("", "getcommandsnow"));
        }

        [Theory]
        [InlineData(null, -1, false, 0L, "NO", "NO")]   // no row: download from 0, row inserted
        [InlineData("YES", -1, false, 0L, "NO", "NO")]  // marked done but the file is gone: download again, row reset
        [InlineData("NO", 5, false, 5L, "NO", "NO")]    // partly downloaded: resume from the local size
        [InlineData("YES", 5, true, null, "YES", "YES")] // done and on disk: ready
        public void FileDownload_ReadyOrQueued(string finished, int bytesOnDisk, bool ready, long? resumeFrom, string isexist, string isDownFinsh)
        {
            if (finished != null)
                EngineDb.Exec("INSERT INTO Filedownload (downid, filename, isexist, isDownFinsh) VALUES (@p0, 'a.mp4', 'NO', @p1)", Id, finished);
            if (bytesOnDisk >= 0) File.WriteAllBytes(Path.Combine(ComputerWorks.folderPath, "a.mp4"), new byte[bytesOnDisk]);

            Assert.Equal(ready, SqlJobs.Getdownfileisexist(Id));
            Assert.Equal(ready, SqlJobs.Getdownfileisexist(Id));
            EngineDb.RunSqlQueue();

            var download = GlobalQueue4.Dequeue();
            Assert.Equal(resumeFrom, download?.fileSizeStart);
            if (download != null) Assert.Equal(Id, download.FileUpDownID);
            Assert.Null(GlobalQueue4.Dequeue()); // the second check queues no second download
            Assert.Equal(isexist, EngineDb.Scalar("SELECT isexist FROM Filedownload WHERE downid = @p0", Id));
            Assert.Equal(isDownFinsh, EngineDb.Scalar("SELECT isDownFinsh FROM Filedownload WHERE downid = @p0", Id));
        }

        [Fact]
        public void StartupPlans_AreHandedToTheUiWhenTheirFilesAreReady()
        {
            EngineDb.ReadyFile(Id, "a.png");
            EngineDb.ReadyFile(Id2, "b.png");
            const string insert = "INSERT INTO StartupEquipCommandPlanList (planId, commandType, needDownFileIds) VALUES (@p0, @p1, @p2)";
            EngineDb.Exec(insert, "start-app", 21, "");
            EngineDb.Exec(insert, "files-ready", 12, Id + "," + Id2);
            EngineDb.Exec(insert, "file-missing", 12, Id + ",1900000000000000003");
            EngineDb.Exec(insert, "no-files", 12, "");

            Assert.True(SqlJobs.sqlwork("", "CheckStartupEquipPlanFileDownStatus"));

            Assert.Equal("start-app YES UI|files-ready YES UI|file-missing NO SERVER|no-files NO SERVER",
                EngineDb.Scalar("SELECT group_concat(plan, '|') FROM (SELECT planId || ' ' || isReady || ' ' || serverOrUi AS plan " +
                               "FROM StartupEquipCommandPlanList ORDER BY idPrimary)"));
            Assert.Equal("1900000000000000003", GlobalQueue4.Dequeue()?.FileUpDownID); // the missing file is fetched
        }

        [Theory]
        [InlineData("TryInsertOrUpdate",
            "SELECT COUNT(*) FROM SysConfigAdvanced WHERE modeName='autoMode' AND orgId='9'" +
            "#INSERT INTO SysConfigAdvanced (modeName, orgId, loopCron) VALUES ('autoMode', '9', '{0}')" +
            "#UPDATE SysConfigAdvanced SET loopCron = '{0}' WHERE modeName='autoMode' AND orgId='9'",
            "SELECT group_concat(loopCron) FROM SysConfigAdvanced")]
        [InlineData("IFInSertOrUpdataEquipmentCard",
            "SELECT COUNT(*) FROM PCUptimeCard#INSERT INTO PCUptimeCard (equipmentId,isBind) VALUES (42,'{0}')#UPDATE PCUptimeCard set isBind='{0}'",
            "SELECT group_concat(isBind) FROM PCUptimeCard")]
        [InlineData("IFInSertOrUpdataEquipmentCardSchoolName",
            "SELECT schoolName FROM PCUptimeCard LIMIT 1;#INSERT INTO PCUptimeCard (schoolName) VALUES ('{0}') #UPDATE PCUptimeCard set schoolName='{0}'",
            "SELECT group_concat(schoolName) FROM PCUptimeCard")]
        [InlineData("IFInSertUpdataNetData",
            "SELECT COUNT(*) FROM PcWorkTime WHERE Date = '2025-03-01'#INSERT INTO PcWorkTime (WorkTimes, NoWorkTimes,Date) VALUES ({0}, 0,'2025-03-01')" +
            "#update PcWorkTime set WorkTimes = {0},NoWorkTimes=0 where Date ='2025-03-01';",
            "SELECT group_concat(WorkTimes) FROM PcWorkTime")]
        public void InsertOrUpdate_InsertsOnceThenUpdates(string job, string pack, string read)
        {
            Assert.True(SqlJobs.sqlwork(string.Format(pack, 1), job));
            Assert.Equal("1", EngineDb.Scalar(read)?.ToString());
            Assert.True(SqlJobs.sqlwork(string.Format(pack, 2), job));
            Assert.Equal("2", EngineDb.Scalar(read)?.ToString());
        }
    }
}
