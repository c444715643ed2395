/*
 * Checks machine health every five minutes while the live flag is set. Threshold breaches become a
 * stored abnormal state and reports to the platform. Each tick reads five metrics and adds
 * per-metric breach counts to today's row in a SQLite log table. It then runs a state machine kept
 * in a single-row state table. Three breaching ticks in a row mark the device abnormal, take two
 * points off today's health value and report the cause. Three clean ticks in a row clear the state
 * and report recovery. While the device is abnormal, a change in the set of breached metrics
 * triggers a new report, detected through a signature string held in memory.
 */
using System;
using System.Data;
using System.Threading;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Utils;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Report;

namespace WelriVan.Infrastructure.Services.DeviceMonitor
{
    public class EquipmentHealthMonitorService
    {
        private static readonly Lazy<EquipmentHealthMonitorService> _instance =
            new Lazy<EquipmentHealthMonitorService>(() => new EquipmentHealthMonitorService());

        public static EquipmentHealthMonitorService Instance => _instance.Value;

        private const string LogPrefix = "[设备健康监控]";
        /// <summary>
        /// Runs MonitorCallback on a thread-pool thread. The first tick comes one interval after
        /// Start, not at once.
        /// </summary>
        private System.Threading.Timer _monitorTimer;
        /// <summary>
        /// 300000 ms is five minutes, used as both the first delay and the period.
        /// </summary>
        private readonly int _intervalMs = 300000; // 每 5 分钟轮询一次
        private bool _isRunning = false;
        /// <summary>
        /// Kept in memory only, so it is empty after a restart. If the stored state is still
        /// abnormal, the next breaching tick that is at least the third in a row reports again.
        /// </summary>
        private string _lastReportedErrorSignature = string.Empty; // 记录最后一次发送的异常原因大类签名，避免重复发送

        // 阈值配置
        private const double CpuTempThreshold = 80.0;    // CPU温度 > 80 度
        /// <summary>
        /// Every limit is checked with &gt;=, so a value exactly at the limit, such as 80.0% disk
        /// use, counts as a breach.
        /// </summary>
        private const double DiskUsageThreshold = 80.0;  // 磁盘占用率 > 80%
        private const double MemoryUsageThreshold = 90.0; // 内存占用率 > 90%
        private const double CpuUsageThreshold = 85.0;   // CPU占用率 > 85%
        /// <summary>
        /// Standby duration is measured in minutes, so 720 is twelve hours.
        /// </summary>
        private const double StandbyDurationThreshold = 720.0; // 待机时间 > 720分钟 (12小时)

        /// <summary>
        /// Used in both directions: three breaching ticks in a row to turn abnormal, and three
        /// clean ticks in a row to turn normal again.
        /// </summary>
        private const int ConsecutiveThresholdCount = 3; // 连续三次阈值触发判定

        private EquipmentHealthMonitorService() { }

        /// <summary>
        /// 启动设备健康监控轮询
        /// </summary>
        public void Start()
        {
            // The flag keeps one timer per instance. Stop resets it, so Start can run again later.
            if (_isRunning) return;
            _isRunning = true;

            AppLog.Info($"设备健康监控服务已启动，轮询间隔：5分钟。", LogPrefix);
            _monitorTimer = new System.Threading.Timer(MonitorCallback, null, _intervalMs, _intervalMs);
        }

        /// <summary>
        /// 停止设备健康监控轮询
        /// </summary>
        public void Stop()
        {
            if (!_isRunning) return;
            _isRunning = false;

            // Stopping the timer does not cancel a tick already handed to Task.Run, which may
            // still finish after Stop returns.
            _monitorTimer?.Change(Timeout.Infinite, 0);
            _monitorTimer?.Dispose();
            _monitorTimer = null;

            AppLog.Info($"设备健康监控服务已停止。", LogPrefix);
        }

