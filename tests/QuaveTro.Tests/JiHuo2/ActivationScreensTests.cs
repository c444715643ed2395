using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ManagementServer;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Services;
using QuaveTro.JiHuo2.ViewModels;
using QuaveTro.Tests.Infrastructure;
using QuaveTro.Tests.Modules;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using Xunit;

namespace QuaveTro.Tests.JiHuo2
{
    /// <summary>
    /// The activation screens (003) through their view models against the engine: the pipe server with
    /// ActivationManager's handlers, and the management server stand-in behind it. A view model made on the
    /// test thread gets no DispatcherTimer ticks (no dispatcher runs there); one made on ActivationBench.Ui does.
    /// </summary>
    public class ActivationScreensTests
    {
        private const string Code = "123456789";

        [Fact]
        public void Binding_AppliesTheKeypadCode_WaitsForReview_ThenThePollGoesLive()
        {
            using (var bench = new ActivationBench())
            {
                lock (bench.Store) bench.Store.AddOrg(Code);
                IsLive.equipmentName = "三年二班";
                var regions = new FakeRegionManager();
                var vm = ActivationBench.Ui.Run(() => new SheBeiBangDingViewModel(regions));
                ActivationBench.Ui.Run(() =>
                {
                    foreach (var key in new[] { "1", "2", "3", "4", "5", "5", "BACK", "6", "7", "8", "9" }) vm.GetNumCommand.Execute(key);
                    vm.JihuoBanding.Execute();
                });

                EngineDb.Until(() => vm.JihuozhongText == "设备已绑定，请等待审核");
                Device device;
                lock (bench.Store) device = bench.Store.Devices[ActivationBench.Mac];
                Assert.Equal((Code, "三年二班", 3), (device.OrgCode, device.EquipmentName, device.Status));
                Assert.False(vm.IsInputEnabled || vm.IsBindButtonEnabled);
                Assert.Equal(("SUCCESS", device.Id, false), (IsLive.status, IsLive.equipmentId, IsLive.islive));

                // The administrator approves; the engine's approval poll sees it, then the screen's 8 s poll.
                lock (bench.Store) bench.Store.Approve(ActivationBench.Mac);
                EngineDb.Until(() => regions.Navigated.Contains("CPanSouShenA"), 30);
                Assert.Equal((true, "1"), (IsLive.islive, IsLive.status));
                ActivationBench.Ui.Run(() => vm.OnNavigatedFrom(null)); // as the shell's region does on that navigation
            }
        }

        [Fact]
        public void Binding_ShowsWhyTheCodeWasNotTaken()
        {
            using (var bench = new ActivationBench())
            {
                var vm = new SheBeiBangDingViewModel(new FakeRegionManager());
                string Bind()
                {
                    vm.JihuoBanding.Execute();
                    EngineDb.Until(() => vm.JihuozhongText != "正在提交激活申请...");
                    Assert.True(vm.IsInputEnabled && vm.IsBindButtonEnabled);
                    return vm.JihuozhongText;
                }
                foreach (char c in Code.Substring(1)) vm.GetNumCommand.Execute(c.ToString());
                Assert.Equal("请输入完整 9 位机构代码", Bind());
                vm.GetNumCommand.Execute("9");
                vm.Ischeck = false;
                Assert.Equal("请阅读并同意软件协议", Bind());
                lock (bench.Store) Assert.Empty(bench.Store.Received);
                vm.Ischeck = true;

                Assert.Equal("机构代码不正确，请检查后重试", Bind());
                lock (bench.Store) { bench.Store.AddOrg(Code); bench.Store.Errors["api/v1/bizEquipment/init/{}"] = "操作过于频繁"; }
                Assert.Equal("操作过于频繁，请稍后再试", Bind());
                Assert.False(vm.IsManualReinstallVisible);

                bench.Server.Stop();
                Assert.Equal("申请激活失败(可能是网络问题)", Bind());
                Assert.True(vm.IsManualReinstallVisible);

                // An engine reply without a status, as when no engine answers (the client's null).
                NamedPipeServer.RegisterHandler("APPLY_ACTIVATION", _ => Task.FromResult<JObject>(null));
                Assert.Equal("后台服务未启动，无法提交申请", Bind());
            }
        }

