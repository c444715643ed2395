using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using Xunit;

namespace QuaveTro.Tests.UiInfrastructure
{
    /// <summary>The UI-side jobs of 004 over the database made from the template.</summary>
    public class UiJobsTests
    {
        public UiJobsTests() => EngineDb.Reset();

        [Fact]
        public void IsLive_TakesIpcRepliesAndTheCachedRow()
        {
            EngineDb.Exec("INSERT INTO DeviceActivation (id, orgCode, equipmentId, status, isLive, orgId, orgIdArr, equipmentName, mac1) VALUES (1, 'ORG1', '42', 3, 1, '7', '1,7', '三年级一班', 'AA-BB')");
            IsLive.LoadCacheFromDb();
            Assert.Equal((true, "3", "42", "ORG1", "7", "1,7", "三年级一班", "AA-BB"),
                (IsLive.islive, IsLive.status, IsLive.equipmentId, IsLive.orgCode, IsLive.orgId, IsLive.orgIdArr, IsLive.equipmentName, IsLive.mac1));

            // Blank identity values from the engine do not overwrite the cache.
            IsLive.UpdateFromIpc(JObject.Parse("{Status:'0', IsLive:false, EquipmentId:'', OrgCode:'ORG2', EquipmentName:' ', Mac1:''}"));
            Assert.Equal((false, "0", "42", "ORG2", "三年级一班", "AA-BB"),
                (IsLive.islive, IsLive.status, IsLive.equipmentId, IsLive.orgCode, IsLive.equipmentName, IsLive.mac1));
        }

        [Fact]
        public void CommandPoll_ReadsOnlyUnfinishedUiRows()
        {
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId) VALUES ('204', 'server', 's', 'r')");
            Assert.False(SQLUIJobs.GetCommandsnow());
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId, serverorui) VALUES ('505', 'ui', 's2', 'r2', 'UI')");

