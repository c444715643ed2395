/*
 * Uploads locally stored device data (health logs, error state, AI monitoring records, software
 * usage, hardware snapshots, inventory results, power logs and disk-protection state) to HTTP
 * endpoints, mostly as JSON POSTs through PostJsonToApi. Most public report methods wrap their
 * work in a Func<bool> and hand it to ExecuteOrQueue. ExecuteOrQueue runs the delegate once on the
 * thread pool. If the delegate returns false or throws, the same delegate goes onto a blocking
 * queue, where one long-running loop re-runs it after ten-second pauses until it succeeds.
 * Table-backed reports first select the dates still flagged as unreported, then walk each date in
 * id-ordered pages, and flip the flags only after the server accepts a page. The class is a lazily
 * created singleton whose constructor starts the retry loop, so every caller shares one queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite; // 确保引用 System.Data.SQLite 包
using System.Threading;
using System.Threading.Tasks;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.SQLite;
using WelriVan.Infrastructure.Services.DeviceMonitor;
using WelriVan.Infrastructure.Services.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using WelriVan.Infrastructure.Utils;
using System.Globalization;
using WelriVan.Infrastructure.Services.EquipmentInventory;
using WelriVan.Infrastructure.Services.GetPost;

namespace WelriVan.Infrastructure.Services.Report
{
    /// <summary>
    /// 数据上报服务（增强版），负责将本地数据同步至服务器。
    /// 核心特性：
    /// 1. 异步非阻塞调用
    /// 2. 自动重试队列（10秒间隔）
    /// 3. 分批上报 + ID 游标防死锁
    /// 4. 智能响应码处理（区分网络故障与业务错误）
    /// 5. 过期数据自动清理（3天）
    /// </summary>
    public class DataReportService
    {
        /// <summary>
        /// Rows per AI monitoring upload batch. ReportAiLogByPage splices it into the LIMIT clause,
        /// so a page holds at most 20 records.
        /// </summary>
        private const int AI_PAGE_SIZE = 20;

        /// <summary>
        /// Category string passed as the last argument to the AppLog calls in this class. It is
        /// separate from the bracketed per-task prefixes each method builds.
        /// </summary>
        private const string LogPrefix = "[数据上报服务]";

        #region 单例
        /// <summary>
        /// Guards creation of _instance inside Instance. _instance stays null until the first
        /// access.
        /// </summary>
        private static readonly object _lock = new object();
        private static DataReportService _instance;
        #endregion

        #region 任务名称常量
        /// <summary>
        /// Fixed task labels. Those handed to ExecuteOrQueue appear in its failure log line. The
        /// health, AI and software reports build their own labels with a range suffix instead.
        /// </summary>
        private const string TaskAllPastData = "全部历史数据上报";
        private const string TaskAllTodayData = "全部今日数据上报";
        private const string TaskAiMonitor = "AI监测数据上报";
        private const string TaskPcFixed = "设备静态信息上报";
        private const string TaskPcDynamic = "设备动态信息上报";
        private const string TaskSoftwareUsage = "软件使用数据上报";
        private const string TaskEquipmentHealth = "设备健康度上报";
        private const string TaskEquipmentError = "设备异常状态上报";
        private const string TaskEquipmentErrorRemove = "设备异常状态解除";
        private const string TaskEquipmentInventory = "设备资产盘点上报";
        private const string TaskPowerLog = "设备开关机日志上报";
        #endregion

        /// <summary>
        /// Pause, in milliseconds, that the retry loop takes after a task fails again, before
        /// putting it back on the queue. 10000 gives the ten-second cadence.
        /// </summary>
        private const int RETRY_INTERVAL_MS = 10000;
        /// <summary>
        /// Rows per software usage upload batch, used in the LIMIT clause of
        /// ReportSoftwareUsageByPage.
        /// </summary>
        private const int SOFTWARE_USAGE_PAGE_SIZE = 100;

        /// <summary>
        /// （备注：设备健康度上报 API 对接）
        /// 上报设备健康日志，查询本地未上报记录并逐天调用后端。
        /// 访问的 API 遵循规范，以 “/api/v1” 开头。
        /// </summary>
        /// <param name="getEquipId">获取设备唯一识别码的委托</param>
        /// <param name="getOrgId">获取单位ID的委托</param>
        /// <param name="range">指定上报范围（历史/今日）</param>
        public void ReportEquipmentHealthLog(Func<string> getEquipId, Func<string> getOrgId, ReportTimeRange range)
        {
            // The read-and-schedule step runs on the thread pool, so the caller returns at once.
            // Each unreported day then gets its own ExecuteOrQueue task, so one rejected day is
            // retried alone without holding back the others.
            Task.Run(() =>
            {
                string rangeStr = (range == ReportTimeRange.PAST) ? "历史" : "今日";
                string taskName = $"设备健康度上报-{rangeStr}";
                string logPrefix = $"[{taskName}]";

                AppLog.Info($"{logPrefix} 开始检查未上报的设备健康度...", LogPrefix);

                // 动态获取今天，防止跨天缓存导致 range 判断重叠或遗漏
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // PAST selects rows strictly before today and TODAY selects only today's row. Only
                // these two fixed operators are spliced into the SQL text; the date itself goes in
                // as a parameter.
                string compareOp = (range == ReportTimeRange.PAST) ? "<" : "=";

                // 1. 数据准备：先从本地 SQLite数据库 完全读出需要的实体类到内存中，杜绝交叉访问时序锁死
                var localDataList = new List<BizEquipmentHealthLog>();
                // Rows are copied into BizEquipmentHealthLog objects before any HTTP work starts.
                // The upload lambdas below work only on these in-memory copies and never read the
                // table again, so a retry resends the values captured here.
                try
                {
                    string query = $"SELECT dateStr, healthValue, cpuOverheatCount, diskOverloadCount, memoryOverloadCount, cpuUsageOverloadCount, standbyOverloadCount FROM BizEquipmentHealthLog WHERE dateStr {compareOp} @date AND isUp='NO'";
                    
                    // 使用 NewSqlHelper 查询并实体化为 DTO
                    var dt = NewSqlHelper.ExecuteQuery(query, new SQLiteParameter("@date", today));

                    // No unreported rows means nothing is queued and the run simply ends; no retry
                    // is scheduled.
                    if (dt.Rows.Count == 0)
                    {
                        AppLog.Debug($"{logPrefix} 没有需要上报的数据。", LogPrefix);
                        return;
                    }

                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        // Convert.ToInt32 throws on a NULL column value. That sends the whole read
                        // to the catch below and skips every row of this run.
                        localDataList.Add(new BizEquipmentHealthLog
                        {
                            DateStr = Convert.ToString(r["dateStr"]),
                            HealthValue = Convert.ToInt32(r["healthValue"]),
                            CpuOverheatCount = Convert.ToInt32(r["cpuOverheatCount"]),
                            DiskOverloadCount = Convert.ToInt32(r["diskOverloadCount"]),
                            MemoryOverloadCount = Convert.ToInt32(r["memoryOverloadCount"]),
                            CpuUsageOverloadCount = Convert.ToInt32(r["cpuUsageOverloadCount"]),
                            StandbyOverloadCount = Convert.ToInt32(r["standbyOverloadCount"])
                        });
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error($"{logPrefix} 查询本地历史健康度日志异常。", ex, LogPrefix);
                    // A failing query logs and ends the run without queueing anything. The rows
                    // stay flagged 'NO' for the next call.
                    return;
                }

                // 2. 执行请求：利用上述读出的纯内存 List 操作，彻底无交叉访问
                foreach (var log in localDataList)
                {
                    ExecuteOrQueue(() =>
                    {
                        // The id delegates are invoked on every attempt, including retries from
                        // the background loop. A device that receives its ids later is therefore
                        // picked up without rescheduling.
                        string equipId = getEquipId();
                        string orgId = getOrgId();
                        // Missing ids, or the 'NO' marker for an unactivated device, return false.
                        // The task then lands in the retry queue instead of posting.
                        if (string.IsNullOrEmpty(equipId) || string.IsNullOrEmpty(orgId) || equipId == "NO")
                            return false;

                        // ParseExact throws if the stored string is not in yyyy-MM-dd form.
                        // ExecuteOrQueue or the retry loop catches the exception and counts it as
                        // a failure.
                        DateTime logDate = DateTime.ParseExact(log.DateStr, "yyyy-MM-dd", null);
                        // logDate has an unspecified kind, so DateTimeOffset treats it as local
                        // time. The timestamp is therefore local midnight of that day in Unix
                        // milliseconds.
                        long dateTimestamp = new DateTimeOffset(logDate).ToUnixTimeMilliseconds();

                        // Every value is sent as a string. Each server field name is paired with
                        // the row property written next to it.
                        var payload = new Dictionary<string, string>
                        {
                            { "equipmentId",       equipId },
                            { "healthValue",       log.HealthValue.ToString() },
                            { "exceedThresholdValueTemperature", log.CpuOverheatCount.ToString() },
                            { "exceedThresholdValueCpu",         log.DiskOverloadCount.ToString() },
                            { "exceedThresholdValueUseDuration", log.MemoryOverloadCount.ToString() },
                            { "exceedThresholdValueCpuUsage",    log.CpuUsageOverloadCount.ToString() },
                            { "exceedThresholdValueStandby",     log.StandbyOverloadCount.ToString() },
                            { "dateStr",           logDate.ToString("yyyy/MM/dd") },
                            { "dateTimestamp",     dateTimestamp.ToString() },
                            { "orgId",             orgId }
                        };

                        const string apiPath = "/api/v1/bizEquipmentHealthLog";
                        // The leading slash is trimmed so the path is appended directly after the
                        // base address held in GlobalStatics.Shttp.
                        string url = $"{GlobalStatics.Shttp}{apiPath.TrimStart('/')}";
                        string finalPrefix = $"{logPrefix}[{log.DateStr}]";

                        // PostJsonToApi returns true both for a 00000 reply and for the listed
                        // fatal server messages, so either outcome ends retrying for this day.
                        bool isSuccess = PostJsonToApi(url, payload, finalPrefix);

                        // 打印上报结果
                        if (isSuccess)
                        {
                            AppLog.Info($"{finalPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", LogPrefix);

                            // 3. 写回修改项 (使用 NewSqlHelper)
                            if (range == ReportTimeRange.PAST || logDate.Date < DateTime.Now.Date)
                            {
                                string updateSql = "UPDATE BizEquipmentHealthLog SET isUp='YES', updatedAt=datetime('now', 'localtime') WHERE dateStr=@dateStr";
                                NewSqlHelper.ExecuteNonQuery(updateSql, new SQLiteParameter("@dateStr", log.DateStr));
                            }
                        }
                        else
                        {
                            AppLog.Error($"{finalPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", null, LogPrefix);
                        }

                        // This result decides whether ExecuteOrQueue or the retry loop queues the
                        // closure again.
                        return isSuccess;
                    }, taskName);
                }
            });
        }

        /// <summary>
        /// （备注：设备异常状态上报 API 对接）
        /// 上报设备异常状态到服务器。
        /// 访问的 API 遵循规范，以 “/api/v1” 开头。
        /// </summary>
        /// <param name="getEquipId">获取设备唯一识别码的委托</param>
        /// <param name="getOrgId">获取单位ID的委托</param>
        public void ReportEquipmentErrorLog(Func<string> getEquipId, Func<string> getOrgId, string errorMsg)
        {
            // Runs immediately on the thread pool. A false result re-queues this closure with the
            // same captured errorMsg, so a retry resends the identical message.
            ExecuteOrQueue(() =>
            {
                string equipId = getEquipId();
                // A missing or 'NO' equipment id returns false, keeping the report in the retry
                // queue until the device has a real id.
                if (string.IsNullOrEmpty(equipId) || equipId == "NO")
                    return false;

                var payload = new Dictionary<string, string>
                {
                    { "equipmentId",       equipId },
                    { "errorMsg",   errorMsg   }
                };

                const string apiPath = "/api/v1/bizEquipmentErrorLog";
                string url = $"{GlobalStatics.Shttp}{apiPath.TrimStart('/')}";
                string logPrefix = "[设备异常状态上报]";
                bool isSuccess = PostJsonToApi(url, payload, logPrefix);

                // 打印上报结果
                if (isSuccess)
                    AppLog.Info($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", LogPrefix);
                else
                    AppLog.Error($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", null, LogPrefix);

                return isSuccess;
            }, TaskEquipmentError);
        }


        /// <summary>
        /// 通知后端解除设备当前的异常状态。
        /// </summary>
        public void ReportRemoveEquipmentError(Func<string> getEquipId)
        {
            // Unlike the other reports, this one is a GET with no body, and the equipment id is
            // the last path segment.
            ExecuteOrQueue(() =>
            {
                string equipId = getEquipId();
                if (string.IsNullOrEmpty(equipId) || equipId == "NO")
                    return false;

                // The fixed path is trimmed of its leading slash and joined to
                // GlobalStatics.Shttp, and the id is appended after its trailing slash.
                string url = $"{GlobalStatics.Shttp}{"/api/v1/bizEquipmentErrorLog/status/ok/".TrimStart('/')}{equipId}";
                string logPrefix = "[设备异常状态解除]";

                try
                {
                    AppLog.Debug($"{logPrefix} 发送 GET 请求...", LogPrefix);

                    HttpHelper http = new HttpHelper();
                    string result = http.GetHttpResponse(url, 5000, 1, 5);

                    // An empty or whitespace reply is treated as a network failure and retried.
                    if (string.IsNullOrWhiteSpace(result)) return false;

                    var json = JObject.Parse(result);
                    string code = json["code"]?.ToString();
                    // Success depends only on the JSON code field being 00000. Any other code, or
                    // a missing field, returns false and is retried. A reply that is not JSON
                    // throws and is caught below.
                    if (code == "00000")
                    {
                        AppLog.Info($"{logPrefix} 解除异常请求成功。", LogPrefix);
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    AppLog.Error($"{logPrefix} 解除请求异常。", ex, LogPrefix);
                    return false;
                }
            }, TaskEquipmentErrorRemove);
        }

        /// <summary>
        /// （备注：AI监测日志上报 API 对接）
        /// 分页加载本地 AI 监测日志，并根据上报范围逐批处理上传到后端。
        /// 访问的 API 遵循规范，以 “/api/v1” 开头。
        /// </summary>
        /// <param name="getEquipId">获取设备唯一识别码的委托</param>
        /// <param name="getOrgId">获取单位ID的委托</param>
        /// <param name="range">指定上报范围（历史/今日）</param>
        public void ReportAiMonitorLog(Func<string> getEquipId, Func<string> getOrgId, ReportTimeRange range)
        {
            // The range suffix forms the task label, and the same label in brackets becomes the
            // log prefix inside the worker.
            string rangeStr = (range == ReportTimeRange.PAST) ? "历史" : "今日";
            string taskName = $"AI监测数据上报-{rangeStr}";
            // The closure calls ProcessAiMonitorLogInternal, so every retry re-reads the table
            // instead of resending a snapshot.
            ExecuteOrQueue(() => ProcessAiMonitorLogInternal(getEquipId, getOrgId, range, $"[{taskName}]"), taskName);
        }

        private bool ProcessAiMonitorLogInternal(Func<string> getEquipId, Func<string> getOrgId, ReportTimeRange range, string logPrefix)
        {
            // The ?. invocations turn a null delegate into a null id, which the check below then
            // rejects.
            string equipId = getEquipId?.Invoke();
            string orgId = getOrgId?.Invoke();

            // 如果设备未激活（equipId为NO），直接返回false进入重试，不降级，等待获得真实ID
            if (!GlobalStatics.islive || string.IsNullOrWhiteSpace(equipId) || equipId == "NO" || orgId == "NO")
            {
                AppLog.Debug($"{logPrefix} 设备未激活或参数无效(EquipId:{equipId}, OrgId:{orgId})，暂缓 AI 日志真实上报，进入静默重试等待。", LogPrefix);
                return false;
            }

            // Stays true only if paging completes for every date. One failed date makes the whole
            // task return false and be retried.
            bool overallSuccess = true;

            // 1. 获取需要处理的日期列表
            try
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                string compareOp = (range == ReportTimeRange.PAST) ? "<" : "=";

                AppLog.Debug($"{logPrefix} 正在查询待上报日期...", LogPrefix);
                // DISTINCT returns each unreported detection date once, and each date is then
                // paged separately. The comparison is made on the stored date strings.
                string dateSql = $"SELECT DISTINCT detectionDate FROM AiMonitorLog WHERE isReported = 'NO' AND detectionDate {compareOp} @date";
                var dtDates = NewSqlHelper.ExecuteQuery(dateSql, new SQLiteParameter("@date", today));

                // With no pending dates, cleanup still runs and the task reports success, so it is
                // not queued again.
                if (dtDates.Rows.Count == 0)
                {
                    AppLog.Debug($"{logPrefix} 没有需要上报的数据。", LogPrefix);

                    // 无论是否有待上报数据，都尝试执行本地清理
                    TryClearOldLogs(logPrefix);
                    return true;
                }

                AppLog.Info($"{logPrefix} 发现 {dtDates.Rows.Count} 天的数据待上报，开始处理...", LogPrefix);

                foreach (DataRow rowDate in dtDates.Rows)
                {
                    string targetDate = rowDate["detectionDate"].ToString();
                    // A failed date does not stop the loop; later dates are still attempted in
                    // this pass.
                    if (!ReportAiLogByPage(equipId, targetDate, logPrefix)) overallSuccess = false;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error($"{logPrefix} 主流程查询异常。", ex, LogPrefix);
                // A query failure returns false before cleanup. The task is queued, and cleanup
                // waits for a later pass that gets past this query.
                return false;
            }

            // 3. 上报完成后，执行本地数据清理（清理3天前已上报的数据）
            TryClearOldLogs(logPrefix);

            // Cleanup has already run whether or not some dates failed. Only the upload outcome
            // decides the return value.
            return overallSuccess;
        }

        /// <summary>
        /// 分页处理单个日期的上报
        /// </summary>
        /// <returns>是否成功处理了该日期的所有数据</returns>
        private bool ReportAiLogByPage(string equipId, string targetDate, string parentPrefix)
        {
            // The cursor starts below any id, and each page resumes after the largest id of the
            // previous page. With pending ids 1 to 45 and 20 rows a page, the loop reads 1–20,
            // 21–40 and 41–45, then an empty page ends it.
            long lastProcessedId = 0;
            string logPrefix = $"{parentPrefix}[{targetDate}]";

            // Ends on an empty page, or returns false on the first rejected page. In that case the
            // rejected page and all later rows of this date are left for the retry.
            while (true)
            {
                // SQL 增加 id > @lastId 条件解决死锁
                // 使用 eventTimestamp 替代 detectionTimestamp
                string pagedSql = $@"
                    SELECT id, category, data, eventTimestamp 
                    FROM AiMonitorLog 
                    WHERE isReported = 'NO' AND detectionDate = @date AND id > @lastId 
                    ORDER BY id ASC LIMIT {AI_PAGE_SIZE}";

                AppLog.Debug($"{logPrefix} 读取分页数据 (LastId > {lastProcessedId})...", LogPrefix);

                var dtLogs = NewSqlHelper.ExecuteQuery(pagedSql,
                    new SQLiteParameter("@date", targetDate),
                    new SQLiteParameter("@lastId", lastProcessedId));

                if (dtLogs.Rows.Count == 0)
                {
                    break;
                }

                // 构建批次
                var batchPayload = new List<AiMonitorItem>();
                var batchIds = new List<long>();

                foreach (DataRow row in dtLogs.Rows)
                {
                    // Each id is recorded for the status update and also becomes the cursor.
                    // Because rows are ordered by id, the last one is the page's largest.
                    long id = Convert.ToInt64(row["id"]);
                    int category = Convert.ToInt32(row["category"]);

                    // 使用 eventTimestamp
                    object tsObj = row["eventTimestamp"];

                    // eventTimestamp is sent as the text the stored value produces. The category
                    // goes through MapAiCategory before sending.
                    batchPayload.Add(new AiMonitorItem(
                        row["data"].ToString(),
                        MapAiCategory(category),
                        tsObj.ToString()
                    ));
                    batchIds.Add(id);

                    // 游标推进
                    lastProcessedId = id;
                }
                // The equipment id is appended to the report path, so the URL identifies the
                // device rather than each item.
                string apiPath = Constant.ApiBaseUrl + "api/v1/risk-monitoring/records/equipment/report/";
                string url = $"{apiPath}{equipId}";
                // The whole page goes out as one JSON array of AiMonitorItem objects.
                bool success = PostJsonToApi(url, batchPayload, logPrefix);

                // Only an accepted page is flagged as reported. Because PostJsonToApi also returns
                // true for fatal server messages, such a page is flagged as well and never resent.
                if (success)
                {
                    // 数据库更新放在这里，普通方法，不并发
                    UpdateAiStatus(batchIds, logPrefix);

                    // 打印上报结果
                    AppLog.Info($"{logPrefix} 上报结果: success={success}, 记录数: {batchPayload.Count} (Base64数据大，已忽略打印payload)", LogPrefix);
                }
                else
                {
                    // Returning here leaves this page and every later page of the date flagged
                    // 'NO', so the retried task starts again from them.
                    AppLog.Error($"{logPrefix} 上报结果: success={success}, 记录数: {batchPayload.Count} (Base64数据大，已忽略打印payload)", null, LogPrefix);
                    // 当前这一页上传失败，中断当前日期的处理，等待整体重试队列
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Flags a batch of AiMonitorLog rows as reported in one statement. The ids are longs read
        /// from the table, so the IN list holds only digits and commas, and an empty list returns
        /// before touching the database. A failure is logged but not rethrown, so the upload still
        /// counts as done and those rows, still 'NO', will be sent again.
        /// </summary>
        private void UpdateAiStatus(List<long> ids, string logPrefix)
        {
            if (ids.Count == 0) return;
            try
            {
                string idStr = string.Join(",", ids);
                string updateSql = $"UPDATE AiMonitorLog SET isReported = 'YES' WHERE id IN ({idStr})";
                NewSqlHelper.ExecuteNonQuery(updateSql);
            }
            catch (Exception ex)
            {
                AppLog.Error($"{logPrefix} [CRITICAL] 数据已上报服务器但本地状态更新失败!", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 清理本地过期记录：已上报且超过3天的 AI 监测日志，防止数据库文件无限膨胀
        /// </summary>
        private void TryClearOldLogs(string logPrefix)
        {
            // Deletes reported rows whose detection date is three days before today or older. A
            // run on the tenth of a month removes reported rows dated the seventh and earlier.
            // Unreported rows are never deleted. Errors are logged and swallowed, so cleanup
            // cannot fail the upload task.
            try
            {
                // 计算 3 天前的日期
                string cutoffDate = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");
                string deleteSql = "DELETE FROM AiMonitorLog WHERE isReported = 'YES' AND detectionDate <= @date";
                int rows = NewSqlHelper.ExecuteNonQuery(deleteSql, new SQLiteParameter("@date", cutoffDate));
                
                if (rows > 0)
                {
                    AppLog.Info($"{logPrefix} [CleanUp] 清理了 {rows} 条过期记录。", LogPrefix);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error($"{logPrefix} [CleanUp] 清理数据异常(已忽略)。", ex, LogPrefix);
            }
        }

        /// <summary>
        /// Passes categories 1 through 4 through unchanged and folds any other value, such as 0 or
        /// 7, into 1.
        /// </summary>
        private int MapAiCategory(int category)
        {
            switch (category)
            {
                case 1: return 1;
                case 2: return 2;
                case 3: return 3;
                case 4: return 4;
                default: return 1;
            }
        }

        #region 后台自动重试队列 (保持10秒间隔)

        /// <summary>
        /// Holds failed tasks as the same closures that failed. ExecuteOrQueue and the retry loop
        /// both add to it; only the retry loop takes from it.
        /// </summary>
        private readonly BlockingCollection<Func<bool>> _retryQueue = new BlockingCollection<Func<bool>>();
        /// <summary>
        /// Set by StartRetryThread so that a second call does not start another consumer.
        /// </summary>
        private bool _isRetryThreadRunning = false;

        /// <summary>
        /// Private, so instances come only from Instance. Building the singleton starts the retry
        /// loop.
        /// </summary>
        private DataReportService()
        {
            StartRetryThread();
        }
        #endregion
        /// <summary>
        /// Double-checked creation. The outer null test skips the lock once the instance exists.
        /// The inner test under _lock stops two racing first callers from each building an instance
        /// and starting two retry loops.
        /// </summary>
        public static DataReportService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null) _instance = new DataReportService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 尝试上报所有历史数据（非今天的数据）
        /// 包括：AI日志、软件使用数据、健康度日志等
        /// </summary>
        public void ReportAllPastData(Func<string> getEquipId, Func<string> getOrgId)
        {
            // Runs on the thread pool and only schedules work. Each of the three calls queues its
            // own task and returns, so the uploads run concurrently and this method reports
            // nothing about their outcome.
            Task.Run(() =>
            {
                AppLog.Info("[全部历史数据上报] 开始检查所有非今日数据...", LogPrefix);

                // 调用各个上报方法，传入 PAST 范围
                ReportAiMonitorLog(getEquipId, getOrgId, ReportTimeRange.PAST);
                ReportSoftwareUsage(getEquipId, getOrgId, ReportTimeRange.PAST);
                ReportEquipmentHealthLog(getEquipId, getOrgId, ReportTimeRange.PAST);
            });
        }

        /// <summary>
        /// 尝试上报所有今日数据
        /// 包括：AI日志、软件使用数据、健康度日志等
        /// </summary>
        public void ReportAllTodayData(Func<string> getEquipId, Func<string> getOrgId)
        {
            // Same flow as ReportAllPastData but with TODAY, so only rows dated today are picked.
            // Today's software usage and health rows are sent but stay unflagged until their date
            // has passed.
            Task.Run(() =>
            {
                AppLog.Info("[全部今日数据上报] 开始检查所有今日数据...", LogPrefix);

                // 调用各个上报方法，传入 TODAY 范围
                ReportAiMonitorLog(getEquipId, getOrgId, ReportTimeRange.TODAY);
                ReportSoftwareUsage(getEquipId, getOrgId, ReportTimeRange.TODAY);
                ReportEquipmentHealthLog(getEquipId, getOrgId, ReportTimeRange.TODAY);
            });
        }

        #region 核心调度
        /// <summary>
        /// The first attempt always runs on the thread pool, never on the caller's thread, and an
        /// exception counts as false. Only a failed first attempt touches the queue. From then on,
        /// the retry loop keeps re-running the closure until it returns true, with no attempt
        /// limit.
        /// </summary>
        private void ExecuteOrQueue(Func<bool> action, string taskName)
        {
            Task.Run(() =>
            {
                bool result = false;
                try
                {
                    result = action();
                }
                catch (Exception ex)
                {
                    AppLog.Error($"[{taskName}] 执行发生未捕获异常。", ex, LogPrefix);
                    result = false;
                }

                if (!result)
                {
                    // 失败仅入队，由后台线程处理重试
                    _retryQueue.Add(action);
                    AppLog.Info($"[{taskName}] 任务执行失败或未完成，已加入重试队列。", LogPrefix);
                }
            });
        }

        /// <summary>
        /// Starts one long-running consumer. GetConsumingEnumerable blocks while the queue is
        /// empty, and nothing here calls CompleteAdding, so the loop runs for the life of the
        /// process.
        /// </summary>
        private void StartRetryThread()
        {
            if (_isRetryThreadRunning) return;
            _isRetryThreadRunning = true;

            Task.Factory.StartNew(() =>
            {
                // Tasks are taken one at a time in queue order. A task that fails again sleeps
                // this single thread for ten seconds before being re-added at the back, so every
                // failure delays all waiting tasks. With three tasks that keep failing, each is
                // retried roughly every thirty seconds.
                foreach (var action in _retryQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        AppLog.Debug("[RetryThread] 唤醒，开始执行重试任务...", LogPrefix);

                        // 执行重试任务
                        bool results = action();

                        if (!results)
                        {
                            AppLog.Debug($"[RetryThread] 任务依旧失败，{RETRY_INTERVAL_MS / 1000}秒后重试。", LogPrefix);
                            // 放回队列，且等待 10秒
                            Thread.Sleep(RETRY_INTERVAL_MS);
                            _retryQueue.Add(action);
                        }
                        else
                        {
                            AppLog.Info("[RetryThread] 重试任务执行成功！", LogPrefix);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception escaping a task is treated like a failure: the same pause,
                        // then the closure goes back on the queue.
                        AppLog.Error("[RetryThread] 线程异常。", ex, LogPrefix);
                        // 异常发生时也需要让出线程资源
                        Thread.Sleep(RETRY_INTERVAL_MS);
                        _retryQueue.Add(action); // 重新入队
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
        #endregion

        #region 核心通信
        /// <summary>
        /// [重点技术改造] 稳健的 Post 发送
        /// 核心逻辑：
        /// 1. 只有当 HTTP 请求本身返回 Code != 00000 时，才判定为业务失败。
        /// 2. 如果 Response 为空或解析失败，判定为网络失败，必须重试。
        /// 3. 对明确的致命业务错误不重试。
        /// </summary>
        private bool PostJsonToApi(string url, object payload, string logPrefix)
        {
            // Decides "retry" versus "done" for every JSON upload. It returns true for code 00000,
            // or for a message containing one of the listed fatal phrases. It returns false for an
            // empty reply, a non-JSON reply (the parse throws into the catch), a missing code, or
            // any other error code.
            try
            {
                // Callers pass dictionaries, anonymous objects or lists, and Json.NET serializes
                // each by its keys or public properties.
                string jsonContent = JsonConvert.SerializeObject(payload);

                AppLog.Debug($"{logPrefix} 发送 POST 请求 (PayloadLen: {jsonContent.Length})...", LogPrefix);

                string responseStr = HttpRequest.SendPost(url, jsonContent);

                // 1. 检查空响应 (通常意味着超时、Socket断开、DNS解析失败)
                if (string.IsNullOrWhiteSpace(responseStr))
                {
                    AppLog.Error($"{logPrefix} 接口返回为空，视为网络故障。", null, LogPrefix);
                    return false;
                }

                // 2. 解析 JSON（解析失败由外层异常处理，需要重试）
                JObject jsonObj = JObject.Parse(responseStr);

                // 3. 检查业务 Code
                string code = jsonObj["code"]?.ToString();
                string msg = jsonObj["msg"]?.ToString();

                // Only the exact string 00000 counts as success. A reply without a code field
                // yields null and falls through to the failure path.
                if (code == "00000")
                {
                    AppLog.Debug($"{logPrefix} 接口返回成功 (00000)。", LogPrefix);
                    return true;
                }

                // 4. 处理业务失败
                AppLog.Error($"{logPrefix} 接口报错: Code={code}, Msg={msg}", null, LogPrefix);

                // === 致命错误处理规则 ===，特定错误不重试，停止Post重试
                if(msg!=null&& (msg.Contains("Data too long")
                    || msg.Contains("Data truncation")
                    || msg.Contains("设备不存在")
                    || msg.Contains("系统执行出错")
                    || msg.Contains("用户请求参数错误")))
                {
                    // Returning true for these messages makes callers treat the batch as
                    // delivered. Table-backed reports flag the rows, and the task leaves the retry
                    // cycle instead of repeating a request the server keeps refusing.
                    AppLog.Error($"{logPrefix} 致命业务错误，放弃本批次重试，避免死循环。", null, LogPrefix);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Transport errors and unparsable replies land here and are reported as retryable.
                AppLog.Error($"{logPrefix} 请求异常。", ex, LogPrefix);
                return false;
            }
        }
        #endregion

        #region 1. 设备监控数据上报

        /// <summary>
        /// 上报电脑监控数据（静态信息 + 动态信息）
        /// 使用队列机制，断网时将自动重试
        /// </summary>
        /// <param name="getEquipId">获取设备唯一识别码的委托</param>
        public void ReportPcMonitorData(Func<string> getEquipId)
        {
            // 1. 上报静态信息
            ExecuteOrQueue(() => ReportPcFixedInfoInternal(getEquipId), TaskPcFixed);

            // 2. 上报动态信息
            ExecuteOrQueue(() => ReportPcDynamicInfoInternal(getEquipId), TaskPcDynamic);
        }

        /// <summary>
        /// 动态信息上报（内部执行）- 返回 bool 供队列判断
        /// </summary>
        private bool ReportPcDynamicInfoInternal(Func<string> getEquipId)
        {
            // A null delegate gives a null id, which TryParseEquipId rejects.
            string equipId = getEquipId?.Invoke();

            // Besides requiring activation, the id must parse as a long, because this payload
            // carries it as a number.
            if (!TryParseEquipId(equipId, TaskPcDynamic, out long equipIdLong))
            {
                return false;
            }

            // The snapshot is taken on each attempt, so a retry sends current readings rather than
            // those of the failed try.
            var dynamicInfo = DeviceMonitorService.Instance.GetDynamicInfo();

            // 使用匿名类包装数据
            bool isSuccess = true;

            // 构建 Payload：设备动态信息
            var payload = new
            {
                equipmentId = equipIdLong,
                lastRunTime = dynamicInfo.LastUsedTime,
                systemVersion = dynamicInfo.CentralControlVersion,
                memoryUsage = dynamicInfo.MemoryUsagePercent,
                diskUsage = dynamicInfo.DiskUsagePercent,
                cpuTemperature = dynamicInfo.CpuTemperature,
                machineTemperature = dynamicInfo.MachineTemperature,
                cpuUsage = dynamicInfo.CpuUsagePercent,
                classRoomTemperature = dynamicInfo.ClassroomTemperature,
                classRoomHumidity = dynamicInfo.ClassroomHumidity,
                bluetoothValue = dynamicInfo.IsBluetoothEnabled
            };

            // This uses Constant.ApiBaseUrl, a different base from the GlobalStatics.Shttp used by
            // the health and error reports.
            string url = $"{Constant.ApiBaseUrl}api/v1/bizEquipment/pc/informationOfEquipment";
            string logPrefix = "[设备动态信息上报]";

            // The initial true is always overwritten here by the POST outcome.
            isSuccess = PostJsonToApi(url, payload, logPrefix);

            // 打印上报结果
            if (isSuccess)
                AppLog.Info($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", LogPrefix);
            else
                AppLog.Error($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", null, LogPrefix);

            return isSuccess;
        }

        /// <summary>
        /// 静态信息上报（内部执行）- 返回 bool 供队列判断
        /// </summary>
        private bool ReportPcFixedInfoInternal(Func<string> getEquipId)
        {
            string equipId = getEquipId?.Invoke();
            if (!TryParseEquipId(equipId, TaskPcFixed, out long equipIdLong))
            {
                return false;
            }
            // As with the dynamic report, the static snapshot is read fresh on every attempt.
            var staticInfo = DeviceMonitorService.Instance.GetStaticInfo();
            bool isSuccess = true;

            // 构建 Payload：设备静态信息
            var payload = new
            {
                equipmentId = equipIdLong,
                cpuModel = staticInfo.CpuModel,
                diskModel = staticInfo.DiskModel,
                diskTotalSize = staticInfo.DiskTotalSizeGb,
                memoryModel = staticInfo.MemoryModel,
                memoryTotalSize = staticInfo.MemoryTotalSizeGb,
                systemVersion = staticInfo.OpsVersion,
                machineModel = staticInfo.MachineModel,
                mcuVersion = staticInfo.McuVersion,
                firmwareVersion = staticInfo.FirmwareVersion,
                officeVersion = staticInfo.OfficeWpsVersion,
                snCode = staticInfo.OpsSerialNumber
            };

            string url = $"{Constant.ApiBaseUrl}api/v1/bizEquipment/pc/reportFixedInformationFrom";
            string logPrefix = "[设备静态信息上报]";

            isSuccess = PostJsonToApi(url, payload, logPrefix);

            // 打印上报结果
            if (isSuccess)
                AppLog.Info($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", LogPrefix);
            else
                AppLog.Error($"{logPrefix} 上报结果: success={isSuccess}, payload={JsonConvert.SerializeObject(payload)}", null, LogPrefix);

            return isSuccess;
        }
        /// <summary>
        /// Shared gate for the hardware reports. It returns false while the device is inactive, the
        /// id is blank or 'NO', or the id is not a whole number that fits in a long; equipIdLong is
        /// 0 whenever it returns false. The logPrefix argument is a task label and is wrapped in
        /// brackets here.
        /// </summary>
        private bool TryParseEquipId(string equipId, string logPrefix, out long equipIdLong)
        {
            equipIdLong = 0;

            if (!GlobalStatics.islive || string.IsNullOrWhiteSpace(equipId) || equipId == "NO")
            {
                AppLog.Debug($"[{logPrefix}] 设备未激活或设备ID无效，进入重试等待。EquipId={equipId}", LogPrefix);
                return false;
            }

            if (!long.TryParse(equipId, out equipIdLong))
            {
                AppLog.Error($"[{logPrefix}] 设备ID无法转换为 long: {equipId}", null, LogPrefix);
                return false;
            }

            return true;
        }
        #endregion

        #region 2. 软件使用数据上报 (重构版)

        /// <summary>
        /// 上报软件使用数据 (SoftwareUsage -> SaveSoftwareUsageFrom)
        /// range 指定历史 (PAST) 或 今日 (TODAY)。
        /// </summary>
        public void ReportSoftwareUsage(Func<string> getEquipId, Func<string> getOrgId, ReportTimeRange range)
        {
            string rangeStr = (range == ReportTimeRange.PAST) ? "历史" : "今日";
            string taskName = $"软件使用数据上报-{rangeStr}";
            ExecuteOrQueue(() => ProcessSoftwareUsageInternal(getEquipId, getOrgId, range, $"[{taskName}]"), taskName);
        }

        private bool ProcessSoftwareUsageInternal(Func<string> getEquipId, Func<string> getOrgId, ReportTimeRange range, string logPrefix)
        {
            // 1. 基础校验
            string equipId = getEquipId?.Invoke();
            // Unlike the AI upload, a blank org id also blocks this one, since it is copied into
            // every item.
            string orgId = getOrgId?.Invoke();

            // 如果设备未激活（equipId为NO），直接返回false进入重试，不降级，等待获得真实ID
            if (!GlobalStatics.islive || string.IsNullOrWhiteSpace(equipId) || equipId == "NO" || string.IsNullOrWhiteSpace(orgId) || orgId == "NO")
            {
                AppLog.Debug($"{logPrefix} 设备未激活或参数无效(EquipId:{equipId}, OrgId:{orgId})，暂缓上报，进入重试等待。", LogPrefix);
                return false;
            }

            bool overallSuccess = true;

            // 2. 日期查询循环
            try
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // 根据 range: PAST -> 小于今天, TODAY -> 等于今天
                string compareOp = (range == ReportTimeRange.PAST) ? "<" : "=";

                // Here the unreported flag is the integer 0. Dates come back in ascending order,
                // so older days are uploaded first.
                string dateSql = $"SELECT DISTINCT usageDate FROM SoftwareUsage WHERE isReported = 0 AND usageDate {compareOp} @date ORDER BY usageDate ASC";

                var dtDates = NewSqlHelper.ExecuteQuery(dateSql, new SQLiteParameter("@date", today));

                if (dtDates.Rows.Count == 0)
                {
                    AppLog.Debug($"{logPrefix} 没有需要上报的数据。", LogPrefix);
                    return true; // 无数据视为成功
                }

                AppLog.Info($"{logPrefix} 发现 {dtDates.Rows.Count} 天的软件使用数据待上报。", LogPrefix);

                foreach (DataRow rowDate in dtDates.Rows)
                {
                    string targetDate = rowDate["usageDate"].ToString();

                    // 执行分页上报
                    if (!ReportSoftwareUsageByPage(equipId, orgId, targetDate, logPrefix))
                    {
                        overallSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error($"{logPrefix} 主流程查询异常。", ex, LogPrefix);
                return false;
            }

            return overallSuccess;
        }

        private bool ReportSoftwareUsageByPage(string equipId, string orgId, string targetDate, string parentPrefix)
        {
            long lastProcessedId = 0;
            string logPrefix = $"{parentPrefix}[{targetDate}]";

            // Every item of this date carries the same timestamp, computed once from the date
            // string by DateTimestampHelper.
            long dateZeroTimestamp = DateTimestampHelper.GetZeroTimestamp(targetDate);
            // Decided once per call. Rows dated before today are flagged after upload; today's
            // rows are sent but left unflagged, so later runs send them again.
            bool shouldMarkAsReported = ShouldMarkAsReported(targetDate);

            while (true)
            {
                // 游标分页查询
                string pageSql = $@"
                    SELECT id, mappedTitle, usageCount, usageDuration, type, usageDate
                    FROM SoftwareUsage
                    WHERE isReported = 0 AND usageDate = @date AND id > @lastId
                    ORDER BY id ASC LIMIT {SOFTWARE_USAGE_PAGE_SIZE}";

                var dtUsage = NewSqlHelper.ExecuteQuery(pageSql,
                    new SQLiteParameter("@date", targetDate),
                    new SQLiteParameter("@lastId", lastProcessedId));

                if (dtUsage.Rows.Count == 0)
                {
                    break;
                }

                // 组装 Payload
                var batchPayload = new List<SoftwareUsageItem>();
                var batchIds = new List<long>();

                foreach (DataRow row in dtUsage.Rows)
                {
                    long id = Convert.ToInt64(row["id"]);
                    // usageDuration is divided by 60 in whole numbers before sending, so 125
                    // becomes 2 and 59 becomes 0.
                    long duration = Convert.ToInt64(row["usageDuration"]);
                    int usageCount = Convert.ToInt32(row["usageCount"]);
                    int type = Convert.ToInt32(row["type"]);

                    // Numbers are formatted with the invariant culture, so the strings do not
                    // depend on the machine's locale.
                    batchPayload.Add(new SoftwareUsageItem(
                        equipmentId: equipId,
                        softName: row["mappedTitle"].ToString(),
                        type: type.ToString(CultureInfo.InvariantCulture),
                        usageCount: usageCount.ToString(CultureInfo.InvariantCulture),
                        usageDuration: (duration / 60).ToString(CultureInfo.InvariantCulture),
                        runDate: row["usageDate"].ToString(),
                        dateTimestamp: dateZeroTimestamp.ToString(CultureInfo.InvariantCulture),
                        orgId: orgId
                    ));

                    batchIds.Add(id);
                    lastProcessedId = id; // 游标推进
                }

                string apiPath = Constant.ApiBaseUrl + "api/v1/bizProgramActivityLog";
                string url = apiPath;
                // Sends the page as a JSON array, with the equipment and org ids inside each item
                // rather than in the URL.
                bool success = PostJsonToApi(url, batchPayload, logPrefix);

                if (success)
                {
                    if (shouldMarkAsReported)
                    {
                        UpdateSoftwareUsageReportStatus(batchIds, logPrefix);
                    }
                    // 打印上报结果
                    AppLog.Info($"{logPrefix} 上报结果: success={success}, payload={JsonConvert.SerializeObject(batchPayload)}", LogPrefix);
                }
                else
                {
                    AppLog.Error($"{logPrefix} 上报结果: success={success}, payload={JsonConvert.SerializeObject(batchPayload)}", null, LogPrefix);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ordinal comparison works because zero-padded year-month-day strings sort in the same
        /// order as the days they name. A date stored in another format would compare by character
        /// codes alone.
        /// </summary>
        private static bool ShouldMarkAsReported(string usageDate)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            return string.CompareOrdinal(usageDate, today) < 0;
        }

        /// <summary>
        /// Same batch update as UpdateAiStatus, but for SoftwareUsage: the flag is the integer 1
        /// rather than 'YES', and updatedAt is stamped with local time. Failures are logged and not
        /// rethrown.
        /// </summary>
        private static void UpdateSoftwareUsageReportStatus(List<long> ids, string logPrefix)
        {
            if (ids.Count == 0) return;

            try
            {
                string idStr = string.Join(",", ids);
                // 更新 isReported 为 1
                string updateSql = $"UPDATE SoftwareUsage SET isReported = 1, updatedAt = datetime('now', 'localtime') WHERE id IN ({idStr})";
                NewSqlHelper.ExecuteNonQuery(updateSql);
            }
            catch (Exception ex)
            {
                AppLog.Error($"{logPrefix} [CRITICAL] 数据已上报服务器但本地 isReported 更新失败!", ex, LogPrefix);
            }
        }
        #endregion


        #region 5. 设备资产盘点数据上报 (PC 端，请求 /api/v1/equipment-inventory/pc/report)

        /// <summary>
        /// 盘点分类标准判定结果，是否达标 0=否 1=是。
        /// </summary>
        private readonly struct InventoryStandardFlags
        {
            /// <summary>
            /// Each of the three flags is written as 1 or 0 by BuildInventoryPayload.
            /// </summary>
            public readonly bool NetworkWhetherStandard;
            public readonly bool HardwareWhetherStandard;
            public readonly bool FluencyWhetherStandard;

            public InventoryStandardFlags(bool networkWhetherStandard, bool hardwareWhetherStandard, bool fluencyWhetherStandard)
            {
                NetworkWhetherStandard = networkWhetherStandard;
                HardwareWhetherStandard = hardwareWhetherStandard;
                FluencyWhetherStandard = fluencyWhetherStandard;
            }
        }

        /// <summary>
        /// Queues TryReportEquipmentInventoryOnce, which also serves callers that want one direct
        /// attempt and a bool back.
        /// </summary>
        public void ReportEquipmentInventory(Func<string> getEquipId, Func<string> getOrgId)
        {
            ExecuteOrQueue(() => TryReportEquipmentInventoryOnce(getEquipId, getOrgId), TaskEquipmentInventory);
        }

        /// <summary>
        /// 供队列与定时调用：单次尝试上报盘点（未达阈值/未激活则返回 false 待下次重试）。
        /// </summary>
        public bool TryReportEquipmentInventoryOnce(Func<string> getEquipId, Func<string> getOrgId)
        {
            // The try/catch lets direct callers get false instead of an exception.
            try
            {
                return ReportEquipmentInventoryInternal(getEquipId, getOrgId);
            }
            catch (Exception ex)
            {
                AppLog.Error("[设备资产盘点上报] 单次尝试未捕获异常。", ex, LogPrefix);
                return false;
            }
        }

        /// <summary>
        /// Steps run in order: activation check, then thresholds from the server, then local
        /// metrics measured against them, then one POST. Any failure before the POST returns false,
        /// so a retry reruns the whole sequence with fresh thresholds and metrics.
        /// </summary>
        private bool ReportEquipmentInventoryInternal(Func<string> getEquipId, Func<string> getOrgId)
        {
            string equipId = getEquipId?.Invoke();
            string orgId = getOrgId?.Invoke();
            if (!GlobalStatics.islive || string.IsNullOrWhiteSpace(equipId) || equipId == "NO" || string.IsNullOrWhiteSpace(orgId) || orgId == "NO")
            {
                AppLog.Debug("[设备资产盘点上报] 设备未激活或参数无效，等待重试。", LogPrefix);
                return false;
            }

            if (!TryLoadThresholds(orgId, out var th))
            {
                AppLog.Info("[设备资产盘点上报] 阈值接口未就绪，等待重试。", LogPrefix);
                return false;
            }

            // The broadband base value from the thresholds goes to the collector and is also used
            // in the network check.
            var metrics = EquipmentInventoryCollector.Collect(th.BroadbandValue);
            var flags = EvaluateStandardFlags(metrics, th);
            var payload = BuildInventoryPayload(equipId, metrics, flags);

            string apiPath = Constant.ApiBaseUrl + "api/v1/equipment-inventory/pc/report";
            string url = apiPath;
            string logPrefix = "[设备资产盘点上报]";

            bool ok = PostJsonToApi(url, payload, logPrefix);
            if (ok)
                AppLog.Info($"{logPrefix} 上报结果: success={ok}, payload={JsonConvert.SerializeObject(payload)}", LogPrefix);
            else
                AppLog.Error($"{logPrefix} 上报结果: success={ok}, payload={JsonConvert.SerializeObject(payload)}", null, LogPrefix);
            return ok;
        }

        /// <summary>
        /// th starts as a fresh settings object, so every path leaves a usable value. Returns false
        /// for an empty reply, a code other than 00000, or unparsable JSON. Returns true with the
        /// untouched defaults when data is missing, null or has no values, and true after
        /// ApplyFromApi otherwise.
        /// </summary>
        private static bool TryLoadThresholds(string orgId, out EquipmentThresholdSettings th)
        {
            th = new EquipmentThresholdSettings();
            string thresholdApi = Constant.ApiBaseUrl + "api/v1/equipment/threshold-setting/";
            string url = thresholdApi + orgId;
            string resp = HttpRequest.SendGetByFullUrl(url);
            if (string.IsNullOrWhiteSpace(resp))
                return false;
            try
            {
                var j = JObject.Parse(resp);
                if (j["code"]?.ToString() != "00000")
                    return false;
                var data = j.SelectToken("data");
                if (data == null || data.Type == JTokenType.Null || !data.HasValues)
                    return true;
                th.ApplyFromApi((JObject)data);
                return true;
            }
            catch (Exception ex)
            {
                // This path logs through LogerHelper rather than AppLog.
                LogerHelper.Error("[设备资产盘点上报] 解析阈值 JSON 失败 " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Computes the three pass/fail flags. Hardware and fluency start true, and any single
        /// failing check clears them.
        /// </summary>
        private static InventoryStandardFlags EvaluateStandardFlags(PcInventoryMetrics metrics, EquipmentThresholdSettings th)
        {
            // 网络传输是否达标 ：(上行传输速率+下行传输速率)/带宽基准值 >= 达标倍率 即为 1，否则为 0
            int broadbandValue = th.BroadbandValue <= 0 ? 50 : th.BroadbandValue;
            bool networkStandard = ((metrics.UpstreamNetworkSpeedCurent + metrics.DownstreamNetworkSpeedCurent) / broadbandValue >= th.BroadbandRate) ? true : false;

            // 硬件配置是否达标（一票否决制）
            bool hardwareStandard = true;
            // Age is the only hardware check where a larger value fails. The others fail when the
            // measured value is below the converted threshold.
            if (metrics.LifeValueCurent > th.LifeValue) hardwareStandard = false; // 设备使用年限
            // Threshold labels are converted to numbers first. An unknown label uses that
            // converter's default, such as four cores here.
            if (metrics.CpuCoresCurent < ConvertCoreStringToNumber(th.CpuCores)) hardwareStandard = false; // CPU核心数
            if (metrics.MemoryCapacityCurent < ConvertMemoryCapacity(th.MemoryCapacity)) hardwareStandard = false; // 内存容量
            if (metrics.SystemDiskCapacityCurent < ConvertSystemDiskCapacity(th.SystemDiskCapacity)) hardwareStandard = false; // 系统盘容量
            if (metrics.SystemVersionCurent < ConvertSystemVersion(th.SystemVersion)) hardwareStandard = false; // 系统版本
            if (metrics.ScreenSizeCurent < th.ScreenSize) hardwareStandard = false; // 屏幕尺寸
            if (metrics.CamerasCurent < th.Cameras) hardwareStandard = false;  // 摄像头总数量
            // A reading of 1080 passes a 720p or 1080p threshold but fails a 4k one, which
            // converts to 3840.
            if (metrics.CameraResolutionCurent < ConvertCameraResolution(th.CameraResolution)) hardwareStandard = false; // 摄像头分辨率

            // 流畅度是否达标
            bool fluencyStandard = true;
            // Fluency needs each reading to be strictly below its limit. A value equal to the
            // limit fails, for example a CPU use rate of 80 against a limit of 80.
            if (!(metrics.CpuUseRateCurent < th.CpuUseRate)) fluencyStandard = false;                 // CPU使用率
            if (!(metrics.SystemDiskUseRateCurent < th.SystemDiskUseRate)) fluencyStandard = false;   // 系统盘已使用空间占比
            if (!(metrics.MemoryDiskUseRateCurent < th.MemoryDiskUseRate)) fluencyStandard = false;   // 内存使用占比
            if (!(metrics.CpuTemperatureCurent < th.CpuTemperature)) fluencyStandard = false;         // 设备过热 (CPU温度)

            return new InventoryStandardFlags(networkStandard, hardwareStandard, fluencyStandard);
        }

        /// <summary>
        /// Flattens the metrics and flags into the request body. The system version reading fills
        /// three fields, and the booleans are sent as 1 or 0.
        /// </summary>
        private static Dictionary<string, object> BuildInventoryPayload(string equipmentId, PcInventoryMetrics m, InventoryStandardFlags f)
        {
            var payload = new Dictionary<string, object>
            {
                { "equipmentId", equipmentId },
                { "equipmentSystem", m.SystemVersionCurent }, // 与系统版本字段取相同的值
                { "networkTypeValue", m.NetworkTypeValueCurent },
                { "upstreamNetworkSpeed", m.UpstreamNetworkSpeedCurent },
                { "downstreamNetworkSpeed", m.DownstreamNetworkSpeedCurent },
                { "lifeValue", m.LifeValueCurent },
                { "cpuCores", m.CpuCoresCurent },
                { "memoryCapacity", m.MemoryCapacityCurent },
                { "systemDiskType", m.SystemDiskTypeCurent },
                { "systemDiskCapacity", m.SystemDiskCapacityCurent },
                { "systemVersion", m.SystemVersionCurent },
                { "opsVersion", m.SystemVersionCurent }, // 系统版本，暂时和 systemVersion 值相同
                { "screenSize", m.ScreenSizeCurent },
                { "cameras", m.CamerasCurent },
                { "cameraResolution", m.CameraResolutionCurent },
                { "cpuUseRate", m.CpuUseRateCurent },
                { "systemDiskUseRate", m.SystemDiskUseRateCurent },
                { "memoryDiskUseRate", m.MemoryDiskUseRateCurent },
                { "cpuTemperature", m.CpuTemperatureCurent },
                { "iceEnabled", m.IceEnabledCurent },
                { "popUpInterceptionEnabled", m.PopUpInterceptionEnabledCurent },
                { "violationWebsiteRestrictionsEnabled", m.ViolationWebsiteRestrictionsEnabledCurent },
                { "networkWhetherStandard", f.NetworkWhetherStandard ? 1 : 0 },
                { "hardwareWhetherStandard", f.HardwareWhetherStandard ? 1 : 0 },
                { "fluencyWhetherStandard", f.FluencyWhetherStandard ? 1 : 0 },
                { "fluencySecurity", DefaultFluencySecurity ? 1 : 0 }
            };
            return payload;
        }

        /// <summary>
        /// Always true, so fluencySecurity is always sent as 1.
        /// </summary>
        private const bool DefaultFluencySecurity = true;

        /// <summary>
        /// 转换CPU核心数
        /// </summary>
        /// <param name="coreString"></param>
        /// <returns></returns>
        private static int ConvertCoreStringToNumber(string coreString)
        {
            // Maps the threshold's core-count label to a number. Any label not listed, including
            // null, yields 4.
            return coreString switch
            {
                "双核" => 2,
                "四核" => 4,
                "八核" => 8,
                "十六核" => 16,
                "三十二核" => 32,
                _ => 4 // 默认值
            };
        }

        /// <summary>
        /// 转换内存容量
        /// </summary>
        /// <param name="coreString"></param>
        /// <returns></returns>
        private static int ConvertMemoryCapacity(string coreString)
        {
            // Unknown or null labels fall back to 4, the smallest listed capacity.
            return coreString switch
            {
                "4GB" => 4,
                "8GB" => 8,
                "16GB" => 16,
                "32GB" => 32,
                "64GB" => 64,
                _ => 4 // 默认值
            };
        }

        /// <summary>
        /// 转换系统盘容量
        /// </summary>
        /// <param name="coreString"></param>
        /// <returns></returns>
        private static int ConvertSystemDiskCapacity(string coreString)
        {
            // 1TB and 2TB convert to 1024 and 2048, so every value shares the GB scale. Unknown
            // labels become 64.
            return coreString switch
            {
                "64GB" => 64,
                "128GB" => 128,
                "256GB" => 256,
                "512GB" => 512,
                "1TB" => 1024,
                "2TB" => 2048,
                _ => 64 // 默认值
            };
        }

        /// <summary>
        /// 转换系统版本
        /// </summary>
        /// <param name="coreString"></param>
        /// <returns></returns>
        private static int ConvertSystemVersion(string coreString)
        {
            // Only the four listed labels convert; anything else is treated as 10.
            return coreString switch
            {
                "Win7" => 7,
                "Win8" => 8,
                "Win10" => 10,
                "Win11"=> 11,
                _ => 10 // 默认值
            };
        }
        /// <summary>
        /// 转换摄像头分辨率
        /// </summary>
        /// <param name="coreString"></param>
        /// <returns></returns>
        private static int ConvertCameraResolution(string coreString)
        {
            // Labels match case-sensitively: '4k' maps to 3840, while any other spelling falls
            // back to 720.
            return coreString switch
            {
                "720p" => 720,
                "1080p" => 1080,
                "4k" => 3840,
                _ => 720 // 默认值
            };
        }
        #endregion


        #region 7. 电脑开关机与屏保日志 (Power Log)
        public void ReportPowerLog()
        {
            // Reads the equipment and org ids straight from GlobalStatics on each attempt instead
            // of taking delegates.
            ExecuteOrQueue(() =>
            {
                // 未激活时不上报，留在重试队列（否则服务端的“设备不存在”会被当作成功而标记已上报）
                if (string.IsNullOrEmpty(GlobalStatics.equipmentId) || GlobalStatics.equipmentId == "NO") return false;
                // 获取待上报日志（最多 50 条）
                var logs = PowerLogRepository.GetPendingLogs(50);
                // Takes at most 50 pending logs per attempt. None pending counts as success and
                // ends the task, so logs beyond the first 50 wait for a later call of this method.
                if (logs == null || logs.Count == 0) return true;

                AppLog.Info($"[{TaskPowerLog}] 发现 {logs.Count} 条待上报开关机日志...", LogPrefix);

                string apiPath = GlobalStatics.Shttp + "api/v1/bizEquipmentOnOffLog";
                string url = apiPath;

                var successIds = new List<int>();
                bool allSuccess = true;

                // Each log is posted on its own, and a failure does not stop the loop.
                foreach (var log in logs)
                {
                    // 构建 DTO 字段
                    var payload = new
                    {
                        equipmentId = GlobalStatics.equipmentId,
                        onOffType = log.LogType,
                        dateTimestamp = log.DateTimestamp,
                        orgId = GlobalStatics.orgId,
                        createTime = log.CreateTime
                    };

                    // The prefix carries the log id, so each post's outcome can be traced to its
                    // record.
                    bool isSuccess = PostJsonToApi(url, payload, $"[{TaskPowerLog}-ID:{log.Id}]");

                    if (isSuccess)
                    {
                        successIds.Add(log.Id);
                    }
                    else
                    {
                        allSuccess = false;
                        // 不中断队列，继续发送下一个，直到所有尝试完毕
                    }
                }

                // 批量更新上传状态
                if (successIds.Count > 0)
                {
                    // Only accepted logs are marked, in a single call after the loop.
                    PowerLogRepository.MarkAsUploaded(successIds);
                    AppLog.Info($"[{TaskPowerLog}] 成功上报并标记 {successIds.Count} 条记录。", LogPrefix);
                }

                // Any single failure makes the whole closure retry. The retry fetches pending logs
                // again rather than resending this list.
                return allSuccess;
            }, TaskPowerLog);
        }
        #endregion

        #region 8. 冰点状态 (Deep Freeze)
        /// <summary>
        /// 上报各盘冰点状态：disks 为受保护盘的代码（C..G 为 "1".."5"，如 "1,3"），onOff 1 有盘受保护、0 无；
        /// 字段名同冰点查询接口（diskInformation）返回的 diskDrive / onOff。未激活时留在重试队列。
        /// </summary>
        public void ReportDeepFreezeStatus(Func<string> getEquipId, string disks, int onOff)
        {
            // The disks string and onOff value are captured once and resent unchanged on every
            // retry.
            ExecuteOrQueue(() =>
            {
                string equipId = getEquipId?.Invoke();
                if (string.IsNullOrEmpty(equipId) || equipId == "NO") return false;
                var payload = new { equipmentId = equipId, diskDrive = disks, onOff };
                // The POST result is the task result, so a refused or failed send keeps the task
                // queued.
                return PostJsonToApi($"{Constant.ApiBaseUrl}api/v1/diskInformation", payload, "[冰点状态上报]");
            }, "冰点状态上报");
        }
        #endregion
    }
}
