using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services;
using WelriVan.Infrastructure.Services.Activation;
using WelriVan.Infrastructure.Services.DeviceMonitor;
using WelriVan.Infrastructure.Services.FileDownload;
using WelriVan.Infrastructure.Services.Fileud;
using WelriVan.Infrastructure.Services.GetPost;
using WelriVan.Infrastructure.Services.IPC;
using WelriVan.Infrastructure.Services.Queen;
using WelriVan.Infrastructure.Services.Report;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Service
{
    /// <summary>
    /// The engine (中控服务): Start creates 009's services in the order their code implies (OnStart),
    /// runs the 1-second tick that drives GlobalStatics and the periodic jobs, and one consumer per
    /// queue; Stop is OnStop. A service's own error handling decides what a Windows-only call that
    /// fails here does; the start goes on.
    /// </summary>
    public static class EngineHost
    {
        private const string LogPrefix = "[引擎]";
        private static readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private static readonly Func<string> Equip = () => GlobalStatics.equipmentId, Org = () => GlobalStatics.orgId;
        private static Thread[] _threads;
        private static int _state, _live;

        public static void Start()
        {
            if (Interlocked.CompareExchange(ref _state, 1, 0) != 0) return;
            LogerHelper.Info(LogPrefix + " 引擎启动");
            DatabaseMigrator.EnsureDatabaseUpToDate();

            var activation = ActivationManager.Instance; // registers the pipe handlers
            activation.ActivationStateChanged += a => { if (a.IsLive) OnLive(); };
            NamedPipeServer.Start();
            activation.LoadActivationFromCache();

            PowerHeartbeatService.Initialize();
            EquipmentHealthMonitorService.Instance.Start();
            _ = FileDownloadManager.Instance.RestoreUnfinishedDownloadsAsync();
            if (GlobalStatics.islive) OnLive();

            _threads = new[]
            {
                Run("tick", () => { Tick(); return false; }, 1000),
                // A command whose file is not ready goes back on GlobalQueue1: one command per 200 ms.
                Run("GlobalQueue1", () => { Consume(GlobalQueue1.Dequeue(), ComputerWorks.DoCommand); return false; }),
                Run("GlobalQueue2", () => Consume(GlobalQueue2.Dequeue(), q =>
                {
                    if (!SqlJobs.sqlwork(q.sql, q.sqljobnumber)) AppLog.Warn($"SQL 任务 {q.sqljobnumber} 未成功: {q.sql}", LogPrefix);
                })),
                Run("GlobalQueue3", () => Consume(GlobalQueue3.Dequeue(), ToServer)),
                Run("GlobalQueue4", () => Consume(GlobalQueue4.Dequeue(), Download)),
            };
            AppLog.Info("引擎已启动", LogPrefix);
        }

        public static void Stop()
        {
            if (Interlocked.CompareExchange(ref _state, 2, 1) != 1) return;
            _stop.Set();
            foreach (var thread in _threads) thread.Join(5000);
            EquipmentHealthMonitorService.Instance.Stop();
            PowerHeartbeatService.OnShutdown();
            AppLog.Info("引擎已停止", LogPrefix);
        }

        /// <summary>Once the device is live (from the cache or on activation): the jobs of the live device.</summary>
        private static void OnLive()
        {
            if (Interlocked.Exchange(ref _live, 1) == 1) return;
            _ = ProcessBlockService.TryBlockingProcessesAsync(GlobalStatics.orgId, true);
            // "收到503或者开机启动后" the command plans are fetched, and the device's settings once with them.
            foreach (string fetch in Fetches.Keys) GetFromServer.EnqueueIfNotExists(fetch);
            var reports = DataReportService.Instance;
            reports.ReportAllPastData(Equip, Org);
            reports.ReportPcMonitorData(Equip);
            reports.ReportEquipmentInventory(Equip, Org);
            reports.ReportPowerLog();
        }

        private static void Tick()
        {
            DateTime now = DateTime.Now;
            string today = now.ToString("yyyy-MM-dd");
            if (today != GlobalStatics.todayDate)
            {
                bool turned = GlobalStatics.todayDate != null;
                GlobalStatics.todayDate = today;
                GlobalStatics.DataTimestampForZero = DateTimestampHelper.GetZeroTimestamp(now);
                GlobalStatics.DataTimestampStart = GlobalStatics.DataTimestampForZero + (long)new TimeSpan(8, 30, 0).TotalMilliseconds;
                if (turned)
                {
                    PcWorkTime.newdate = true;
                    PowerHeartbeatService.RecordDailyCheckin();
                    if (GlobalStatics.islive)
                    {
                        DataReportService.Instance.ReportAllPastData(Equip, Org);
                        DataReportService.Instance.ReportEquipmentInventory(Equip, Org);
                        DataReportService.Instance.ReportPowerLog();
                    }
                }
            }
            GlobalStatics.DataTimestamp = new DateTimeOffset(now).ToUnixTimeMilliseconds();

            GlobalStatics.Timeup();
            if (Take(ref GlobalStatics.Is10s)) { Sql("GetCommandsnow"); CheckCron.DoCron(); }
            // Is15s and Is30s start raised: the startup plans and the transfer files are checked at once.
            if (Take(ref GlobalStatics.Is15s) && !GlobalStatics.IsStopStartupTask) Sql("CheckStartupEquipPlanFileDownStatus");
            if (Take(ref GlobalStatics.Is30s)) Sql("CheckTransferFiles");
            if (Take(ref GlobalStatics.Is60s))
            {
                Sql("CheckCountDownIsOk");
                if (GlobalStatics.is60sClearPlanlist) CheckCron.commandPlanListModels.Clear();
                Sql("GetCommandPlanList");
                PcWorkTime.StartJob();
            }
            if (Take(ref GlobalStatics.Is3600s))
            {
                Sql("GetNetSpeed");
                Sql("getSqlSpeedDataToday");
                if (GlobalStatics.islive)
                {
                    DataReportService.Instance.ReportAllTodayData(Equip, Org);
                    DataReportService.Instance.ReportPcMonitorData(Equip);
                    DataReportService.Instance.ReportPowerLog();
                }
            }
        }

        /// <summary>
        /// The server calls that GlobalQueue3 items name: the command plans (also on 503), then what the UI and the
        /// engine read of the device's settings: the 505 passwords and modes, the 215 screensaver, the website lists,
        /// the boot card, the school name and the 511 disk freeze.
        /// </summary>
        private static readonly Dictionary<string, Action> Fetches = new Dictionary<string, Action>
        {
            [nameof(GetFromServer.GetEquipmentConfigurationInformationVORes)] = () => GetFromServer.GetEquipmentConfigurationInformationVORes(),
            [nameof(GetFromServer.GetIntelligentControl)] = () => GetFromServer.GetIntelligentControl(GlobalStatics.orgId),
            [nameof(GetFromServer.GetScreenProSetting)] = () => GetFromServer.GetScreenProSetting(GlobalStatics.equipmentId),
            [nameof(GetFromServer.GetWebsiteControl)] = () => GetFromServer.GetWebsiteControl(),
            [nameof(GetFromServer.GetEquipmentCard)] = () => GetFromServer.GetEquipmentCard(GlobalStatics.equipmentId),
            [nameof(GetFromServer.GetSchoolname)] = () => GetFromServer.GetSchoolname(GlobalStatics.orgId),
            [nameof(GetFromServer.GetIceMsg)] = () => GetFromServer.GetIceMsg(GlobalStatics.equipmentId),
        };

        private static void ToServer(MyQueueLink3 item)
        {
            if (Fetches.TryGetValue(item.webnumber, out Action fetch)) fetch();
            else AppLog.Warn($"代码中没有名为 {item.webnumber} 的服务器调用，丢弃 (data={item.data})", LogPrefix);
        }

        /// <summary>
        /// FileUpDownID is a file id, or "fileIds,planId" from CheckTransferFiles. A failed item leaves
        /// myQueueLink4ListAll so that the next poll queues it again (resuming from the local size).
        /// </summary>
        private static void Download(MyQueueLink4 item)
        {
            string[] parts = item.FileUpDownID.Split(',');
            var fileIds = parts.Length > 1 ? parts.Take(parts.Length - 1) : parts;
            bool ok = true;
            foreach (string fileId in fileIds.Where(id => id != ""))
                ok &= FileUpDown.DownloadFile(fileId, ComputerWorks.folderPath, item.fileSizeStart, out _, out _);
            MyQueueLink4.myQueueLink4List.Remove(item.FileUpDownID);
            if (!ok) MyQueueLink4.myQueueLink4ListAll.Remove(item.FileUpDownID);
        }

        private static bool Take(ref bool flag)
        {
            bool raised = flag;
            flag = false;
            return raised;
        }

        private static void Sql(string job) => GlobalQueue2.Enqueue(new MyQueueLink2 { sql = "", sqljobnumber = job });

        private static bool Consume<T>(T item, Action<T> handle) where T : class
        {
            if (item != null) handle(item);
            return item != null;
        }

        /// <summary>Runs step until Stop, waiting waitMs after each step that returns false (nothing more to do now).</summary>
        private static Thread Run(string name, Func<bool> step, int waitMs = 200)
        {
            var thread = new Thread(() =>
            {
                bool more;
                do
                {
                    try { more = step(); }
                    catch (Exception ex) { more = false; AppLog.Error(name + " 处理异常", ex, LogPrefix); }
                } while (!_stop.WaitOne(more ? 0 : waitMs));
            }) { IsBackground = true, Name = name };
            thread.Start();
            return thread;
        }
    }
}