            Assert.True(SQLUIJobs.GetCommandsnow());
            var c = SQLUIJobs.myQueueLink1;
            Assert.Equal((2, "505", "ui", "s2", "r2"), (c.id, c.Code, c.msg, c.sendId, c.receiveId));
            EngineDb.Exec("UPDATE DownCommands SET isFinish = 'YES' WHERE id = 2");
            Assert.False(SQLUIJobs.GetCommandsnow());
        }

        [Fact]
        public void SingleRowTables_AreUpdatedOnAFreshDatabase()
        {
            Assert.Equal("", SQLUIJobs.GetIceDiskName());
            Assert.True(SQLUIJobs.InsertIceDiskName("C;D;"));
            Assert.Equal(("C;D;", 0L), (SQLUIJobs.GetIceDiskName(), (long)EngineDb.Scalar("SELECT IsUpIceMsg FROM IceMsg")));

            Assert.Equal(("888888", "888888"), (SQLiteHelper.GetFirstColumnData(), SQLUIJobs.GetManagerExitPassword()));
            Assert.True(SQLUIJobs.UpdateSystemPassword("icePassword", "135790"));
            Assert.True(SQLUIJobs.UpdateSystemPassword("managerExitPassword", "246801"));
            Assert.False(SQLUIJobs.UpdateSystemPassword("updateTime", "x"));
            Assert.Equal(("135790", "246801"), (SQLiteHelper.GetFirstColumnData(), SQLUIJobs.GetManagerExitPassword()));
        }

        [Fact]
        public void RecycleRecords_StoreEverySizeAndReachTheEngine()
        {
            Assert.False(SQLUIJobs.GetRecycleAndInsert());
            Assert.True(SQLUIJobs.insertRecycleOne());
            Assert.True(SQLUIJobs.GetRecycleAndInsert());
            Assert.False(SqlJobs.isNeedPostDiskSize()); // seeded as uploaded

            Assert.True(SQLUIJobs.insertRecycle(new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }));
            var stored = new List<double>();
            for (int i = 1; i <= 12; i++) stored.Add(Convert.ToDouble(EngineDb.Scalar($"SELECT type{i}Size FROM RecycleTypes WHERE Recycleid = 1")));
            Assert.Equal(new double[] { 4, 1, 2, 3, 0, 7, 10, 8, 11, 5, 6, 9 }, stored);
            Assert.True(SqlJobs.isNeedPostDiskSize());
            Assert.Equal(new[] { "4", "1", "2", "3", "0", "7", "10", "8", "11" }, SqlJobs.NeedPostDiskSize(true));

            Assert.True(SQLUIJobs.InsertRecycleLog("清理完成", "L1", "3", "U9"));
            Assert.Equal(new[] { "3", "L1" }, SqlJobs.SendRecycleStatu());
            Assert.Equal("U9", GlobalStatics.sendId);
        }

        [Fact]
        public async Task StartupPlans_RunTheReadyPlanInItsWindowAndFinishAll()
        {
            string now = DateTime.Now.AddSeconds(-5).ToString("yyyy-MM-dd HH:mm:ss"), past = DateTime.Now.AddHours(-3).ToString("yyyy-MM-dd HH:mm:ss");
            const string insert = "INSERT INTO StartupEquipCommandPlanList (planId, planName, planStatus, commandType, taskTime, isReady, serverOrUi) VALUES (@p0, 'n', '1', 4, @p1, @p2, 'UI')";
            EngineDb.Exec(insert, "P1", now + "&F1,F2&600", "YES");
            EngineDb.Exec(insert, "P2", past + "&F3&600", "YES");
            var handed = new TaskCompletionSource<CommandPlanListModel>();
            try
            {
                StartupSingleFetchEquipPlanService.Instance.StatTask(plan => { handed.TrySetResult(plan); return Task.CompletedTask; });
                Assert.Same(handed.Task, await Task.WhenAny(handed.Task, Task.Delay(10000)));
                var model = await handed.Task;
                Assert.Equal(("P1", "4", "F1,F2-600"), (model.id, model.commandType, model.msgContent));
                EngineDb.Until(SQLUIJobs.AreAllStartupPlansFinished, 5);
                Assert.Equal(0L, EngineDb.Scalar("SELECT COUNT(*) FROM StartupEquipCommandPlanList WHERE isFinish = 'NO'"));
                await Task.Delay(300); // the loop then stops itself
            }
            finally
            {
                StartupSingleFetchEquipPlanService.Instance.StopTask();
            }
        }

        [Fact]
        public void TimeRangeEvaluator_ChecksEachSegment()
        {
            DateTime start = DateTime.Now.AddSeconds(-30);
            Assert.True(TimeRangeEvaluator.IsWithinAnyTimeRange($"{start.AddHours(-3):yyyy-MM-dd HH:mm:ss}&600|{start:yyyy-MM-dd HH:mm:ss}&120", 4));
            Assert.False(TimeRangeEvaluator.IsWithinAnyTimeRange($"{start:yyyy-MM-dd HH:mm:ss}&10", 4));
            Assert.False(TimeRangeEvaluator.IsWithinAnyTimeRange($"{start:yyyy-MM-dd HH:mm:ss}&F1&120", 4)); // the plans' 3-part form
            string cron = $"{start.Second} {start.Minute} {start.Hour} * * ?&120";
            Assert.False(TimeRangeEvaluator.IsWithinAnyTimeRange(cron, 5));
            Assert.True(TimeRangeEvaluator.IsWithinAnyTimeRange(cron, 2));
            // A weekly plan whose window runs on past midnight.
            Assert.True(TimeRangeEvaluator.IsWithinAnyTimeRange($"{start.Second} {start.Minute} {start.Hour} ? * {(int)start.DayOfWeek}&{(int)(start.Date.AddDays(1) - start).TotalSeconds + 60}", 2));
        }

        [Fact]
        public void ScanList_IsReadFromFilesTxt()
        {
            const string file = @"C:\MG\PCJK\UI\Data\files.txt";
            Environment.SetEnvironmentVariable("QT_SCAN_ROOT", @"D:\Data");
            File.WriteAllText(file, "1，快速，日志文件，%QT_SCAN_ROOT%\\Logs\\*.log\n\n2，深度，缓存，$QT_SCAN_ROOT\\Cache\n3，深度，多余字段，%QT_SCAN_ROOT%\\x，y\n");
            try
            {
                GetFilepath.allfilePaths.Clear();
                var paths = new GetFilepath().GetFilespath();
                Assert.Equal(new[] { ("1", "快速", "日志文件", @"D:\Data\Logs\*.log", "*.log"), ("2", "深度", "缓存", @"D:\Data\Cache", "Cache") },
                    paths.ConvertAll(p => (p.Id, p.CheckType, p.Type, p.Name, p.Match)));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
