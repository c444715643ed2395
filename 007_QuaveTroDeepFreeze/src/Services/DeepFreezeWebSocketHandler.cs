/*
 * Parses a text command of the form ACTION:ids, such as FREEZE:1,3, and maps the numeric drive
 * codes to Windows letters. It passes the letters to the container-resolved IDeepFreezeService to
 * freeze or unfreeze, then reports the resulting protection state through FreezeReportManager.
 * Development mode, malformed input, no valid drives, a missing service or a driver that is not
 * ready each stop the command before any action. Exceptions are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaveTro.Infrastructure.Services;
using LogerHelper = WelriVan.Infrastructure.Services.LogerHelper;
using WelriVan.Infrastructure.Commons;
using Prism.Ioc;

namespace QuaveTro.DeepFreeze.Services
{
    public static class DeepFreezeWebSocketHandler
    {
        /// <summary>
        /// Maps the numeric codes sent by the server to drive letters. FreezeReportManager holds
        /// the inverse table, so the two must change together.
        /// </summary>
        private static readonly Dictionary<string, string> DriveCodeMapping = new Dictionary<string, string>
        {
            { "1", "C" }, { "2", "D" }, { "3", "E" }, { "4", "F" }, { "5", "G" }
        };

        public static void HandleCommand(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg)) return;
 
            // 开发模式隔离检查
            if (DevModeHelper.IsDevMode)
            {
                LogerHelper.Warn($"[开发模式-安全信标] 收到冰点指令 {msg}，为保护开发机，已直接拦截丢弃。");
                return;
            }

            try
            {
                LogerHelper.Info($"[冰点后台指令] 收到原始指令: {msg}");
                
                // 格式校验
                string[] parts = msg.Split(':');
                // Exactly one colon is required, so "FREEZE" alone or "FREEZE:1:2" is rejected.
                if (parts.Length != 2) {
                    LogerHelper.Error($"[冰点后台指令] 格式解析错误: {msg}", null);
                    return;
                }

                string action = parts[0].Trim().ToUpper();
                // Example: "freeze: 1, 3,,9" gives action FREEZE and ids " 1", " 3", "9", with the
                // empty entry dropped. After trimming, the ids map to C and E, and 9 is logged and
                // skipped.
                string[] driveIds = parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                
                var driveLetters = new List<string>();
                foreach (var code in driveIds)
                {
                    string id = code.Trim();
                    if (DriveCodeMapping.TryGetValue(id, out string letter))
                    {
                        driveLetters.Add(letter);
                    }
                    else
                    {
                        LogerHelper.Warn($"[冰点后台指令] 未知的盘符标识，已忽略: {id}");
                    }
                }

                if (!driveLetters.Any())
                {
                    LogerHelper.Warn("[冰点后台指令] 没有解析到有效的 Windows 盘符，操作中止。");
                    return;
                }

                // 获取核心服务实例
                var freezeService = ContainerLocator.Current.Resolve<IDeepFreezeService>();
                if (freezeService == null)
                {
                    LogerHelper.Error("[冰点后台指令] 无法解析 IDeepFreezeService，请检查模块是否已加载。", null);
                    return;
                }

                // 检查驱动态状态
                if (!freezeService.EnsureDriverInstalled())
                {
                    LogerHelper.Warn("[冰点后台指令] 驱动未就绪或正在分配解冻盘，当前冻结/解冻指令被拦截。");
                    return;
                }

                // 动作分发
                if (action == "FREEZE")
                {
                    LogerHelper.Info($"[冰点后台指令] 准备执行静默冻结，目标盘符: {string.Join(",", driveLetters)}");
                    freezeService.FreezeAndReboot(driveLetters);
                }
                else if (action == "UNFREEZE")
                {
                    LogerHelper.Info($"[冰点后台指令] 准备执行静默解冻，目标盘符: {string.Join(",", driveLetters)}");
                    freezeService.UnfreezeAndReboot(driveLetters);
                }
                else
                {
                    // An unrecognised action returns here, so no state report is sent.
                    LogerHelper.Error($"[冰点后台指令] 未知的动作指令: {action}", null);
                    return;
                }

                // 状态上报服务器
                string equipId = IsLive.equipmentId;
                var reportManager = new FreezeReportManager(freezeService);
                reportManager.ReportCurrentState(equipId);
            }
            catch (Exception ex)
            {
                LogerHelper.Error($"[冰点后台指令] 致命处理异常: {ex.Message}", ex);
            }
        }
    }
}
