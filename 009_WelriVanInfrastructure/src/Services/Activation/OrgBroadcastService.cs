/*
 * Shares an organisation code over the local network by UDP broadcast and collects codes that
 * other machines broadcast. The sending side repeats one JSON packet to port 38910 every two
 * seconds. It runs until it is stopped or until 15 minutes have passed. The listening side binds
 * the same port and drops its own packets by comparing the sender MAC. It keeps each received code
 * together with the time it was last heard. Both loops run through Task.Run and end through their
 * own CancellationTokenSource, while one lock guards starting and stopping. Subscribers to the
 * change event get the codes heard within the last five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Helpers;
using WelriVan.Infrastructure.Logging;

namespace WelriVan.Infrastructure.Services.Activation
{
    public class OrgBroadcastService
    {
        #region Singleton & Fields

        /// <summary>
        /// Lazy creates the single instance on first access in a thread-safe way, and the private
        /// constructor keeps other code from making a second one.
        /// </summary>
        private static readonly Lazy<OrgBroadcastService> _instance =
            new Lazy<OrgBroadcastService>(() => new OrgBroadcastService());

        public static OrgBroadcastService Instance => _instance.Value;

        private const int BroadcastPort = 38910;
        private const string LogPrefix = "[组织码广播]";
        private const int AutoStopBroadcastMinutes = 15; // 学生端广播自动关闭倒计时

        /// <summary>
        /// Guards swapping the two token sources and their flags. C# lock is re-entrant, so
        /// StartBroadcasting can call StopBroadcasting while it already holds the lock.
        /// </summary>
        private readonly object _lock = new object();
        private CancellationTokenSource _broadcastCts;
        private CancellationTokenSource _listenCts;

        // 发现的组织码数据池 (线程安全)
        private readonly ConcurrentDictionary<string, DateTime> _discoveredCodes
            = new ConcurrentDictionary<string, DateTime>();

        // 开播/关播状态
        public bool IsBroadcasting { get; private set; } = false;
        public bool IsListening { get; private set; } = false;

        // 领取组织码成功后的通知回调 (通知 ViewModel 更新 UI)
        public event Action<List<string>> OnDiscoveredOrgCodesChanged;

        #endregion

        private OrgBroadcastService() { }

        #region Broadcaster 中控服务端 API

        /// <summary>
        /// 开启局域网组织码广播
        /// </summary>
        public bool StartBroadcasting(string orgCode)
        {
            // A blank code is refused before any state changes, so a running broadcast is left as
            // it is and the caller gets false.
            if (string.IsNullOrWhiteSpace(orgCode))
            {
                AppLog.Warn("广播失败：当前组织码为空", LogPrefix);
                return false;
            }

            lock (_lock)
            {
                // Cancelling the earlier loop first ties each broadcast loop to its own token
                // source. The lock taken inside StopBroadcasting is the one already held, so this
                // call does not block.
                StopBroadcasting(); // 重置之前的

                _broadcastCts = new CancellationTokenSource();
                // The flag is set before the loop starts, so a toggle right after this call sees
                // the broadcast as on.
                this.IsBroadcasting = true;

                // 启动后台非阻塞广播任务
                Task.Run(() => BroadcastLoop(orgCode, _broadcastCts.Token));

                AppLog.Info($"已开启局域网组织码广播: orgCode={orgCode}, 时长={AutoStopBroadcastMinutes}分钟", LogPrefix);
                return true;
            }
        }

        /// <summary>
        /// 停止局域网组织码广播
        /// </summary>
        public void StopBroadcasting()
        {
            lock (_lock)
            {
                if (_broadcastCts != null)
                {
                    _broadcastCts.Cancel();
                    _broadcastCts.Dispose();
                    _broadcastCts = null;
                }
                this.IsBroadcasting = false;
                AppLog.Info("已停止局域网组织码广播", LogPrefix);
            }
        }

        /// <summary>
        /// UI 按钮点击：开关广播
        /// </summary>
        public bool ToggleBroadcasting(string orgCode)
        {
            // The return value is the new state: false after stopping, otherwise whatever
            // StartBroadcasting returns, which is false for a blank code.
            if (IsBroadcasting)
            {
                StopBroadcasting();
                return false;
            }
            else
            {
                return StartBroadcasting(orgCode);
            }
        }

        private async Task BroadcastLoop(string orgCode, CancellationToken token)
        {
            // Local start time, checked on each pass against the 15-minute limit.
            DateTime startTime = DateTime.Now;

            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                var endPoint = new IPEndPoint(IPAddress.Broadcast, BroadcastPort);

                // 获取发送者 MAC，用于让监听端能排除自身发出的广播
                string mac = ActivationMacHelper.GetPrimaryMac();

                // 广播报文
                string jsonPayload = new JObject
                {
                    ["cmd"] = "ORG_BROADCAST",
                    ["orgCode"] = orgCode,
                    ["senderMac"] = mac,
                    ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                }.ToString(Newtonsoft.Json.Formatting.None);

                // The packet and its timestamp are built once, so every send in this loop repeats
                // the same bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(jsonPayload);

                // Each pass checks the limit, sends once and then waits two seconds. A loop that
                // runs its full 15 minutes therefore sends about 450 packets.
                while (!token.IsCancellationRequested)
                {
                    // 检查是否达到 15 分钟自动关播限制
                    if ((DateTime.Now - startTime).TotalMinutes >= AutoStopBroadcastMinutes)
                    {
                        AppLog.Info("组织码广播达到 15 分钟上限，自动关闭", LogPrefix);
                        // Reaching the limit goes through StopBroadcasting, so the token source is
                        // disposed and IsBroadcasting is cleared, just as after a manual stop.
                        StopBroadcasting();
                        break;
                    }

                    try
                    {
                        // A failed send is only logged, so one network error does not end the
                        // loop.
                        await client.SendAsync(bytes, bytes.Length, endPoint);
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error("组织码广播发送异常: " + ex.Message, ex, LogPrefix);
                    }

                    // 间隔 2 秒广播
                    try
                    {
                        // Waiting on the token lets a stop end the loop at once instead of after
                        // the full two seconds.
                        await Task.Delay(2000, token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #region Listener 学生端监听 API

        /// <summary>
        /// 开启局域网组织码监听
        /// </summary>
        public void StartListening()
        {
            lock (_lock)
            {
                // A second call while listening returns early, so the pool of discovered codes is
                // not cleared again.
                if (IsListening) return;

                _listenCts = new CancellationTokenSource();
                // Clearing on start drops the codes heard in an earlier listening session.
                _discoveredCodes.Clear();
                this.IsListening = true;

                // 后台开启监听接收任务
                Task.Run(() => ListenLoop(_listenCts.Token));

                AppLog.Info("已开启局域网组织码监听服务", LogPrefix);
            }
        }

        /// <summary>
        /// 停止局域网组织码监听
        /// </summary>
        public void StopListening()
        {
            lock (_lock)
            {
                if (_listenCts != null)
                {
                    _listenCts.Cancel();
                    _listenCts.Dispose();
                    _listenCts = null;
                }
                _discoveredCodes.Clear();
                this.IsListening = false;
                AppLog.Info("已停止局域网组织码监听服务", LogPrefix);
            }
        }

        /// <summary>
        /// 获取当前发现且存活（最后一次广播距今 ≤ 5秒）的有效组织码列表
        /// </summary>
        public List<string> GetDiscoveredOrgCodes()
        {
            // Freshness is computed at read time. A code last heard at 12:00:00 is returned until
            // 12:00:05 and then drops out of the result, although it stays in the dictionary.
            var threshold = DateTime.Now.AddSeconds(-5); // 断流超过5秒自动过滤，无需额外定时器
            var validCodes = _discoveredCodes
                .Where(kv => kv.Value >= threshold)
                .Select(kv => kv.Key)
                .Distinct()
                .ToList();

            return validCodes;
        }

        private async Task ListenLoop(CancellationToken token)
        {
            UdpClient listener = null;
            try
            {
                listener = new UdpClient();
                // ReuseAddress lets the bind succeed even when another socket on this machine
                // already uses port 38910.
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, BroadcastPort));
            }
            catch (Exception ex)
            {
                AppLog.Error($"监听绑定端口 {BroadcastPort} 失败: {ex.Message}", ex, LogPrefix);
                // The loop ends here without receiving anything, and IsListening keeps the value
                // StartListening set.
                return;
            }

            using (listener)
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // ReceiveAsync takes no token, so the cancellation check in the while
                        // condition is reached only after the next packet arrives.
                        var result = await listener.ReceiveAsync();
                        string rawJson = Encoding.UTF8.GetString(result.Buffer);

                        if (string.IsNullOrEmpty(rawJson))
                            continue;

                        var json = JObject.Parse(rawJson);
                        string cmd = json["cmd"]?.ToString();
                        // Text that is not JSON throws in Parse and is logged by the general
                        // catch. JSON with any other cmd is skipped without logging.
                        if (cmd != "ORG_BROADCAST")
                            continue;

                        string code = json["orgCode"]?.ToString();
                        string senderMac = json["senderMac"]?.ToString();

                        // 如果收到的是自己发出的广播，跳过（避免自己发自己收自己）
                        string selfMac = ActivationMacHelper.GetPrimaryMac();
                        // A packet counts only when it has a non-empty code and a sender MAC
                        // different from this machine's own MAC. The comparison ignores case, and
                        // the own MAC is read again for every packet.
                        if (!string.IsNullOrEmpty(code) && !string.Equals(senderMac, selfMac, StringComparison.OrdinalIgnoreCase))
                        {
                            // 记录发现的组织码并更新时间戳，重置 5 秒掉线计数器
                            _discoveredCodes[code] = DateTime.Now;

                            // 每次有动态码记录更新，均通知 UI 刷新列表
                            var currentValidList = GetDiscoveredOrgCodes();
                            // The event fires on this background loop after every accepted packet,
                            // even when the list itself is unchanged.
                            OnDiscoveredOrgCodesChanged?.Invoke(currentValidList);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // A disposed socket ends the loop instead of failing on every later pass.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Errors that come after cancellation are not logged.
                        if (!token.IsCancellationRequested)
                        {
                            AppLog.Error("接收广播报文解析异常: " + ex.Message, ex, LogPrefix);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
