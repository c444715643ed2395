using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Logging;

namespace WelriVan.Infrastructure.Services.IPC
{
    /// <summary>
    /// 引擎进程的命名管道服务端：UI 进程（NamedPipeClient）按命令名调用已注册的处理函数。
    /// 协议（客户端共用本类的 PipeName、WriteMessageAsync、ReadMessageAsync）：
    /// 每次连接一问一答；每条消息是 4 字节小端长度 + UTF-8 JSON；
    /// 请求为 {"Command": 命令名, "Payload": 对象或 null}，应答为处理函数返回的 JObject。
    /// </summary>
    public static class NamedPipeServer
    {
        public const string PipeName = "WelriVan.Engine";
        private const string LogPrefix = "[命名管道]";

        private static readonly ConcurrentDictionary<string, Func<JObject, Task<JObject>>> Handlers =
            new ConcurrentDictionary<string, Func<JObject, Task<JObject>>>();
        private static bool _started;

        public static void RegisterHandler(string command, Func<JObject, Task<JObject>> handler)
        {
            Handlers[command] = handler;
        }

        /// <summary>
        /// 开始在后台监听（只启动一次），每个连接各自处理
        /// </summary>
        public static void Start()
        {
            lock (Handlers)
            {
                if (_started) return;
                _started = true;
            }
            Task.Run(ListenLoopAsync);
        }

        private static async Task ListenLoopAsync()
        {
            while (true)
            {
                NamedPipeServerStream server = null;
                try
                {
                    server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync();
                    var connected = server;
                    _ = Task.Run(() => ServeAsync(connected));
                }
                catch (Exception ex)
                {
                    server?.Dispose();
                    AppLog.Error("等待管道连接失败", ex, LogPrefix);
                    await Task.Delay(1000);
                }
            }
        }

        private static async Task ServeAsync(NamedPipeServerStream server)
        {
            using (server)
            {
                try
                {
                    JObject request = await ReadMessageAsync(server);
                    string command = request?["Command"]?.ToString();
                    JObject reply;
                    if (command != null && Handlers.TryGetValue(command, out var handler))
                    {
                        try { reply = await handler(request["Payload"] as JObject) ?? new JObject(); }
                        catch (Exception ex)
                        {
                            AppLog.Error($"处理命令 {command} 失败", ex, LogPrefix);
                            reply = new JObject { ["Status"] = "FAILED", ["Message"] = ex.Message };
                        }
                    }
                    else
                    {
                        reply = new JObject { ["Status"] = "FAILED", ["Message"] = "未知命令: " + command };
                    }
                    await WriteMessageAsync(server, reply);
                    try { server.WaitForPipeDrain(); } catch (PlatformNotSupportedException) { }
                }
                catch (Exception ex)
                {
                    AppLog.Error("管道请求处理异常", ex, LogPrefix);
                }
            }
        }

        public static async Task WriteMessageAsync(Stream stream, JObject message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            byte[] frame = new byte[4 + body.Length];
            BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            await stream.WriteAsync(frame, 0, frame.Length);
            await stream.FlushAsync();
        }

        /// <summary>
        /// 读一条消息；对端在消息读完前关闭则返回 null
        /// </summary>
        public static async Task<JObject> ReadMessageAsync(Stream stream)
        {
            byte[] length = await ReadExactlyAsync(stream, 4);
            byte[] body = length == null ? null : await ReadExactlyAsync(stream, BitConverter.ToInt32(length, 0));
            return body == null ? null : JObject.Parse(Encoding.UTF8.GetString(body));
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0) return null;
            }
            return buffer;
        }
    }
}
