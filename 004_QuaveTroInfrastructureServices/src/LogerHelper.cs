using log4net;
using log4net.Config;
using log4net.Repository;
using System;
using System.IO;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// 清晰分离日志路径与业务逻辑
    /// 只记录业务日志（log4net）
    /// 所有异常捕获，绝不崩溃
    /// 【log4net 初始化时设置 LogDir，后续所有地方统一使用相对路径变量】
    /// </summary>
    public class LogerHelper
    {
        private static ILog _LoggerInfo;
        private static readonly object _lockObj = new object();
        private static bool _isConfigured = false;

        /// <summary>
        /// Runs once per AppDomain, before the first use of any member.
        /// </summary>
        static LogerHelper()
        {
            InitLogConfig();
        }

        private static void InitLogConfig()
        {
            lock (_lockObj)
            {
                // Configuration runs at most once; if it threw, _isConfigured stays false and
                // LogInfo retries on later calls.
                if (_isConfigured) return;

                try
                {
                    string exeName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                    string appDir = baseDir;
                    // When running from a folder whose name ends in "UI", logs go under the parent
                    // folder so both processes share one tree.
                    if (baseDir.TrimEnd('\\').EndsWith("UI", StringComparison.OrdinalIgnoreCase))
                    {
                        appDir = Directory.GetParent(baseDir.TrimEnd('\\'))?.FullName ?? baseDir;
                    }

                    string centralRoot = @"Z:\";

                    string logDir;
                    if (Directory.Exists(centralRoot))
                    {
                        // Removes the drive root, so for example C:\App\ becomes Z:\App\log\<exe>
                        // when Z:\ exists.
                        string relativePath = appDir.Substring(Path.GetPathRoot(appDir).Length);
                        logDir = Path.Combine(centralRoot, relativePath, "log", exeName);
                    }
                    else
                    {
                        logDir = Path.Combine(appDir, "log", exeName);
                    }

                    // 这个变量是整个日志系统的“唯一真理”
                    log4net.GlobalContext.Properties["LogDir"] = logDir;

                    string confPath = Path.Combine(baseDir, "log4net.config");
                    var fileInfo = new FileInfo(confPath);

                    if (fileInfo.Exists)
                    {
                        // Watching the file means later edits to log4net.config are picked up
                        // without a restart.
                        XmlConfigurator.ConfigureAndWatch(fileInfo);
                    }
                    else
                    {
                        // With no file present, this reads the log4net section from the
                        // application config.
                        XmlConfigurator.Configure();
                    }

                    _isConfigured = true;
                }
                catch (Exception)
                {
                }
            }
        }

        private static ILog LogInfo
        {
            get
            {
                if (!_isConfigured) InitLogConfig();
                if (_LoggerInfo == null)
                {
                    _LoggerInfo = LogManager.GetLogger("loginfo");
                }
                return _LoggerInfo;
            }
        }

        /// <summary>
        /// Every logging call swallows its own exceptions, so a logging failure never reaches the
        /// caller.
        /// </summary>
        public static void Error(string msg = "出现异常", Exception ex = null)
        {
            try
            {
                if (LogInfo.IsErrorEnabled) LogInfo.Error(msg, ex);
            }
            catch { }
        }

        public static void Warn(string msg)
        {
            try
            {
                if (LogInfo.IsWarnEnabled) LogInfo.Warn(msg);
            }
            catch { }
        }

        public static void Info(string msg)
        {
            try
            {
                if (LogInfo.IsInfoEnabled) LogInfo.Info(msg);
            }
            catch { }
        }

        public static void Debug(string msg)
        {
            try
            {
                if (LogInfo.IsDebugEnabled) LogInfo.Debug(msg);
            }
            catch { }
        }
    }
}
