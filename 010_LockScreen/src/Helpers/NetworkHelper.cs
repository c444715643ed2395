/*
 * Decides whether the machine is online in three steps of rising cost: the OS availability flag,
 * then a default gateway on an active non-loopback interface, then HEAD requests to three public
 * sites run in parallel. The first request that answers with a 2xx or 3xx status ends the check
 * with true and cancels the others. A shared 3.5-second timer ends the check with false. Any
 * exception along the way also yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace LockScreen.Helpers
{
    /// <summary>
    /// 网络状态检测帮助类
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// Upper bound in milliseconds for the whole URL stage; each request also has its own
        /// 2-second timeout.
        /// </summary>
        private const int GlobalHardTimeout = 3500; // 全局耗时限制，视区域内检查为短

        /// <summary>
        /// 异步检查是否有网络连接（快速优化版）
        /// 采用：硬件状态 + 网关 + 并发多URL检查
        /// </summary>
        /// <returns>是否有网络连接</returns>
        public static async Task<bool> IsNetworkAvailableAsync()
        {
            try
            {
                // 1. 基础硬件检查（纳秒级，不阻塞，约0秒）
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                // 2. 网关检查（属于同步读取，耗时极短，约0.1秒）
                if (!HasDefaultGateway())
                {
                    return false;
                }

                // 3. 并发URL检查（核心优化，解决卡顿）
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    // 定义要检查的URL列表
                    var urls = new[] { "http://www.baidu.com", "http://www.microsoft.com", "http://www.qq.com" };

                    // 创建并启动所有检查任务（任务在ThreadPool线程池中运行）
                    var checkTasks = urls.Select(url => CheckUrlWithHardTimeoutAsync(url, cts.Token)).ToList();

                    // 全局超时任务（3.5秒后强制超时）
                    var timeoutTask = Task.Delay(GlobalHardTimeout);

                    // 等待任意一个任务完成
                    while (checkTasks.Count > 0)
                    {
                        // The timer joins every WhenAny round, so it can win on any round, not
                        // only the first.
                        var completedTask = await Task.WhenAny(checkTasks.Cast<Task>().Concat(new[] { timeoutTask }));

                        // 如果超时任务先完成
                        if (completedTask == timeoutTask)
                        {
                            // 立即发送取消信号，强制中断所有正在检查的任务
                            cts.Cancel();
                            return false;
                        }

                        // 有URL检查结果完成
                        var completedUrlTask = (Task<bool>)completedTask;
                        // Removing the finished task lets the loop move on after a failure;
                        // otherwise WhenAny would keep returning the same completed task.
                        checkTasks.Remove(completedUrlTask);

                        // 如果有任何一个URL检查成功
                        if (await completedUrlTask)
                        {
                            // 立即发送取消信号，停止其他未完成的任务
                            cts.Cancel();
                            return true;
                        }
                    }

                    // 所有URL都失败了，或者剩余任务超时
                    return false;
                }
            }
            catch (Exception)
            {
                // 底层异常（如权限不足）—— 安全失败，返回离线状态
                return false;
            }
        }

        /// <summary>
        /// 带硬件级超时限制的URL检查
        /// </summary>
        private static async Task<bool> CheckUrlWithHardTimeoutAsync(string url, System.Threading.CancellationToken token)
        {
            // Moves the synchronous HttpWebRequest call onto the thread pool; the token given to
            // Task.Run also skips a delegate that has not started by the time cancellation
            // arrives.
            return await Task.Run(() =>
            {
                if (token.IsCancellationRequested)
                    return false;

                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);

                    // 极严苛的网络操作超时：建立连接和发送请求各 2 秒
                    request.Method = "HEAD";
                    request.Timeout = 2000;
                    request.ReadWriteTimeout = 2000;
                    // Because redirects are not followed, a 3xx reply itself counts as success
                    // below, with no extra round trip.
                    request.AllowAutoRedirect = false;

                    // 使用 using 确保即使请求被 Abort 也能正确释放资源
                    using (var regCallback = token.Register(() => request.Abort()))
                    {
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            // Success is any status from 200 through 399; GetResponse throws for
                            // 4xx and 5xx replies, so those end up in the catch.
                            return response.StatusCode >= HttpStatusCode.OK &&
                                   response.StatusCode < HttpStatusCode.BadRequest;
                        }
                    }
                }
                catch (Exception ex)
                {
                    (ex as WebException)?.Response?.Close();
                    // A WebException for an HTTP error status carries a response, which is closed
                    // above to release its connection.
                    return false;
                }
            }, token);
        }

        /// <summary>
        /// 检查网络接口是否有有效的默认网关
        /// </summary>
        private static bool HasDefaultGateway()
        {
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var ni in interfaces)
                {
                    // Loopback interfaces and interfaces that are not Up are skipped; one real
                    // gateway on any remaining interface is enough.
                    if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.OperationalStatus == OperationalStatus.Up)
                    {
                        var properties = ni.GetIPProperties();
                        foreach (var gateway in properties.GatewayAddresses)
                        {
                            // 过滤掉 0.0.0.0 这种无效网关
                            if (gateway.Address != null &&
                                gateway.Address.ToString() != "0.0.0.0" &&
                                gateway.Address.ToString() != "::")
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
                // If the interfaces cannot be read, that counts as having no gateway, so
                // IsNetworkAvailableAsync reports offline.
                return false;
            }
        }
    }
}