        /// <summary>
        /// 确保状态和统计数据在数据库中已初始化
        /// </summary>
        private void EnsureDatabaseRecordsExist(string today)
        {
            try
            {
                // 确保 BizEquipmentAbnormalState 单行记录初始化存在 (id = 1)
                string hasStateSql = "SELECT COUNT(*) FROM BizEquipmentAbnormalState WHERE id = 1";
                // HandleStateTransition only ever updates row id 1, so that row must exist.
                // Without it the update would change nothing.
                object stateCount = NewSqlHelper.ExecuteScalar(hasStateSql);
                if (Convert.ToInt32(stateCount) == 0)
                {
                    string insertStateSql = "INSERT INTO BizEquipmentAbnormalState (id, isAbnormal, consecutiveOverheatCount, consecutiveNormalCount) VALUES (1, 'NO', 0, 0)";
                    NewSqlHelper.ExecuteNonQuery(insertStateSql);
                }

                // 确保 BizEquipmentHealthLog 当天记录初始化存在
                string hasLogSql = "SELECT COUNT(*) FROM BizEquipmentHealthLog WHERE dateStr = @date";
                // Each day gets its own log row, starting at health 100 with zero counts. The
                // first tick of a new day creates it before the updates below refer to it.
                object logCount = NewSqlHelper.ExecuteScalar(hasLogSql, new[] { new System.Data.SQLite.SQLiteParameter("@date", today) });
                if (Convert.ToInt32(logCount) == 0)
                {
                    string insertLogSql = "INSERT INTO BizEquipmentHealthLog (dateStr, healthValue, cpuOverheatCount, diskOverloadCount, memoryOverloadCount, cpuUsageOverloadCount, standbyOverloadCount, isUp) " +
                                          "VALUES (@date, 100, 0, 0, 0, 0, 0, 'NO')";
                    NewSqlHelper.ExecuteNonQuery(insertLogSql, new[] { new System.Data.SQLite.SQLiteParameter("@date", today) });
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("确保数据库记录存在时异常", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 计时器周期性回调
        /// </summary>
        private void MonitorCallback(object state)
        {
            // 未开播（islive = false）时不采集、不上报
            if (!GlobalStatics.islive) return;
            // 异步运行采集计算
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The date key is taken once per tick, so every write in the tick goes to the
                    // same row even around midnight.
                    string today = DateTime.Now.ToString("yyyy-MM-dd");
                    EnsureDatabaseRecordsExist(today);

                    // 1. 采集指标
                    double cpuTemp = HardwareMetricsHelper.GetCpuTemperatureCelsius();
                    double diskUsage = HardwareMetricsHelper.GetDiskUsagePercent();
                    double memoryUsage = HardwareMetricsHelper.GetMemoryUsagePercent();
                    double cpuUsage = HardwareMetricsHelper.GetCpuUsagePercent();
                    double standbyDuration = HardwareMetricsHelper.GetRealStandbyDurationMinutes();

                    // 2. 判定单次异常
                    bool isCpuTempOverheat = cpuTemp >= CpuTempThreshold;
                    bool isDiskOverheat = diskUsage >= DiskUsageThreshold;
                    bool isMemoryOverheat = memoryUsage >= MemoryUsageThreshold;
                    bool isCpuUsageOverheat = cpuUsage >= CpuUsageThreshold;
                    bool isStandbyOverheat = standbyDuration >= StandbyDurationThreshold;

                    // A breach in any one metric makes the whole tick count as breaching for the
                    // state machine.
                    bool isAnyOverheat = isCpuTempOverheat || isDiskOverheat || isMemoryOverheat || isCpuUsageOverheat || isStandbyOverheat;

                    // 3. 超限记录。超限：记录当前进行了累计计数。未超限：不记录也不清零，只有下一次超限的时候累计计数器再 +1
                    if (isAnyOverheat)
                    {
                        // Counts grow only on breaching ticks. Clean ticks leave them as they are.
                        UpdateTodayExceedCounts(today, isCpuTempOverheat, isDiskOverheat, isMemoryOverheat, isCpuUsageOverheat, isStandbyOverheat);
                    }

                    // 4. 处理状态机判定与跳变
                    HandleStateTransition(today, isAnyOverheat, cpuTemp, diskUsage, memoryUsage, cpuUsage, standbyDuration);
                }
                catch (Exception ex)
                {
                    AppLog.Error("健康监控回调执行异常", ex, LogPrefix);
                }
            });
        }

        /// <summary>
        /// 更新当天各项超限累计计数
        /// </summary>
        private void UpdateTodayExceedCounts(string today, bool cpu, bool disk, bool memory, bool cpuUsage, bool standby)
        {
            try
            {
                // Only breached metrics get an increment clause. For CPU temperature plus memory,
                // the statement reads "SET cpuOverheatCount = cpuOverheatCount + 1,
                // memoryOverloadCount = memoryOverloadCount + 1, updatedAt = ...".
                string updateSql = "UPDATE BizEquipmentHealthLog SET ";
                if (cpu) updateSql += "cpuOverheatCount = cpuOverheatCount + 1, ";
                if (disk) updateSql += "diskOverloadCount = diskOverloadCount + 1, ";
                if (memory) updateSql += "memoryOverloadCount = memoryOverloadCount + 1, ";
                if (cpuUsage) updateSql += "cpuUsageOverloadCount = cpuUsageOverloadCount + 1, ";
                if (standby) updateSql += "standbyOverloadCount = standbyOverloadCount + 1, ";

                // TrimEnd removes the comma and space after the last clause before updatedAt is
                // appended. This string building relies on the caller passing at least one true
                // flag.
                updateSql = updateSql.TrimEnd(',', ' ') + ", updatedAt = datetime('now', 'localtime') WHERE dateStr = @date";

                NewSqlHelper.ExecuteNonQuery(updateSql, new[] { new System.Data.SQLite.SQLiteParameter("@date", today) });
            }
            catch (Exception ex)
            {
                AppLog.Error("更新当天超限次数失败", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 处理状态转换逻辑 (setAbnormal / setNormalAfterRepair) 与联动上报
        /// </summary>
        private void HandleStateTransition(string today, bool isAnyOverheat, double cpuTemp, double diskUsage,
                                           double memoryUsage, double cpuUsage, double standbyDuration)
        {
            try
            {
                // 读取当前状态
                string isAbnormal = "NO";
                int consecutiveOverheat = 0;
                int consecutiveNormal = 0;

                // The defaults NO, 0 and 0 apply when the row is missing.
                DataTable stateTable = NewSqlHelper.ExecuteQuery("SELECT isAbnormal, consecutiveOverheatCount, consecutiveNormalCount FROM BizEquipmentAbnormalState WHERE id = 1");
                if (stateTable.Rows.Count > 0)
                {
                    isAbnormal = stateTable.Rows[0][0].ToString();
                    consecutiveOverheat = Convert.ToInt32(stateTable.Rows[0][1]);
                    consecutiveNormal = Convert.ToInt32(stateTable.Rows[0][2]);
                }

                if (isAnyOverheat)
                {
                    // --- 当前超限判定 true ---
                    consecutiveNormal = 0;
                    // The counter keeps growing past three while breaches continue, so every later
                    // breaching tick re-enters the abnormal branch and compares signatures.
                    consecutiveOverheat++;

                    // Trace: breach, breach, breach gives counts 1, 2, 3. The third tick turns NO
                    // into YES, takes health from 100 to 98 and reports. A later breach with a
                    // different metric set reports again without a further deduction.
                    if (consecutiveOverheat >= ConsecutiveThresholdCount) // 连续三次
                    {
                        // 组合生成具体异常因素文字（大类原因）
                        string errorMsg = GenerateErrorMessage(cpuTemp, diskUsage, memoryUsage, cpuUsage, standbyDuration);
                        string errorSignature = GenerateErrorSignature(cpuTemp, diskUsage, memoryUsage, cpuUsage, standbyDuration);

                        if (isAbnormal == "NO")
                        {
                            // 状态从“正常”跳变为“异常”：扣2分，上报异常记录
                            isAbnormal = "YES";
                            // Health drops by two per transition, not per tick: 100 becomes 98,
                            // and 1 becomes 0, so the value never goes below zero.
                            AppLog.Warn($"[健康监控] 设备连续三次检测到指标超限，触发异常上报并扣分！", LogPrefix);

                            // 扣分公式：当天设备健康值扣减 2 点（大于等于 2 时扣除，否则直接记为 0 分）
                            NewSqlHelper.ExecuteNonQuery(
                                "UPDATE BizEquipmentHealthLog SET healthValue = CASE WHEN healthValue >= 2 THEN healthValue - 2 ELSE 0 END " +
                                "WHERE dateStr = @date",
                                new[] { new System.Data.SQLite.SQLiteParameter("@date", today) });

                            // 执行 reportEquipmentErrorLog 告警上报到平台
                            DataReportService.Instance.ReportEquipmentErrorLog(
                                () => GlobalStatics.equipmentId,
                                () => GlobalStatics.orgId,
                                errorMsg
                            );

                            // 记录这次上报的异常签名
                            _lastReportedErrorSignature = errorSignature;
                        }
                        else if (isAbnormal == "YES")
                        {
                            // 已经是异常状态，若异常签名发生变化，重新上报
                            if (_lastReportedErrorSignature != errorSignature)
                            {
                                // A re-report sends the new cause but leaves the health value
                                // alone.
                                AppLog.Warn($"[健康监控] 设备异常原因大类发生变化，重新触发异常上报：{errorMsg}", LogPrefix);

                                DataReportService.Instance.ReportEquipmentErrorLog(
                                    () => GlobalStatics.equipmentId,
                                    () => GlobalStatics.orgId,
                                    errorMsg
                                );

                                _lastReportedErrorSignature = errorSignature;
                            }
                        }
                    }
                }
                else
                {
                    // --- 当前超限判定 false ---
                    consecutiveOverheat = 0;
                    // A clean tick resets the breach run, so the sequence breach, breach, clean,
                    // breach never reaches three.
                    consecutiveNormal++;

                    // While the state is already normal, clean ticks only raise this counter and
                    // nothing is reported.
                    if (isAbnormal == "YES" && consecutiveNormal >= ConsecutiveThresholdCount)
                    {
                        // 状态从“异常”跳变为“正常”：触发上报解除异常
                        isAbnormal = "NO";
                        _lastReportedErrorSignature = string.Empty; // 重置签名缓存
                        AppLog.Info($"[健康监控] 设备连续三次检测到指标正常，触发解除异常上报！", LogPrefix);

                        DataReportService.Instance.ReportRemoveEquipmentError(
                            () => GlobalStatics.equipmentId
                        );
                    }
                }

                // 更新状态表
                string updateStateSql = "UPDATE BizEquipmentAbnormalState SET isAbnormal = @isAbnormal, consecutiveOverheatCount = @overheat, consecutiveNormalCount = @normal, updatedAt = datetime('now', 'localtime') WHERE id = 1";
                // State and both counters are written back on every tick, even when nothing
                // changed, so the next tick and a restarted process continue the same runs.
                NewSqlHelper.ExecuteNonQuery(updateStateSql, new[] {
                    new System.Data.SQLite.SQLiteParameter("@isAbnormal", isAbnormal),
                    new System.Data.SQLite.SQLiteParameter("@overheat", consecutiveOverheat),
                    new System.Data.SQLite.SQLiteParameter("@normal", consecutiveNormal)
                });
            }
            catch (Exception ex)
            {
                AppLog.Error("处理状态跳变失败", ex, LogPrefix);
            }
        }

        /// <summary>
        /// 生成异常大类签名（如 "CpuTemp,MemoryUsage"）
        /// </summary>
        private string GenerateErrorSignature(double cpuTemp, double diskUsage, double memoryUsage, double cpuUsage, double standbyDuration)
        {
            // Metrics are listed in a fixed order, so the same set always gives the same string.
            // For example, "CpuTemp,MemoryUsage" differs from "CpuTemp" and triggers a re-report.
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            if (cpuTemp >= CpuTempThreshold) parts.Add("CpuTemp");
            if (diskUsage >= DiskUsageThreshold) parts.Add("DiskUsage");
            if (memoryUsage >= MemoryUsageThreshold) parts.Add("MemoryUsage");
            if (cpuUsage >= CpuUsageThreshold) parts.Add("CpuUsage");
            if (standbyDuration >= StandbyDurationThreshold) parts.Add("StandbyDuration");
            return string.Join(",", parts);
        }

        /// <summary>
        /// 生成异常报文详情
        /// </summary>
        private string GenerateErrorMessage(double cpuTemp, double diskUsage, double memoryUsage, double cpuUsage, double standbyDuration)
        {
            // Uses the same limits as the signature and shows each value with one decimal. For
            // example, CPU use of 87.26% appears as 87.3%, and the parts are joined with a
            // full-width comma.
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            if (cpuTemp >= CpuTempThreshold) parts.Add($"CPU温度过高({cpuTemp:0.0}℃)");
            if (diskUsage >= DiskUsageThreshold) parts.Add($"磁盘占用率过高({diskUsage:0.0}%)");
            if (memoryUsage >= MemoryUsageThreshold) parts.Add($"内存占用率过高({memoryUsage:0.0}%)");
            if (cpuUsage >= CpuUsageThreshold) parts.Add($"CPU占用率过高({cpuUsage:0.0}%)");
            if (standbyDuration >= StandbyDurationThreshold) parts.Add($"待机时间过长({standbyDuration:0.0}分钟)");

            return string.Join("，", parts);
        }
    }
}
