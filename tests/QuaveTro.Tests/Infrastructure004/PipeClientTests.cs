using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using QuaveTro.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using Xunit;

namespace QuaveTro.Tests.UiInfrastructure
{
    /// <summary>The UI's pipe client against the engine's server with ActivationManager's handlers.</summary>
    public class PipeClientTests
    {
        public PipeClientTests()
        {
            ActivationManager.Instance.RegisterIpcHandlers();
            NamedPipeServer.Start();
        }

        [Fact]
        public async Task Client_TalksToTheEngine()
        {
            JObject status = await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS", null, 5000);
            Assert.Equal(ActivationManager.Instance.Current.Status.ToString(), (string)status["Status"]);
            IsLive.UpdateFromIpc(status);
            Assert.Equal(ActivationManager.Instance.Current.IsLive, IsLive.islive);

            JObject rename = await NamedPipeClient.SendRequestAsync("UPDATE_DEVICE_NAME", new JObject { ["equipmentName"] = "" });
            Assert.Equal(("FAILED", "设备名称不能为空！"), ((string)rename["Status"], (string)rename["Message"]));

            // No answer within the time limit, as when no engine runs.
            Assert.Null(await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS", null, 0));
        }

        [Fact]
        public async Task Reinstall_MapsEachReplyToItsStatus()
        {
            var cases = new (string Reply, ReInstallStatus Expected)[]
            {
                ("ALREADY_ACTIVATED", ReInstallStatus.AlreadyActivated), ("REINSTALL_SUCCESS", ReInstallStatus.ReinstallSuccess),
                ("REINSTALL_PENDING", ReInstallStatus.ReinstallPending), ("NETWORK", ReInstallStatus.NetworkError),
                ("REINSTALL_FAIL", ReInstallStatus.NoRecord), ("FAILED", ReInstallStatus.NoRecord), (null, ReInstallStatus.ServiceNotRunning),
            };
            try
            {
                foreach (var c in cases)
                {
                    NamedPipeServer.RegisterHandler("REINSTALL_ACTIVATION", _ => Task.FromResult(c.Reply == null ? new JObject() : new JObject { ["Status"] = c.Reply }));
                    Assert.Equal(c.Expected, await ReinstallActiveService.TryCheckActivationAsync());
                }
            }
            finally
            {
                ActivationManager.Instance.RegisterIpcHandlers();
            }
        }
    }
}
