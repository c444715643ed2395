/*
 * Formats a log message with a prefix and sends it, depending on AppConfig.IsDevMode, either to
 * the debugger output with a timestamp or to LogerHelper at the matching level. All four public
 * methods funnel into Write, and Debug also returns early outside dev mode.
 */
using System;
using System.Diagnostics;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Services;

namespace WelriVan.Infrastructure.Logging
{
    /// <summary>
    /// 统一日志门面：
    /// - 开发版：Debug.WriteLine（Output 窗口）
    /// - 发布版：走 log4net
    /// 所有服务类日志统一通过本类输出，方便全局筛选 [Module] 前缀定位问题
    /// </summary>
    public static class AppLog
    {
        private const string DefaultPrefix = "[Module]";

        /// <summary>
        /// A null prefix means the default tag, while an empty or whitespace prefix drops the tag:
        /// Info("ready") logs "[Module] ready", but Info("ready", "") logs "ready".
        /// </summary>
        private static void Write(string message, LogLevel level = LogLevel.Info, Exception ex = null, string prefix = null)
        {
            // 自动加上模块前缀
            var fullMessage = prefix ?? DefaultPrefix;
            var finalMessage = string.IsNullOrWhiteSpace(fullMessage) ? message : $"{fullMessage} {message}";

            // The mode is read on every call, so changing it at run time changes where the next
            // message goes.
            if (AppConfig.IsDevMode)
            {
                // 开发版：输出到 Output 窗口
                var tag = $"[{DateTime.Now:HH:mm:ss.fff}] [{level.ToString().ToUpper()}] {finalMessage}";
                // In dev mode the exception's message and stack trace are appended to the same
                // text.
                if (ex != null)
                {
                    tag += $"\nException: {ex.Message}\n{ex.StackTrace}";
                }
                // Fully qualified because inside this class the bare name Debug refers to the
                // AppLog.Debug method.
                System.Diagnostics.Debug.WriteLine(tag);
            }
            else
            {
                // 发布版：走 log4net
                switch (level)
                {
                    // Only the Error branch passes the exception on; a level outside these four
                    // logs nothing.
                    case LogLevel.Debug:
                        LogerHelper.Debug(finalMessage);
                        break;
                    case LogLevel.Info:
                        LogerHelper.Info(finalMessage);
                        break;
                    case LogLevel.Warn:
                        LogerHelper.Warn(finalMessage);
                        break;
                    case LogLevel.Error:
                        LogerHelper.Error(finalMessage, ex);
                        break;
                }
            }
        }

        /// <summary>
        /// 调试日志（仅开发版输出，发布版静默）
        /// </summary>
        public static void Debug(string message, string prefix = null)
        {
            // This early return means Write's non-dev Debug branch is never reached through this
            // method.
            if (!AppConfig.IsDevMode) return;
            Write(message, LogLevel.Debug, prefix: prefix);
        }

        /// <summary>
        /// 一般信息日志
        /// </summary>
        public static void Info(string message, string prefix = null)
            => Write(message, LogLevel.Info, prefix: prefix);

        /// <summary>
        /// 警告日志
        /// </summary>
        public static void Warn(string message, string prefix = null)
            => Write(message, LogLevel.Warn, prefix: prefix);

        /// <summary>
        /// 错误日志（可附带异常对象）
        /// </summary>
        public static void Error(string message, Exception ex = null, string prefix = null)
            => Write(message, LogLevel.Error, ex, prefix);
    }
}
