/*
 * Decides whether the current local time falls inside a window that starts at a cron occurrence or
 * at a parsed date and lasts a given number of seconds. Any parse failure returns false.
 */
using System;
using NCrontab;

namespace QuaveTro.Infrastructure.Services
{
    internal class TimeRangeService
    {
        public bool IsTimeWithinCronRange(string cronExpression, string durationInSeconds)
        {
            try
            {
                var now = DateTime.Now;
                // ? 替换为 *
                cronExpression = cronExpression.Replace("?", "*");

                // IncludingSeconds requires six fields, with seconds first.
                var schedule = CrontabSchedule.Parse(cronExpression, new CrontabSchedule.ParseOptions { IncludingSeconds = true });

                var duration = int.Parse(durationInSeconds);
                // Searching from now minus the duration finds the latest start whose window can
                // still contain now. Example: daily at 07:55:00, duration 300, now 07:57 gives a
                // search from 07:52, start 07:55 and end 08:00, so true. At 08:10 the search from
                // 08:05 finds the next day's 07:55, so false.
                var startTime = schedule.GetNextOccurrence(now.AddSeconds(-duration));
                var endTime = startTime.AddSeconds(duration);
                // 计算次数 —— 根据具体循环计划，判断当前时间是否为开始时间
                //如果和开始时间所差时间大于1个小时则认为任务已经执行，返回false 且 跳过执行时间  （这样明天上午7点55就不会执行）
                if (now > startTime.AddHours(1)) return false;

                // Cron是唯一的开始时间，所以下次出现的时间就是开机执行
                return now >= startTime && now <= endTime;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"IsTimeWithinCronRange方法异常: {ex}");
                return false;
            }
        }

        public bool IsTimeWithinTaskTimeRange(string taskTimeExpression, string durationInSeconds)
        {
            try
            {
                var now = DateTime.Now;
                // DateTime.Parse uses the current culture; an unparsable text throws and yields
                // false.
                var beginTime = DateTime.Parse(taskTimeExpression);
                var duration = int.Parse(durationInSeconds);

                // Example: begin 08:00 with duration 600 gives a window from 08:00 to 08:10.
                var calculatedTime = beginTime.AddSeconds(duration);

                // 计算次数 —— 根据具体循环计划，判断当前时间是否为开始时间
                //如果和开始时间所差时间大于1个小时则认为任务已经执行，返回false 且 跳过执行时间
                if (now > beginTime.AddHours(1)) return false;

                return now >= beginTime && now <= calculatedTime;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"IsTimeWithinTaskTimeRange方法异常: {ex}");
                return false;
            }
        }
    }
}
