using System.Threading.Tasks;
using ManagementServer;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Services.IPC;
using QuaveTro.Shell.Views;
using QuaveTro.Tests.Infrastructure;
using QuaveTro.Tests.JiHuo2;
using WelriVan.Infrastructure.Services.Activation;
using Xunit;

namespace QuaveTro.Tests.Shell
{
    /// <summary>
    /// The shell's jobs whose code runs without WPF: the exit password check of the tray's exit, and the engine's
    /// replies that the tray's rename window and device-association item read over the pipe.
    /// </summary>
    public class ShellJobsTests
    {
        [Fact]
        public void Exit_TakesOnlyTheManagerExitPassword()
        {
            EngineDb.Reset();
            // None set yet: the code's default.
            Assert.True(ExitPasswordPrompt.IsExitPassword("888888"));
            Assert.False(ExitPasswordPrompt.IsExitPassword(""));
            Assert.False(ExitPasswordPrompt.IsExitPassword(null));

            Assert.True(SQLUIJobs.UpdateSystemPassword("managerExitPassword", "246801"));
            Assert.True(ExitPasswordPrompt.IsExitPassword("246801"));
            Assert.False(ExitPasswordPrompt.IsExitPassword("888888"));
            Assert.False(ExitPasswordPrompt.IsExitPassword(" 246801"));
        }

        [Fact]
        public async Task TrayRename_AndDeviceAssociation_ReadTheEnginesReplies()
        {
            using (var bench = new ActivationBench())
            {
                var device = new Device { Id = "1900000000000000077", Mac1 = ActivationBench.Mac, OrgCode = "123456789", EquipmentName = "三年二班", Status = 1 };
                lock (bench.Store) bench.Store.Devices[ActivationBench.Mac] = device;
                async Task<(string, string)> Rename(string name)
                {
                    // As ChangeNameWin.Confirm_Click sends it and reads the reply.
                    JObject reply = await NamedPipeClient.SendRequestAsync("UPDATE_DEVICE_NAME", new JObject { ["equipmentName"] = name }, 5000);
                    return ((string)reply?["Status"], (string)reply?["Message"]);
                }

                // Not activated at the engine: no server id to rename.
                Assert.Equal(("FAILED", "设备未激活，无法修改设备名称！"), await Rename("三年二班-B"));

                EngineDb.Exec("INSERT OR REPLACE INTO DeviceActivation (id, equipmentId, equipmentName, isLive, status) VALUES (1, @p0, '三年二班', 1, 1)", device.Id);
                ActivationManager.Instance.Current.EquipmentId = device.Id;
                Assert.Equal(("SUCCESS", "设备名称修改成功！"), await Rename("三年二班-B"));
                lock (bench.Store) Assert.Equal("三年二班-B", device.EquipmentName);
                IsLive.LoadCacheFromDb();
                Assert.Equal("三年二班-B", IsLive.equipmentName);

                // The server's refusal is the message the window shows.
                ActivationManager.Instance.Current.EquipmentId = "1900000000000000099";
                Assert.Equal(("FAILED", "云端响应失败: 设备不存在"), await Rename("三年二班-C"));
                Assert.Equal("三年二班-B", EngineDb.Scalar("SELECT equipmentName FROM DeviceActivation WHERE id = 1"));

                // Device association on an engine whose device is not live: refused, so the tray keeps its item as it was
                // (and no broadcast goes out).
                JObject toggle = await NamedPipeClient.SendRequestAsync("TOGGLE_ORG_BROADCAST", null, 5000);
                Assert.Equal(("FAILED", null), ((string)toggle["Status"], toggle["IsBroadcasting"]));
                Assert.False(OrgBroadcastService.Instance.IsBroadcasting);
            }
        }
    }
}
