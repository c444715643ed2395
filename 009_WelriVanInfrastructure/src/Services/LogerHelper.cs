using log4net;
using log4net.Config;
using System;
using System.IO;

namespace WelriVan.Infrastructure.Services
{
    /* 日志记录分级：
       1. Debug 用于辅助DEBUG程序流程之类的调试
       2. Info 用于系统运行到某个阶段里程碑(例如：关键的控制流，授权操作等)
       3. Warn 用于系统运行中，遇到的没设置属性的情况或者非致命性的问题，以便于加强有警觉的行为。
       4. Error 用于代码中包裹的但是又不想影响程序继续运行的异常 （隐患）
     */
    public class LogerHelper
    {
        //日志
        private static ILog _LoggerInfo;
        /// <summary>
        /// log4net is configured once, before the first log call: LogDir is log\&lt;exe&gt; under the
        /// program folder (its parent when the folder ends in "UI", so the UI and the engine share
        /// one tree), moved to the same relative path on Z:\ when that drive exists (Z:\ is kept
        /// out of the disk freeze), read by log4net.config in the program folder, which is watched
        /// for edits; without that file the application config is read.
        /// </summary>
        static LogerHelper()
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string appDir = baseDir.TrimEnd('\\', '/');
                if (appDir.EndsWith("UI", StringComparison.OrdinalIgnoreCase))
                    appDir = Directory.GetParent(appDir)?.FullName ?? appDir;
                if (Directory.Exists(@"Z:\")) appDir = Path.Combine(@"Z:\", appDir.Substring(Path.GetPathRoot(appDir).Length));
                log4net.GlobalContext.Properties["LogDir"] = Path.Combine(appDir, "log", System.Diagnostics.Process.GetCurrentProcess().ProcessName);

                var configFile = new FileInfo(Path.Combine(baseDir, "log4net.config"));
                if (configFile.Exists) XmlConfigurator.ConfigureAndWatch(configFile);
                else XmlConfigurator.Configure();
            }
            catch { }
        }
        private static ILog LogInfo
        {
            get
            {
                // The first call creates the "loginfo" logger only when no instance constructor
                // has already replaced it.
                if (_LoggerInfo == null)
                {
                    _LoggerInfo = LogManager.GetLogger("loginfo");
                }
                return _LoggerInfo;
            }
            set { _LoggerInfo = value; }
        }
        /// <summary>
        /// Constructing any instance replaces the shared static logger for every caller, not only
        /// this instance.
        /// </summary>
        public LogerHelper(Type type)
        {
            LogInfo = LogManager.GetLogger(type);
        }

        /**出现异常记录*/
        public static void Error(Exception ex = null)
        {
            Error("出现异常！", ex);
        }

        /// <summary>
        /// Logging failures are swallowed so an error path never throws a second exception.
        /// </summary>
        public static void Error(string msg = "出现异常", Exception ex = null)
        {
            try
            {
                if (LogInfo.IsErrorEnabled)
                {
                    LogInfo.Error(msg, ex);
                }
            }

            catch { }

        }


        public static void Warn(string msg)
        {
            try { LogInfo.Warn(msg); } catch { }
        }
        public static void Info(string msg)
        {
            try { LogInfo.Info(msg); } catch { }
        }
        public static void Debug(string msg)
        {
            try { LogInfo.Debug(msg); } catch { }
        }
    }

}
