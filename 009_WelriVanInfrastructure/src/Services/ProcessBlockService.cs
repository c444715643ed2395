/*
 * Fetches the organisation's list of programs to block from the API and applies it to the
 * ProcessBlocker singleton. TryBlockingProcessesAsync calls QueryProcessBlockListAsync, which
 * returns a success flag with trimmed names. On success, a non-empty list is mapped to executable
 * names by ProcessNameMapper and replaces the blocker's watch list, while an empty list stops
 * monitoring. A failed query leaves the blocker as it was. Messages go both to the console and to
 * LogerHelper at error level.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelriVan.Infrastructure.Services
{
    public static class ProcessBlockService
    {
        /// <summary>
        /// Shape of the JSON reply, filled by Json.NET by property name.
        /// </summary>
        private class BlockListResponse
        {
            public string code { get; set; }
            public List<BlockItem> data { get; set; }
            public string msg { get; set; }
        }

        private class BlockItem
        {
            public string id { get; set; }
            public string programName { get; set; }
        }
        /// <summary>
        /// Set only after a successful start-up query, so a failed one can be retried by a later
        /// initial call.
        /// </summary>
        private static bool _hasQueriedInitially = false;
        public static async Task TryBlockingProcessesAsync(string orgId, bool isInitial = false)
        {
            // isInitial 参数告诉方法，这次调用是不是“开机启动后的第一次”
            if (isInitial && _hasQueriedInitially) return;

            var (isSuccess, rawNames) = await QueryProcessBlockListAsync(orgId);

            if (!isSuccess)
            {
                Log(isInitial ? "开机启动进程拦截列表请求失败。" : "进程拦截列表请求失败，保持上次拦截服务状态不变。");
                return;
            }

            // 如果本次是开机第一次查询，标记为已查询
            if (isInitial) _hasQueriedInitially = true;

            // A successful reply with no names means nothing should be blocked, so any running
            // watcher is stopped.
            if (rawNames.Count == 0)
            {
                Log("接口返回空数组，没有要拦截的进程，终止进程拦截操作。");
                ProcessBlocker.Instance.StopMonitoring();
                return;
            }

            var mappedNames = Utils.ProcessNameMapper.MapToExecutableNames(rawNames);
            Log("以下进程将被拦截: " + string.Join(", ", mappedNames));

            ProcessBlocker.Instance.StartMonitoring(mappedNames);
        }

        private static async Task<(bool isSuccess, List<string> result)> QueryProcessBlockListAsync(string orgId)
        {
            string url = Commons.Constant.ApiBaseUrl + "api/v1/program-interception/pc/list";

            // 构建带超时的取消令牌（5秒）
            using (var cts = new CancellationTokenSource())
            {
                // The token is cancelled after 5 seconds; the OperationCanceledException branch
                // logs that case as a timeout.
                cts.CancelAfter(5000); // 5秒超时

                try
                {
                    Log($"正在查询接口，获取组织Id: {orgId}下的进程拦截列表...");

                    // 发送请求（传递取消令牌）

                    string responseJson = await Utils.HttpRequest.SendGetAsync(url, orgId, cts.Token);
                    var response = JsonConvert.DeserializeObject<BlockListResponse>(responseJson);

                    // Success needs code "00000" and a non-null data list; an empty list still
                    // counts as success and leads the caller to stop blocking. Blank names are
                    // dropped and the rest trimmed.
                    if (response?.code == "00000" && response.data != null)
                    {
                        var rawProcessNames = response.data
                            .Where(item => !string.IsNullOrWhiteSpace(item.programName))
                            .Select(item => item.programName.Trim())
                            .ToList();

                        Log($"成功获取到原始进程名列表: {string.Join(", ", rawProcessNames)}");
                        return (true, rawProcessNames);
                    }
                    else
                    {
                        Log($"接口返回异常状态码: {response?.code ?? "null"}，信息: {response?.msg ?? "无"}");
                        return (false, new List<string>());
                    }
                }
                catch (OperationCanceledException)
                {
                    Log("接口请求超时，任务取消。");
                }
                catch (Exception ex)
                {
                    Log($"接口请求异常: {ex.Message}");
                }
            }

            // Reached only from the two catch blocks, since both branches of the try return.
            return (false, new List<string>()); // 出错或超时时返回空列表
        }

        private static void Log(string message)
        {
            // The label inside the date format is copied through as literal text after the
            // timestamp.
            Console.WriteLine($"【{DateTime.Now:yyyy-MM-dd HH:mm:ss, 查询拦截进程列表}】 {message}");
            LogerHelper.Error("【查询拦截进程列表】 " + message);
        }

        /// <summary>
        /// 在控制台中打印当前拦截的进程列表
        /// </summary>
        /// <param name="processNames">已映射后的可执行文件名列表</param>
        public static void PrintBlockedProcesses(List<string> processNames)
        {
            // Null or empty lists log at info level; otherwise the list is logged at error level
            // with one " - name" line each.
            if (processNames == null || processNames.Count == 0)
            {
                LogerHelper.Info("当前无被拦截的进程。");
                return;
            }

            var logContent = $@"
                =====================【当前被拦截进程列表】=====================
                {string.Join(Environment.NewLine, processNames.Select(n => " - " + n))}
                ==================================================================
            ";
            LogerHelper.Error(logContent);
        }
    }
}
