using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.IPC;
using Xunit;

namespace QuaveTro.Tests.Infrastructure
{
    public class NamedPipeServerTests
    {
        [Theory]
        [InlineData("GET_ACTIVATION_STATUS", null, "0", null)]
        [InlineData("NO_SUCH_COMMAND", null, "FAILED", "未知命令: NO_SUCH_COMMAND")]
        public async Task Engine_AnswersAPipeRequest(string command, string payload, string status, string message)
        {
            _ = ActivationManager.Instance; // registers the engine's handlers
            NamedPipeServer.Start();
            using (var client = new NamedPipeClientStream(".", NamedPipeServer.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                client.Connect(5000);
                await NamedPipeServer.WriteMessageAsync(client, new JObject { ["Command"] = command, ["Payload"] = payload == null ? null : JObject.Parse(payload) });

                JObject reply = await NamedPipeServer.ReadMessageAsync(client);

                Assert.Equal(status, (string)reply["Status"]);
                Assert.Equal(message, (string)reply["Message"]);
            }
        }
    }
}
