using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Services.IPC;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.GetPost;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.Report;
using WelriVan.Infrastructure.Services.SQLite;
using Xunit;

namespace QuaveTro.Tests.ServerCalls
{
    /// <summary>
    /// The engine's server jobs against the management server stand-in on 127.0.0.1: a fresh database,
    /// sys.endpoint.json pointing at the stand-in (EndpointConfig and GlobalStatics.Shttp read it once per
    /// process, so both are set again here), and a device that is not activated.
    /// </summary>
    public sealed class ServerBench : IDisposable
    {
        public const string Equip = "1900000000000000002", Org = "1900000000000000001";
        private readonly StandInServer _server;
        public ManagementServer.Store Store => _server.Store;

        public ServerBench()
        {
            EngineDb.Reset();
            _server = new StandInServer();
            ActivationManager.Instance.ResetActivationState();
        }

        /// <summary>The device as the engine holds it once activated.</summary>
        public void Live()
        {
            GlobalStatics.islive = true;
            GlobalStatics.equipmentId = Equip;
            GlobalStatics.orgId = GlobalStatics.orgIdArr = Org;
        }

        public List<ManagementServer.Received> Received(string route) => _server.Received(route);

        public void Dispose()
        {
            _server.Dispose();
            ActivationManager.Instance.ResetActivationState();
        }
    }

    public class ServerCallsTests
    {
        private const string Code = "123456789", Mac = "AA:BB:CC:DD:EE:02";

        private static string[] DeviceRow() => ((string)EngineDb.Scalar(
            "SELECT status || '|' || isLive || '|' || orgCode || '|' || equipmentName || '|' || equipmentId || '|' || orgId || '|' || orgIdArr FROM DeviceActivation WHERE id = 1")).Split('|');

        /// <summary>An application for a MAC the server already holds (a reinstall before approval) is saved as pending and waits for the same approval, which the engine's OnLive hook hears.</summary>
        [Fact]
        public async Task Activation_OfAMacTheServerHolds_IsPendingUntilApproved()
        {
            using (var bench = new ServerBench())
            {
                ManagementServer.Org org;
                ManagementServer.Device device;
                lock (bench.Store)
                {
                    org = bench.Store.AddOrg(Code);
                    device = bench.Store.Devices[Mac] = new ManagementServer.Device { Id = bench.Store.NewId(), Mac1 = Mac, OrgCode = Code, OrgId = org.Id, OrgIdArr = org.IdArr, EquipmentName = "三年二班", Status = 3 };
                }
                ActivationManager.Instance.Current.Mac1 = Mac; // Linux has no adapter list to read it from
                ActivationManager.Instance.RegisterIpcHandlers();
                NamedPipeServer.Start();
                var live = new ManualResetEventSlim();
                Action<DeviceActivation> changed = a => { if (a.IsLive) live.Set(); };
                ActivationManager.Instance.ActivationStateChanged += changed;
                try
                {
                    JObject applied = await NamedPipeClient.SendRequestAsync("APPLY_ACTIVATION", new JObject { ["actCode"] = Code, ["equipName"] = "三年二班" });
                    Assert.Equal(("USED", false), ((string)applied["Status"], (bool)applied["IsLive"]));
                    Assert.Equal(new[] { "3", "0", Code, "三年二班", "" }, DeviceRow().Take(5));

                    lock (bench.Store) bench.Store.Approve(Mac);
                    Assert.True(live.Wait(15000));
                    Assert.Equal(new[] { "1", "1", Code, "三年二班", device.Id, org.Id, org.IdArr }, DeviceRow());
                    JObject status = await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS");
                    Assert.Equal((true, device.Id), ((bool)status["IsLive"], (string)status["EquipmentId"]));
                }
                finally { ActivationManager.Instance.ActivationStateChanged -= changed; }
            }
        }

