// ==========================================================
// 📁 Infrastructure/Services/TimeRangeEvaluator.cs
// 🧩 功能：统一处理 "there_week_time_range" 等时间格式解析
// ==========================================================
using System;
using QuaveTro.Infrastructure.Models;
using QuaveTro.Infrastructure.Utils;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// Checks "expression&amp;duration" segments joined by "|" against the current time through
    /// TimeRangeService; a blank expression or any exception gives false.
    /// </summary>
    public static class TimeRangeEvaluator
    {
        /// <summary>
        /// 根据 loopType（1=日,2=周,3=月,4=指定日期）判断是否位于任意一个时间范围内
        /// </summary>
        public static bool IsWithinAnyTimeRange(string rawExpression, int loopType)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(rawExpression)) return false;

                // 拆分多段表达式
                var segments = rawExpression.Split('|');
                foreach (var segment in segments)
                {
                    if (!segment.Contains("&")) continue;

                    var parts = segment.Split('&');
                    // A segment needs exactly two parts, unlike the three-part segments in
                    // StartupSingleFetchEquipPlanService. For "X&600|Y|A&B&C", only "X&600" is
                    // checked.
                    if (parts.Length != 2) continue;

                    var cronOrDate = parts[0].Trim();
                    var duration = parts[1].Trim();

                    bool inRange = false;

                    // loopType 1 to 3 use cron matching and 4 uses a fixed start time. Any other
                    // value never matches.
                    switch (loopType)
                    {
                        case 1: // 按天
                        case 2: // 按周
                        case 3: // 按月
                            // 循环计划（Cron）判断
                            inRange = new TimeRangeService().IsTimeWithinCronRange(cronOrDate, duration);
                            break;

                        case 4: // 指定日期
                            // 单次执行判断
                            inRange = new TimeRangeService().IsTimeWithinTaskTimeRange(cronOrDate, duration);
                            break;

                        default:
                            inRange = false;
                            break;
                    }

                    // Returns on the first segment in range, and the remaining segments are not
                    // evaluated.
                    if (inRange) return true;
                }

                // False when no segment matched, including when every segment was skipped.
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[IsWithinAnyTimeRange 异常] " + ex.Message);
                LogerHelper.Error("[IsWithinAnyTimeRange 异常] " + ex.Message);
                return false;
            }
        }
    }
}
