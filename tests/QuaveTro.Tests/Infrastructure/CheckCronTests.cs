using System;
using System.Threading;
using WelriVan.Infrastructure.Services;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    public class CheckCronTests
    {
        public CheckCronTests() => EngineDb.Reset();

        [Fact]
        public void DueCommandPlans_BecomeUiCommands()
        {
            CheckCron.commandPlanListModels.Clear();
            CheckCron.DoCron(); // the window to check starts now
            string inWindow = DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");
            string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            const string insert = "INSERT INTO EquipmentCommandPlanList (id, planStatus, commandType, enforce, loopType, loopCron, taskTime, " +
                                  "orgId, msgContent, msgPlayModel, msgPlayTimes, fileIds, serverorui, createUserId) " +
                                  "VALUES (@p0, @p1, @p2, '0', '1', @p3, @p4, '9', '', '', '', '', @p5, 1)";
            EngineDb.Exec(insert, "every-second", "1", "12", "* * * * * ?&100", "", "UI");
            EngineDb.Exec(insert, "new-year|every-second", "1", "12", "0 0 0 1 1 ?|* * * * * ?&100", "", "UI");
            EngineDb.Exec(insert, "task-now", "1", "6", "", inWindow + "&200", "UI");
            EngineDb.Exec(insert, "task-yesterday", "1", "6", "", yesterday, "UI");
            EngineDb.Exec(insert, "bad-cron", "1", "6", "every day", "", "UI");
            EngineDb.Exec(insert, "disabled", "0", "6", "* * * * * ?", "", "UI");
            EngineDb.Exec(insert, "server-side", "1", "9", "* * * * * ?", "", "SERVER");
            Assert.True(SqlJobs.sqlwork("", "GetCommandPlanList"));
            Thread.Sleep(2100);

            CheckCron.DoCron();

            Assert.Equal("12 every-second|12 new-year|every-second|6 task-now",
                EngineDb.Scalar("SELECT group_concat(command, '|') FROM (SELECT code || ' ' || msg AS command FROM DownCommands " +
                                "WHERE serverorui = 'UI' AND isFinish = 'NO' ORDER BY id)"));
        }
    }
}