        [Fact]
        public void ManualReinstall_ShowsEachResult_UpdatesIsLive_AndStopsAfterThree()
        {
            using (var bench = new ActivationBench())
            {
                var regions = new FakeRegionManager();
                var vm = new SheBeiBangDingViewModel(regions);
                string Reinstall()
                {
                    vm.ManualReinstallCommand.Execute();
                    EngineDb.Until(() => !vm.JihuozhongText.StartsWith("正在重装激活中"));
                    return vm.JihuozhongText;
                }

                Assert.Equal("重装激活失败(无后台记录，已重试1/3次)", Reinstall());

                var device = new Device { Id = "1900000000000000077", Mac1 = ActivationBench.Mac, OrgCode = Code, OrgId = "42", OrgIdArr = "1,42", EquipmentName = "三年二班", Status = 3 };
                lock (bench.Store) bench.Store.Devices[ActivationBench.Mac] = device;
                Assert.Equal("设备待审核，请联系管理员", Reinstall());
                Assert.False(IsLive.islive);
                Assert.Empty(regions.Navigated);

                lock (bench.Store) bench.Store.Approve(ActivationBench.Mac);
                Assert.Equal("手动重装激活成功！", Reinstall());
                Assert.Equal((true, device.Id, "42"), (IsLive.islive, IsLive.equipmentId, IsLive.orgId));
                Assert.Equal(new[] { "CPanSouShenA" }, regions.Navigated);

                vm.ManualReinstallCommand.Execute();
                Assert.Equal("重装激活次数已达上限(最多3次)", vm.JihuozhongText);
                Assert.False(vm.IsManualReinstallEnabled);
            }
        }

        [Fact]
        public void OrgCodeHeardOnTheLan_FillsTheCells_AndListeningEndsWhenTheScreenIsLeft()
        {
            using (var bench = new ActivationBench())
            {
                var vm = ActivationBench.Ui.Run(() => new SheBeiBangDingViewModel(new FakeRegionManager()));
                // What the engine's listener records when another machine broadcasts its code (it hears it on UDP
                // 38910, but its own-MAC check needs WMI or ipconfig, which Linux lacks); kept fresh like a live one.
                var heard = (ConcurrentDictionary<string, DateTime>)typeof(OrgBroadcastService)
                    .GetField("_discoveredCodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OrgBroadcastService.Instance);
                EngineDb.Until(() => OrgBroadcastService.Instance.IsListening);
                EngineDb.Until(() =>
                {
                    heard["987654321"] = DateTime.Now;
                    Thread.Sleep(200);
                    return vm.Pw9 == "1";
                });
                Assert.Equal("987654321", string.Concat(vm.Pw1, vm.Pw2, vm.Pw3, vm.Pw4, vm.Pw5, vm.Pw6, vm.Pw7, vm.Pw8, vm.Pw9));
                Assert.Equal(("已为您自动匹配局域网组织码 [987654321]", true), (vm.BroadcastHintText, vm.IsBroadcastHintVisible));
                Assert.Equal(new[] { "987654321" }, vm.DiscoveredOrgCodes);

                ActivationBench.Ui.Run(() => vm.OnNavigatedFrom(null));
                EngineDb.Until(() => !OrgBroadcastService.Instance.IsListening);

                // A screen left before the engine answered its start of listening: no polling, and no listening.
                int polls = 0;
                NamedPipeServer.RegisterHandler("GET_DISCOVERED_ORG_CODES", _ =>
                {
                    Interlocked.Increment(ref polls);
                    return Task.FromResult(new JObject { ["Status"] = "SUCCESS", ["OrgCodes"] = new JArray() });
                });
                ActivationBench.Ui.Run(() => new SheBeiBangDingViewModel(new FakeRegionManager()).OnNavigatedFrom(null));
                Thread.Sleep(3500);
                Assert.Equal(0, polls);
                Assert.False(OrgBroadcastService.Instance.IsListening);
            }
        }
    }
}
