using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LockScreen.Core;
using Newtonsoft.Json.Linq;
using QuaveTro.Tests.Infrastructure;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Utils;
using Xunit;

namespace QuaveTro.Tests.LockScreen
{
    /// <summary>The lock's start and the unlock's report (the password window itself is WPF: read, not run).</summary>
    public class LockScreenUnlockTests
    {
        [Fact]
        public void Openexe_RecordsTheLock_ThatTheLockScreenGateNeeds()
        {
            Assert.True(LockConfigManager.SetLocked(false));

            Exework.Openexe(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing", "LockScreen.exe"));

            Assert.True(LockConfigManager.IsLocked());
            LockConfigManager.SetLocked(false);
        }

        [Fact]
        public async Task UnlockReport_PostsTheActivationIds_OnlyWhenTheDeviceHasThem()
        {
            EngineDb.Reset();
            var report = typeof(GlobalContext).Assembly.GetType("LockScreen.Services.ReportLogService").GetMethod("SendReportAsync");
            using (var server = new StandInServer())
            {
                Assert.False(await (Task<bool>)report.Invoke(null, null));
                EngineDb.Exec("INSERT INTO DeviceActivation (id, equipmentId, orgId) VALUES (1, @p0, @p1)", "1900000000000000002", "1900000000000000001");
                Assert.True(await (Task<bool>)report.Invoke(null, null));

                var body = (JObject)server.Store.ReceivedAt("api/v1/bizEquipmentControlLog").Single().Body;
                Assert.Equal(("23", "1900000000000000002", "1900000000000000001"),
                    ((string)body["commandType"], (string)body["equipmentId"], (string)body["orgId"]));
            }
        }
    }
}
