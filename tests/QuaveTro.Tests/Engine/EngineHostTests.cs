using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveTro.Shell.Services;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Service;
using Xunit;

namespace QuaveTro.Tests.Engine
{
    /// <summary>
    /// The engine started once, in-process, on a fresh database holding a live device and the startup
    /// plans that are there at boot (the plan check runs on the first tick), against the management server
    /// stand-in, which holds the device's settings; stopped at the end.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        public const string ReadyId = "1900000000000000101", MissingId = "1900000000000000102", Equip = "1800000000000000001";
        public readonly string Org;
        private readonly StandInServer _server = new StandInServer();

        public EngineFixture()
        {
            EngineDb.Reset();
            GlobalStatics.IsStopStartupTask = false; // process-wide: an earlier test may have run the check on no plans
            EngineDb.ReadyFile(ReadyId, "课件.mp4");
            var store = _server.Store;
            Org = store.AddOrg("123456789", "实验小学").Id;
            store.SysConfigs[Org] = JObject.Parse("{id:'7',lockScreen:'1',lockScreenMode:'1',lockScreenModeTime:'600',lockScreenPassword:'135790'}");
            store.Screensavers[Equip] = JArray.Parse($"[{{id:'5',showType:'1',intervalTime:'30',fileIds:['{ReadyId}'],autoScreensaverTime:'5',indateType:'0',indateCustomStart:'',indateCustomEnd:''}}]");
            // The server's website list replaces this one: GetWebsiteControl queues ClearTable before its inserts, run in queue order.
            EngineDb.Exec("INSERT INTO NetUrllist (id, websiteName, websiteUrl, controlType) VALUES (9, 'old', 'old.example', '0')");
            store.Websites[Org] = JArray.Parse("[{websiteName:'游戏',websiteUrl:'https://www.game.example/play',controlType:'0'}]");
            store.Cards[Equip] = true;
            store.IceDisks[Equip] = JArray.Parse("[{onOff:'1',diskDrive:'1'},{onOff:'0',diskDrive:'2'}]");
            EngineDb.Exec("INSERT INTO DeviceActivation (id, equipmentName, orgCode, equipmentId, orgId, orgIdArr, mac1, status, isLive) " +
                          "VALUES (1, '三年二班', '123456789', @p0, @p1, @p1, 'AA:BB:CC:DD:EE:FF', 1, 1)", Equip, Org);
            const string plan = "INSERT INTO StartupEquipCommandPlanList (planId, commandType, needDownFileIds) VALUES (@p0, @p1, @p2)";
            EngineDb.Exec(plan, "ready", 1, ReadyId);
            EngineDb.Exec(plan, "no-files", 21, null);
            EngineDb.Exec(plan, "missing", 1, MissingId);
            EngineHost.Start();
        }

        public void Dispose()
        {
            EngineHost.Stop();
            _server.Dispose();
            ActivationManager.Instance.ResetActivationState(); // other classes see the state of a fresh process
        }
    }

    public class EngineHostTests : IClassFixture<EngineFixture>
    {
        private readonly EngineFixture _engine;

        public EngineHostTests(EngineFixture engine) => _engine = engine;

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
                Assert.Equal(EngineFixture.Equip, (string)reply["EquipmentId"]);
                Assert.Equal(_engine.Org, (string)reply["OrgId"]);
                Assert.Equal("三年二班", (string)reply["EquipmentName"]);
                Assert.Equal("AA:BB:CC:DD:EE:FF", (string)reply["Mac1"]);
            }
        }

        /// <summary>
        /// Once live, the engine fetches the device's settings through GlobalQueue3: the website list, the boot card and the
        /// school name land in their tables, and the 505, 215 and 511 rows go to the UI, whose poll keeps the lock-screen
        /// password. With no local freeze list, the 511 row asks for the driver's install (-3).
        /// </summary>
        [Fact]
        public void LiveDevice_FetchesItsSettings_AndTheUiKeepsTheLockScreenPassword()
        {
            string Rows(string code) => EngineDb.Scalar("SELECT group_concat(msg, '|') FROM DownCommands WHERE code = @p0 AND serverorui = 'UI'", code) as string;

            Until(() => Rows("511") != null && Rows("215") != null && (Rows("505") ?? "").Contains("lockScreenPassword-135790")
                        && EngineDb.Scalar("SELECT schoolName FROM PCUptimeCard") as string == "实验小学");
            Assert.Equal("www.game.example 0", EngineDb.Scalar("SELECT group_concat(websiteUrl || ' ' || controlType) FROM NetUrllist"));
            Assert.Equal("True", EngineDb.Scalar("SELECT isBind FROM PCUptimeCard"));
            Assert.Equal((EngineFixture.ReadyId + "/1/30/5/0", "C;-3"), (Rows("215"), Rows("511")));

            // The UI's freeze is UiCommandTests' (the install shows a WPF message box on failure, which Mono does not load).
            EngineDb.Exec("UPDATE DownCommands SET isFinish = 'YES' WHERE code = '511'");
            while (UiCommands.PollOnce() != null) { }
            Assert.Equal("135790", EngineDb.Scalar("SELECT lockScreenPassword FROM SystemPassword"));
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
