using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Utils;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    /// <summary>Server commands as the engine runs them: polled into GlobalQueue1, run by DoCommand, its SQL through GlobalQueue2.</summary>
    public class ComputerWorksTests
    {
        private const string Id = "1900000000000000001", Id2 = "1900000000000000002";

        public ComputerWorksTests() => EngineDb.Reset();

        /// <summary>Writes the command row (after a row of another command), runs the poll and DoCommand on what it queued; returns the row's state.</summary>
        private static string Run(string code, string msg, out MyQueueLink1 command)
        {
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId, isFinish) VALUES ('202', '', '', '', 'YES')");
            EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId) VALUES (@p0, @p1, '', '')", code, msg);
            Assert.True(SqlJobs.sqlwork("", "GetCommandsnow"));
            command = GlobalQueue1.Dequeue();
            Assert.Equal(code, command.Code);
            ComputerWorks.DoCommand(command);
            EngineDb.RunSqlQueue();
            return (string)EngineDb.Scalar("SELECT serverorui || ' ' || isFinish FROM DownCommands WHERE id = 2");
        }

        [Theory]
        [InlineData("204", Id + "-课件.mp4", true)]
        [InlineData("211", Id + "-视频", true)]
        [InlineData("212", Id + "-音频", true)]
        [InlineData("213", Id + "-图片", true)]
        [InlineData("213", Id + "," + Id2 + "-多图", true)]
        [InlineData("215", Id + "/1/5/0/2025-01-01", true)]
        [InlineData("215", Id + "," + Id2 + "/1/5/0/2025-01-01", true)]
        [InlineData("218", "时事新闻", true)]
        [InlineData("219", Id + "-新闻视频", true)]
        [InlineData("223", Id + "-课间文化", true)]
        [InlineData("223", Id + "," + Id2 + "-课间文化", true)]
        [InlineData("204", Id + "-课件.mp4", false)]
        [InlineData("213", Id + "," + Id2 + "-多图", false)]
        [InlineData("215", Id + "," + Id2 + "/1/5/0/2025-01-01", false)]
        public void FileCommand_IsHandedToTheUi_OnceItsFilesAreReady(string code, string msg, bool filesReady)
        {
            if (filesReady)
            {
                EngineDb.ReadyFile(Id, "a.mp4");
                EngineDb.ReadyFile(Id2, "b.png");
            }

            string row = Run(code, msg, out var command);

            Assert.Equal(filesReady ? "UI NO" : "SERVER NO", row);
            // Not ready: the command waits in GlobalQueue1 while its download is queued.
            Assert.Same(filesReady ? null : command, GlobalQueue1.Dequeue());
            Assert.Equal(filesReady ? null : Id, GlobalQueue4.Dequeue()?.FileUpDownID);
        }

        [Theory]
        [InlineData("204")]
        [InlineData("210")]
        [InlineData("211")]
        [InlineData("212")]
        [InlineData("213")]
        [InlineData("215")]
        [InlineData("219")]
        [InlineData("223")]
        public void MalformedMessage_FinishesItsOwnRow(string code)
        {
            Assert.Equal("SERVER YES", Run(code, "bad message", out _));
            Assert.Null(GlobalQueue1.Dequeue());
        }

        [Fact]
        public void Code503_FinishesItsRow_AndRefetchesTheConfiguration()
        {
            CheckCron.commandPlanListModels.Add(new CommandPlanListModel { id = "old plan" });

            Assert.Equal("SERVER YES", Run("503", "", out _));

            Assert.Empty(CheckCron.commandPlanListModels);
            Assert.Equal("GetEquipmentConfigurationInformationVORes", GlobalQueue3.Dequeue()?.webnumber);
        }

        [Fact]
        public void Code209_FinishesItsRow_AndClearsTheLockFlag()
        {
            Assert.True(LockConfigManager.SetLocked(true));

            Assert.Equal("SERVER YES", Run("209", "", out _));

            Assert.False(LockConfigManager.IsLocked());
        }
    }
}
