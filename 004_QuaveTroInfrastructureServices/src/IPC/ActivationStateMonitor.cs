using System;
using System.Threading.Tasks;
using System.Windows.Threading;

using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Logging;

namespace QuaveTro.Infrastructure.Services.IPC
{
    /// <summary>
    /// 主界面后台静默激活状态监控器。
    /// 通过 Dispatcher 定时器，静默向引擎（WelriVan.Service）查询最新激活状态。
    /// </summary>
    public static class ActivationStateMonitor
    {
        private static DispatcherTimer? _timer;

        /// <summary>
        /// 激活状态改变时触发 (isLive, status)
        /// </summary>
        public static event Action<bool, string>? OnStateChanged;

        private static bool _lastIsLive = false;
        private static string _lastStatus = "";
        private static bool _isChecking = false;

        /// <summary>
        /// 启动监控
        /// </summary>
        /// <param name="intervalSeconds">轮询间隔秒数</param>
        public static void Start(int intervalSeconds = 3)
        {
            if (_timer != null) return;

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(intervalSeconds)
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();

            // 立即触发一次
            _ = CheckNowAsync();
        }

        /// <summary>
        /// 停止监控
        /// </summary>
        public static void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= Timer_Tick;
                _timer = null;
            }
        }

        private static async void Timer_Tick(object? sender, EventArgs e)
        {
            await CheckNowAsync();
        }

        /// <summary>
        /// 主动阻塞并拉取一次最新激活状态（轻量级，通常耗时在100ms以内，最大超时 1.5s）。
        /// 用于当主界面缓存为未激活时，防闪退/误拦截，进行强制复核。
        /// </summary>
        public static bool SyncStateBlocking(int timeoutMs = 1500)
        {
            try
            {
                var t = NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS", null, 5000);
                if (t.Wait(timeoutMs) && t.Result != null)
                {
                    IsLive.UpdateFromIpc(t.Result);
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("SyncStateBlocking 失败: " + ex.Message, ex, "[ActivationStateMonitor]");
            }
            return false;
        }

        /// <summary>
        /// 立即执行一次 IPC 状态查询
        /// </summary>
        public static async Task CheckNowAsync()
        {
            if (_isChecking) return; // 避免并发重入
            _isChecking = true;

            try
            {
                var res = await NamedPipeClient.SendRequestAsync("GET_ACTIVATION_STATUS", null, 5000);
                if (res != null)
                {
                    IsLive.UpdateFromIpc(res);

                    bool isLiveNow = IsLive.islive;
                    string statusNow = IsLive.status ?? "";

                    if (isLiveNow != _lastIsLive || statusNow != _lastStatus)
                    {
                        _lastIsLive = isLiveNow;
                        _lastStatus = statusNow;
                        OnStateChanged?.Invoke(isLiveNow, statusNow);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error($"ActivationStateMonitor CheckNowAsync 异常: {ex.Message}", ex, "[ActivationStateMonitor]");
            }
            finally
            {
                _isChecking = false;
            }
        }

    }
}
