using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Services.IPC;

namespace QuaveTro.Infrastructure.Services.IPC
{
    /// <summary>
    /// UI 进程到引擎的命名管道客户端：管道名与帧格式都取自引擎的 NamedPipeServer（009），每次请求一问一答。
    /// 引擎未运行、未在时限内应答或连接中断时返回 null。
    /// </summary>
    public static class NamedPipeClient
    {
        /// <summary>
        /// 默认时限：长于引擎在 APPLY_ACTIVATION / REINSTALL_ACTIVATION 背后的 HTTP 调用
        /// （HttpRequest 的 Timeout 与 ReadWriteTimeout 各 5 s）
        /// </summary>
        public const int DefaultTimeoutMs = 15000;

        /// <summary>
        /// 连接时限：引擎在每次连接后立即重新监听，连不上即视为引擎未运行
        /// </summary>
        private const int ConnectTimeoutMs = 3000;

        public static async Task<JObject> SendRequestAsync(string command, JObject payload = null, int timeoutMs = DefaultTimeoutMs)
        {
            var pipe = new NamedPipeClientStream(".", NamedPipeServer.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                var exchange = ExchangeAsync(pipe, new JObject { ["Command"] = command, ["Payload"] = payload }, Math.Min(timeoutMs, ConnectTimeoutMs));
                if (await Task.WhenAny(exchange, Task.Delay(timeoutMs)).ConfigureAwait(false) == exchange)
                    return await exchange.ConfigureAwait(false);
                AppLog.Warn($"命令 {command} 在 {timeoutMs} ms 内无应答", "[命名管道]");
            }
            catch (Exception ex)
            {
                AppLog.Warn($"命令 {command} 未送达引擎: {ex.Message}", "[命名管道]");
            }
            finally
            {
                pipe.Dispose();
            }
            return null;
        }

        private static async Task<JObject> ExchangeAsync(NamedPipeClientStream pipe, JObject request, int connectTimeoutMs)
        {
            await pipe.ConnectAsync(connectTimeoutMs).ConfigureAwait(false);
            await NamedPipeServer.WriteMessageAsync(pipe, request).ConfigureAwait(false);
            return await NamedPipeServer.ReadMessageAsync(pipe).ConfigureAwait(false);
        }
    }
}
