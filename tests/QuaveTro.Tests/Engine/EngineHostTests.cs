using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Service;
using Xunit;

namespace QuaveTro.Tests.Engine
{
    /// <summary>
    /// The engine started once, in-process, on a fresh database holding a live device and the startup
    /// plans that are there at boot (the plan check runs on the first tick); stopped at the end.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        public const string ReadyId = "1900000000000000101", MissingId = "1900000000000000102";

        public EngineFixture()
        {
            EngineDb.Reset();
            GlobalStatics.IsStopStartupTask = false; // process-wide: an earlier test may have run the check on no plans
            EngineDb.ReadyFile(ReadyId, "课件.mp4");
            EngineDb.Exec("INSERT INTO DeviceActivation (id, equipmentName, orgCode, equipmentId, orgId, orgIdArr, mac1, status, isLive) " +
                          "VALUES (1, '三年二班', '123456789', '1800000000000000001', '42', '1,42', 'AA:BB:CC:DD:EE:FF', 1, 1)");
            const string plan = "INSERT INTO StartupEquipCommandPlanList (planId, commandType, needDownFileIds) VALUES (@p0, @p1, @p2)";
            EngineDb.Exec(plan, "ready", 1, ReadyId);
            EngineDb.Exec(plan, "no-files", 21, null);
            EngineDb.Exec(plan, "missing", 1, MissingId);
            EngineHost.Start();
        }

        public void Dispose()
        {
            EngineHost.Stop();
            ActivationManager.Instance.ResetActivationState(); // other classes see the state of a fresh process
        }
    }

    public class EngineHostTests : IClassFixture<EngineFixture>
    {
        /// <summary>Waits until the engine's threads have done what the test expects (the tick polls every 10 to 60 s).</summary>
        private static void Until(Func<bool> done, int seconds = 40) => EngineDb.Until(done, seconds);

        [Fact]
        public async Task Pipe_AnswersActivationStatus_FromTheCachedRow()
        {
            using (var client = new NamedPipeClientStream(".", NamedPipeServer.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                client.Connect(5000);
                await NamedPipeServer.WriteMessageAsync(client, new JObject { ["Command"] = "GET_ACTIVATION_STATUS" });
                JObject reply = await NamedPipeServer.ReadMessageAsync(client);

                Assert.Equal("1", (string)reply["Status"]);
                Assert.True((bool)reply["IsLive"]);
                Assert.Equal("1800000000000000001", (string)reply["EquipmentId"]);
                Assert.Equal("42", (string)reply["OrgId"]);
                Assert.Equal("三年二班", (string)reply["EquipmentName"]);
                Assert.Equal("AA:BB:CC:DD:EE:FF", (string)reply["Mac1"]);
            }
        }

        [Fact]
        public void ServerCommands_ArePolledAndRun_AReadyFileCommandGoesToTheUi()
        {
            long Insert(string msg)
            {
                EngineDb.Exec("INSERT INTO DownCommands (code, msg, sendId, receiveId) VALUES ('204', @p0, '', '')", msg);
                return (long)EngineDb.Scalar("SELECT max(id) FROM DownCommands");
            }
            string State(long id) => (string)EngineDb.Scalar("SELECT serverorui || ' ' || isFinish FROM DownCommands WHERE id = @p0", id);
            long ready = Insert(EngineFixture.ReadyId + "-课件.mp4"), broken = Insert("课件");

            Until(() => State(ready) == "UI NO" && State(broken) == "SERVER YES");
        }

        [Fact]
        public void QueuedSqlJobs_RunInQueueOrder()
        {
            EngineDb.Exec("INSERT INTO NetUrllist (id, websiteName, websiteUrl, controlType) VALUES (9, 'old', 'old.example', '0')");

            UrlManage.ClearNetUrllist(); // queues ClearTable, as GetWebsiteControl does before its inserts
            GlobalQueue2.Enqueue(new MyQueueLink2
            {
                sql = "INSERT INTO NetUrllist (id, websiteName, websiteUrl, controlType) VALUES (1, 'new', 'new.example', '1')",
                sqljobnumber = "InSertSql"
            });

            Until(() => "new" == EngineDb.Scalar("SELECT group_concat(websiteName) FROM NetUrllist") as string, 10);
        }

        [Fact]
        public void StartupPlans_WhoseFilesAreReady_AreHandedToTheUi()
        {
            string State(string planId) => (string)EngineDb.Scalar(
                "SELECT isReady || ' ' || serverOrUi FROM StartupEquipCommandPlanList WHERE planId = @p0", planId);

            Until(() => State("ready") == "YES UI" && State("no-files") == "YES UI");
            // A missing file keeps its plan back and is queued for download (its Filedownload row comes from GlobalQueue2).
            Assert.Equal("NO SERVER", State("missing"));
            Until(() => (long)EngineDb.Scalar("SELECT count(*) FROM Filedownload WHERE downid = @p0", EngineFixture.MissingId) == 1, 10);
        }
    }
}
