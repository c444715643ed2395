/*
 * Runs a single background polling loop, reached only through the lazily created Instance, that
 * turns pending startup command plans into CommandPlanListModel objects for a caller-supplied
 * callback. StatTask cancels any earlier loop, stores the callback and starts the loop on a fresh
 * token; StopTask cancels the loop and clears both. Each pass reads ready plans through SQLUIJobs
 * and checks every "expression&fileIds&duration" segment of a plan's LoopCron and TaskTime against
 * the current time. It invokes the callback for segments in range and marks the plan finished. The
 * loop ends itself once no unfinished plan rows remain, or when the token is cancelled.
 */
using System;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using QuaveTro.Infrastructure.Models;
using WelriVan.Infrastructure.Models;
using QuaveTro.Infrastructure.Services;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    public class StartupSingleFetchEquipPlanService
    {
        /// <summary>
        /// Replaced on every StatTask and set to null by StopTask. Its token is the only signal the
        /// loop uses to stop.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly TimeRangeService _timeRangeService;
        /// <summary>
        /// Read each time a segment matches, so clearing it in StopTask makes any pass still
        /// running skip the callback.
        /// </summary>
        private Func<CommandPlanListModel, Task> _callback;

        /// <summary>
        /// Lazy creates the one instance thread-safely on first use of Instance, and the private
        /// constructor prevents any other instance.
        /// </summary>
        private static readonly Lazy<StartupSingleFetchEquipPlanService> _instance =
            new Lazy<StartupSingleFetchEquipPlanService>(() => new StartupSingleFetchEquipPlanService());
        public static StartupSingleFetchEquipPlanService Instance => _instance.Value;

        private StartupSingleFetchEquipPlanService()
        {
            _timeRangeService = new TimeRangeService();
        }

        public void StatTask(Func<CommandPlanListModel, Task> callback)
        {
            // Without this, a second StatTask call would leave the earlier loop running beside the
            // new one on its own token.
            StopTask(); // 确保旧任务已取消

            _callback = callback;
            _cts = new CancellationTokenSource();
            // The returned task is discarded, so an exception that escapes the loop is never
            // observed by the caller.
            _ = Task.Run(() => GetAndProcessPlanLoopAsync(_cts.Token), _cts.Token);
        }

        public void StopTask()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
                _callback = null;
            }
        }

        private async Task GetAndProcessPlanLoopAsync(CancellationToken token)
        {
            Console.WriteLine("尝试处理开机时强制接收的设备指令计划信息...");
            while (!token.IsCancellationRequested)
            {
                // Reset on each pass. It is 10 s when nothing is pending and 3 s after plans were
                // processed.
                int delay = 10000;
                try
                {
                    // 获取所有状态为“准备执行”且isFinish为“NO”的计划执行参数
                    var plans = SQLUIJobs.GetPendingReadyPlans();
                    if (plans.Count > 0)
                    {
                        delay = 3000;
                        foreach (var plan in plans)
                        {
                            await ProcessPlan(plan);
                        }

                        // 检查是否所有开机强制接收的计划已完成，若满足则退出线程
                        if (SQLUIJobs.AreAllStartupPlansFinished())
                        {
                            Console.WriteLine("所有开机强制接收执行的计划已完成，停止任务....");
                            LogerHelper.Info("所有开机强制接收执行的计划已完成，停止任务....");
                            // StopTask disposes the source of this loop's own token. The break
                            // that follows keeps the disposed token from being used again.
                            StopTask();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("轮询异常: " + ex.Message);
                }

                // If StopTask cancels the token during this wait, Task.Delay throws
                // OperationCanceledException. That ends the loop because the wait is outside the
                // try.
                await Task.Delay(delay, token);
            }
        }

        private async Task ProcessPlan(StartupEquipPlanInfo plan)
        {
            try
            {
                Console.WriteLine("计划ID: " + plan.PlanId + ", 名称: " + plan.PlanName + ", 类型: " + plan.CommandType);

                // 处理 loopCron 部分
                if (!string.IsNullOrEmpty(plan.LoopCron))
                {
                    // LoopCron and TaskTime are evaluated independently, so one plan can fire the
                    // callback from both parts in the same pass.
                    await ProcessLoopCron(plan);
                }

                // 处理 taskTime 部分
                if (!string.IsNullOrEmpty(plan.TaskTime))
                {
                    await ProcessTaskTime(plan);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("轮询开机强制接收并处理指令方法内部异常: " + ex.Message);
            }
        }

        private async Task ProcessLoopCron(StartupEquipPlanInfo plan)
        {
            try
            {
                // 将 | 划分的部分分割为列表
                var cronParts = plan.LoopCron.Split('|');

                foreach (var cronPart in cronParts)
                {
                    var splitA = cronPart.Split('&');
                    // Segments with fewer than three parts are skipped and do not mark the plan,
                    // and parts after the third are ignored. Example: "E&F&300" gives expression
                    // E, file ids F and duration "300".
                    if (splitA.Length < 3) continue; // 确保数据完整

                    var cronExpression = splitA[0];
                    var needDownFileIds = splitA[1];
                    var duration = splitA[2];

                    // A non-numeric duration or an unparsable cron makes TimeRangeService return
                    // false, which sends the segment to the else branch.
                    if (_timeRangeService.IsTimeWithinCronRange(cronExpression, duration))
                    {
                         //将这个线程所需参数转为CommandPlanListModel，便于后续执行
                        //插入指令队列表,下个处理程序线程来处理
                        var convertedPlan = ConvertToCommandPlan(plan, needDownFileIds, duration);
                        if (_callback != null)
                        {
                            // The callback is awaited before the plan is marked. If the callback
                            // throws, the catch below swallows it, the plan stays unfinished and
                            // it is fetched again on the next poll.
                            await _callback.Invoke(convertedPlan);
                        }

                        // 更新数据库状态表，避免重复触发
                        UpdatePlanStatusById(plan.IdPrimary, "YES");
                    }
                    else
                    {
                        // The plan is marked finished even when its time is out of range, so each
                        // plan gets one evaluation. A plan with no well-formed segment is never
                        // marked and comes back on every poll.
                        UpdatePlanStatusById(plan.IdPrimary, "YES");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ProcessLoopCron方法内部异常：{ex}");
            }
        }

        private async Task ProcessTaskTime(StartupEquipPlanInfo plan)
        {
            try
            {
                // 将 | 划分的部分分割为列表
                var taskParts = plan.TaskTime.Split('|');

                foreach (var taskPart in taskParts)
                {
                    var splitA = taskPart.Split('&');
                    if (splitA.Length < 3) continue; // 确保数据完整

                    var taskTimeExpression = splitA[0];  // 使用开始时间来表示该计划是否需要进行
                    var needDownFileIds = splitA[1];
                    var duration = splitA[2];

                    // Same flow as ProcessLoopCron, except that the first part is a fixed start
                    // time rather than a cron expression.
                    if (_timeRangeService.IsTimeWithinTaskTimeRange(taskTimeExpression, duration))
                    {
                        // 插入指令队列表,下个处理程序线程来处理
                        var convertedPlan = ConvertToCommandPlan(plan, needDownFileIds, duration);
                        if (_callback != null)
                        {
                            await _callback.Invoke(convertedPlan);
                        }

                        // 更新数据库状态表，避免重复触发
                        UpdatePlanStatusById(plan.IdPrimary, "YES");
                    }
                    else
                    {
                        UpdatePlanStatusById(plan.IdPrimary, "YES");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ProcessTaskTime方法内部异常：{ex}");
            }
        }

        /// <summary>
        /// 更新开机强制接收设备指令计划的执行状态（isFinish）
        /// </summary>
        /// <param name="idPrimary">计划ID（StartupEquipCommandPlanList的idPrimary字段，唯一标识）</param>
        /// <param name="status">目标状态（"YES"表示完成）</param>
        /// <returns>影响行数</returns>
        public static int UpdatePlanStatusById(int idPrimary, string status)
        {
            try
            {
                string updateSql = "UPDATE StartupEquipCommandPlanList SET isFinish = @isFinish WHERE idPrimary = @idPrimary";
                var parameters = new SQLiteParameter[]
                {
                    new SQLiteParameter("@isFinish", status),
                    new SQLiteParameter("@idPrimary", idPrimary)
                };

                // Returns the number of rows changed. It is 0 both when no row has this idPrimary
                // and on error.
                return SQLiteHelper.ExecuteNonQuery(updateSql, parameters);
            }
            catch (Exception ex)
            {
                LogerHelper.Error("更新计划状态错误：" + ex);
                return 0;
            }
        }

        private CommandPlanListModel ConvertToCommandPlan(StartupEquipPlanInfo plan,
            string needDownFileIds, string duration)
        {
            // msgContent joins the segment's file ids and duration with "-", so "F" and "300" give
            // "F-300". loopType carries a fixed marker text rather than a loop type value.
            return new CommandPlanListModel
            {
                id = plan.PlanId,
                planStatus = plan.PlanStatus,
                commandType = plan.CommandType,
                loopCron = plan.LoopCron,
                taskTime = plan.TaskTime,
                msgContent = needDownFileIds + "-" + duration,  //单个播发语音通知文件IDs + 播放时长
                fileIds = null,  // 开机强制接收设备指令计划无多个播发语音通知IDs
                enforce = null,  // 开机强制接收设备指令计划无强制接收参数
                loopType = "这是开机强制接收设备指令计划数据对象",  // 添加默认值
                orgId = null,  // 添加默认值
                msgPlayModel = null,  // 添加默认值
                msgPlayTimes = null,  // 添加默认值
            };
        }
    }
}