        /// <summary>GlobalQueue3's configuration fetch asks only for a live device, and a server list without plans leaves the plan table empty.</summary>
        [Fact]
        public void ConfigurationFetch_AsksOnlyWhenLive_AndNoPlansEmptyTheTable()
        {
            using (var bench = new ServerBench())
            {
                EngineDb.Exec("INSERT INTO EquipmentCommandPlanList (id, commandType, serverorui) VALUES ('10', '1', 'SERVER')");
                Assert.False(GetFromServer.GetEquipmentConfigurationInformationVORes());
                Assert.Empty(bench.Received("api/v1/bizEquipmentCommandPlan/pc/{}"));
                Assert.Null(GlobalQueue2.Dequeue());

                bench.Live();
                Assert.True(GetFromServer.GetEquipmentConfigurationInformationVORes());
                EngineDb.RunSqlQueue();
                Assert.Equal(0L, EngineDb.Scalar("SELECT count(*) FROM EquipmentCommandPlanList"));
            }
        }

        /// <summary>The power log report (engine start, hourly): each row posted with the device's ids; a row the server refuses stays for the next report.</summary>
        [Fact]
        public void PowerLog_MarksOnlyTheRowsTheServerTook()
        {
            using (var bench = new ServerBench())
            {
                const string route = "api/v1/bizEquipmentOnOffLog";
                string Marks() => (string)EngineDb.Scalar("SELECT group_concat(isUp) FROM (SELECT isUp FROM BizEquipmentOnOffLog ORDER BY id)");
                bench.Live();
                PowerLogRepository.InsertLog(1, 1767196800000, new DateTime(2026, 1, 1, 8, 0, 0));
                PowerLogRepository.InsertLog(0, 1767196800000, new DateTime(2026, 1, 1, 17, 0, 0));

                lock (bench.Store) bench.Store.Errors[route] = "服务繁忙";
                DataReportService.Instance.ReportPowerLog();
                EngineDb.Until(() => bench.Received(route).Count >= 2);
                Assert.Equal("NO,NO", Marks());

                lock (bench.Store) bench.Store.Errors.Remove(route);
                DataReportService.Instance.ReportPowerLog();
                EngineDb.Until(() => Marks() == "YES,YES");
                var bodies = bench.Received(route).Select(r => (JObject)r.Body).ToList();
                Assert.Contains(bodies, b => (string)b["equipmentId"] == ServerBench.Equip && (string)b["orgId"] == ServerBench.Org && (int)b["onOffType"] == 0
                    && (long)b["dateTimestamp"] == 1767196800000 && (string)b["createTime"] == "2026-01-01 17:00:00");
            }
        }

        /// <summary>The engine's first interception-list fetch hands the mapped names to ProcessBlocker; a refused fetch keeps the old list and is tried again at the next start.</summary>
        [Fact]
        public async Task InterceptionList_ReachesProcessBlockersNames()
        {
            using (var bench = new ServerBench())
            {
                const string route = "api/v1/program-interception/pc/list/{}";
                typeof(ProcessBlockService).GetField("_hasQueriedInitially", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                var names = typeof(ProcessBlocker).GetField("_forbiddenProcesses", BindingFlags.NonPublic | BindingFlags.Instance);
                HashSet<string> Names() => (HashSet<string>)names.GetValue(ProcessBlocker.Instance);
                async Task Fetch()
                {
                    try { await ProcessBlockService.TryBlockingProcessesAsync(ServerBench.Org, true); }
                    catch (NotImplementedException) { } // Mono's System.Management has no WMI watcher; the names are set before it starts
                }
                var before = Names();
                lock (bench.Store)
                {
                    bench.Store.BlockedPrograms[ServerBench.Org] = JArray.Parse("[{id:'1',programName:' Steam '},{id:'2',programName:' '},{id:'3',programName:'植物大战僵尸'}]");
                    bench.Store.Errors[route] = "系统繁忙";
                }

                await Fetch();
                Assert.Same(before, Names());

                lock (bench.Store) bench.Store.Errors.Remove(route);
                await Fetch();
                Assert.Equal(new[] { "Steam.exe", "植物大战僵尸.exe" }, Names().OrderBy(n => n, StringComparer.Ordinal));
                Assert.Contains("STEAM.EXE", Names()); // names match whatever their case

                await Fetch(); // once it has the list, a later start's fetch asks no more
                Assert.Equal(2, bench.Received(route).Count);
            }
        }
    }
}
