using System;
using System.Collections.Generic;
using System.Data.SQLite;
using NCrontab;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 指令计划的定时判断。commandPlanListModels 由 SqlJobs.GetCommandPlanList 从 EquipmentCommandPlanList 载入
    /// （启用且由 UI 执行的计划，多段 loopCron 已按 '|' 拆成多项），503 指令清空后重新拉取。
    /// </summary>
    public class CheckCron
    {
        public static List<CommandPlanListModel> commandPlanListModels = new List<CommandPlanListModel>();

        private static DateTime _lastCheck = DateTime.Now;

        /// <summary>
        /// 找出自上次检查以来到点的计划，各写一条交给 UI 的 DownCommands 指令（code 为 commandType，msg 为计划 id）。
        /// </summary>
        public static void DoCron()
        {
            DateTime last = _lastCheck, now = DateTime.Now;
            _lastCheck = now;
            foreach (var plan in commandPlanListModels.ToArray())
            {
                if (!IsDue(plan, last, now)) continue;
                NewSqlHelper.ExecuteNonQuery(
                    "INSERT INTO DownCommands (code, msg, sendId, receiveId, serverorui) VALUES (@code, @msg, '', '', 'UI')",
                    new SQLiteParameter("@code", plan.commandType), new SQLiteParameter("@msg", plan.id));
            }
        }

        /// <summary>
        /// loopCron 为带秒的 cron（"0 0 8 * * ?"，'?' 按 '*' 处理），taskTime 为指定时刻；'&amp;' 之后是文件 id。
        /// 有 loopCron 时看其在 (last, now] 内是否触发，否则看 taskTime 是否落在其中。
        /// </summary>
        private static bool IsDue(CommandPlanListModel plan, DateTime last, DateTime now)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(plan.loopCron))
                {
                    string cron = plan.loopCron.Split('&')[0].Trim().Replace('?', '*');
                    var schedule = CrontabSchedule.Parse(cron, new CrontabSchedule.ParseOptions { IncludingSeconds = true });
                    return schedule.GetNextOccurrence(last) <= now;
                }
                return DateTime.TryParse(plan.taskTime?.Split('&')[0], out DateTime at) && at > last && at <= now;
            }
            catch (Exception ex)
            {
                AppLog.Error($"计划 {plan.id} 的时间表达式无法解析: {plan.loopCron}", ex, "[CheckCron]");
                return false;
            }
        }
    }
}
