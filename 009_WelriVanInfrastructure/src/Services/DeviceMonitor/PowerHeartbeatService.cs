/*
 * Keeps a power-on and power-off log for the machine by comparing the system boot time with a
 * small JSON file. At start, Initialize derives the boot time from system uptime and compares it
 * with the boot time saved on the last run. From that it decides between a first run, a new boot
 * and a plain process restart. For a new boot it first writes the missing shutdown record at the
 * last saved heartbeat time, then the new boot record. A timer rewrites the heartbeat time every
 * 30 seconds, and OnShutdown writes it once more on a normal stop.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Utils;
using Newtonsoft.Json;

namespace WelriVan.Infrastructure.Services.DeviceMonitor
{
    /// <summary>
    /// 开关机/待机心跳持久化状态对象
    /// </summary>
    public class PowerHeartbeatState
    {
        /// <summary>
        /// 系统最近一次真实开机时刻 (由操作系统计数器计算)
        /// </summary>
        public DateTime LastBootTime { get; set; }

        /// <summary>
        /// 记录服务进程存活的最后一次心跳时刻
        /// </summary>
        public DateTime LastHeartbeatTime { get; set; }
    }

    /// <summary>
    /// 开关机/待机心跳持久化主控服务
    /// </summary>
    public static class PowerHeartbeatService
    {
        private const string LogPrefix = "[PowerHeartbeat]";
        /// <summary>
        /// Serialises file reads and writes from the timer thread and the start and stop calls.
        /// Load and save each take the lock on their own, not as one combined step.
        /// </summary>
        private static readonly object _fileLock = new object();

        // 心跳计时器常量设定
        private const int HEARTBEAT_DUE_TIME_MS = 10000; // 启动10秒后首次触发
        private const int HEARTBEAT_INTERVAL_MS = 30000; // 30秒周期心跳

        private static System.Threading.Timer _heartbeatTimer;
        /// <summary>
        /// Makes Initialize run once per process. The flag is set before the work, so a failed
        /// first call is not retried.
        /// </summary>
        private static bool _isInitialized = false;

        /// <summary>
        /// 获取操作系统级别的开机时刻 (使用 GetTickCount64 无开机溢出阈值限制)
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern ulong GetTickCount64();

        public static DateTime GetSystemBootTime()
        {
            // Boot time is now minus uptime: with an uptime of 3,600,000 ms the result is one hour
            // before the call. Separate calls differ slightly, and Initialize tolerates up to 60
            // seconds of difference.
            ulong ticks = GetTickCount64();
            return DateTime.Now.AddMilliseconds(-(long)ticks);
        }

        /// <summary>
        /// 仅在中控服务开机启动时被调用一次 (OnStart)
        /// </summary>
        public static void Initialize()
        {
            if (_isInitialized) return;
            _isInitialized = true;

            try
            {
                // A missing or unreadable state file gives default times, which the
                // DateTime.MinValue check below treats as a first run.
                var state = LoadState();
                DateTime currentSystemBootTime = GetSystemBootTime();

                // 场景一：首次启动或文件丢失
                if (state.LastBootTime == DateTime.MinValue)
                {
                    // Only a boot record is written here, because there is no earlier heartbeat to
                    // close a previous session.
                    AppLog.Info($"首次运行服务，记录初始开机日志: {currentSystemBootTime:yyyy-MM-dd HH:mm:ss}", LogPrefix);
                    long startTs = DateTimestampHelper.GetZeroTimestamp(currentSystemBootTime);
                    PowerLogRepository.InsertLog(1, startTs, currentSystemBootTime);

                    state.LastBootTime = currentSystemBootTime;
                }
                // 场景二：操作系统计数器发生了回退 / 开关机（系统开机时刻与持久化记录差值 > 60 秒）
                else if (Math.Abs((currentSystemBootTime - state.LastBootTime).TotalSeconds) > 60)
                {
                    // 1. 补录上一次开关机的关机日志
                    AppLog.Info($"检测到电脑经历过关机/重启，补写关机日志: {state.LastHeartbeatTime:yyyy-MM-dd HH:mm:ss}", LogPrefix);
                    // The shutdown record uses the last heartbeat saved before the machine went
                    // down. Unless OnShutdown ran, that time can be up to one heartbeat interval,
                    // about 30 seconds, early.
                    long endTs = DateTimestampHelper.GetZeroTimestamp(state.LastHeartbeatTime);
                    PowerLogRepository.InsertLog(0, endTs, state.LastHeartbeatTime);

                    // 2. 记录新的开机日志
                    AppLog.Info($"记录全新开机日志: {currentSystemBootTime:yyyy-MM-dd HH:mm:ss}", LogPrefix);
                    long startTs = DateTimestampHelper.GetZeroTimestamp(currentSystemBootTime);
                    PowerLogRepository.InsertLog(1, startTs, currentSystemBootTime);

                    state.LastBootTime = currentSystemBootTime;
                }
                // 场景三：进程重启（服务重启或自更新自重启，操作系统并未重启）
                else
                {
                    // Within the 60-second tolerance the stored boot time is kept instead of the
                    // freshly computed one, so repeated restarts do not shift the saved value.
                    AppLog.Info($"服务进程重启（操作系统无重启），维持开机时间: {state.LastBootTime:yyyy-MM-dd HH:mm:ss}", LogPrefix);
                }

                // Saving here records this start as a heartbeat before the first timer tick, which
                // comes 10 seconds later.
                state.LastHeartbeatTime = DateTime.Now;
                SaveState(state);

                // 启动心跳轮询任务
                _heartbeatTimer = new System.Threading.Timer(OnHeartbeatTick, null, HEARTBEAT_DUE_TIME_MS, HEARTBEAT_INTERVAL_MS);
            }
            catch (Exception ex)
            {
                AppLog.Error("PowerHeartbeatService 初始化异常", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 服务正常退出回调 (OnStop)
        /// </summary>
        public static void OnShutdown()
        {
            try
            {
                AppLog.Info("收到服务进程退出信号，刷新最后心跳时刻...", LogPrefix);
                var state = LoadState();
                state.LastHeartbeatTime = DateTime.Now;
                SaveState(state);
            }
            catch (Exception ex)
            {
                AppLog.Error("OnShutdown 刷新心跳状态失败", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 每日 00:00 跨天自动打卡（由中控定时调度触发）
        /// </summary>
        public static void RecordDailyCheckin()
        {
            try
            {
                DateTime today = DateTime.Now.Date;
                long zeroTs = DateTimestampHelper.GetZeroTimestamp(today);
                AppLog.Info($"执行每日 00:00 跨天打卡开机日志: {today:yyyy-MM-dd HH:mm:ss}", LogPrefix);
                // Writes a record of the same type as the boot records in Initialize (first
                // argument 1), stamped at local midnight of the current day.
                PowerLogRepository.InsertLog(1, zeroTs, today);
            }
            catch (Exception ex)
            {
                AppLog.Error("记录每日打卡开机日志失败", ex, LogPrefix);
            }
        }

        #region 独立文本文件低成本持久化

        private static string GetStateFilePath()
        {
            // 确保公共目录存在
            if (!Directory.Exists(Constant.PcjkDataDir))
            {
                // A failure to create the directory is ignored here. The later read or write then
                // fails and is logged by LoadState or SaveState.
                try { Directory.CreateDirectory(Constant.PcjkDataDir); } catch { }
            }
            return Path.Combine(Constant.PcjkDataDir, "PowerHeartbeatState.json");
        }

        private static PowerHeartbeatState LoadState()
        {
            lock (_fileLock)
            {
                try
                {
                    string path = GetStateFilePath();
                    if (File.Exists(path))
                    {
                        string json = File.ReadAllText(path);
                        // A file holding JSON null deserialises to null and is replaced by a fresh
                        // state. A corrupt file throws, is logged, and a fresh state is returned
                        // as well.
                        return JsonConvert.DeserializeObject<PowerHeartbeatState>(json) ?? new PowerHeartbeatState();
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("读取 PowerHeartbeatState.json 失败", ex, LogPrefix);
                }
                return new PowerHeartbeatState();
            }
        }

        private static void SaveState(PowerHeartbeatState state)
        {
            lock (_fileLock)
            {
                try
                {
                    string path = GetStateFilePath();
                    string json = JsonConvert.SerializeObject(state, Formatting.Indented);
                    // WriteAllText replaces the whole file on each save.
                    File.WriteAllText(path, json);
                }
                catch (Exception ex)
                {
                    AppLog.Error("写入 PowerHeartbeatState.json 失败", ex, LogPrefix);
                }
            }
        }

        private static void OnHeartbeatTick(object stateObj)
        {
            try
            {
                // Loading before saving keeps the stored LastBootTime and changes only the
                // heartbeat time.
                var state = LoadState();
                state.LastHeartbeatTime = DateTime.Now;
                SaveState(state);
            }
            catch (Exception ex)
            {
                AppLog.Error("心跳更新失败", ex, LogPrefix);
            }
        }

        #endregion
    }
}
