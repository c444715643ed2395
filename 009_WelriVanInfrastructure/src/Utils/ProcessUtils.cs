/*
 * Starts executables and ends processes by name, logging each step through AppLog rather than
 * throwing. StartProcess checks the path first and launches it directly, without the shell.
 * KillProcesses strips an optional .exe suffix, finds every running process with that name, kills
 * each one and disposes every Process object it obtained. A failure for one process or name is
 * logged and does not stop the rest.
 */
using WelriVan.Infrastructure.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace WelriVan.Infrastructure.Utils
{
    public static class ProcessUtils
    {
        private const string LogPrefix = "[ProcessUtils]";

        /// <summary>
        /// 启动指定路径的可执行文件
        /// </summary>
        /// <param name="filePath">完整 exe 路径</param>
        /// <param name="arguments">启动参数（可选）</param>
        public static void StartProcess(string filePath, string arguments = null)
        {
            // A null or blank path returns without any log entry.
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                if (!File.Exists(filePath))
                {
                    AppLog.Error("启动失败，文件不存在: " + filePath, null, LogPrefix);
                    return;
                }

                // With UseShellExecute false, filePath must be an executable; documents or links
                // are not opened through file associations.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = arguments ?? string.Empty,
                    UseShellExecute = false
                };

                // 释放句柄，避免资源泄漏
                Process.Start(psi)?.Dispose();

                AppLog.Info("成功启动: " + filePath + " " + (arguments ?? ""), LogPrefix);
            }
            catch (Exception ex)
            {
                AppLog.Error("启动失败: " + filePath + "，异常: " + ex.Message, ex, LogPrefix);
            }
        }

        /// <summary>
        /// 结束指定名称的进程（不含 .exe 后缀）
        /// </summary>
        /// <param name="processNames">一个或多个进程名（不含 .exe）</param>
        public static void KillProcesses(params string[] processNames)
        {
            if (processNames == null || processNames.Length == 0)
                return;

            foreach (var rawName in processNames)
            {
                if (string.IsNullOrWhiteSpace(rawName))
                    continue;

                try
                {
                    // 防御处理：万一外部传入了 "QQMusic.exe"，自动去掉后缀
                    string pName = rawName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                        ? rawName.Substring(0, rawName.Length - 4)
                        : rawName;

                    // GetProcessesByName takes the name without extension and can return several
                    // processes, such as every running instance of one program.
                    Process[] procs = Process.GetProcessesByName(pName);

                    if (procs.Length == 0)
                        continue;

                    foreach (var proc in procs)
                    {
                        try
                        {

                            try
                            {
                                // HasExited can throw, for example when access to another user's
                                // process is denied; the inner catch logs that and moves on.
                                if (!proc.HasExited)
                                {
                                    AppLog.Info($"尝试终止进程: {proc.ProcessName} (PID: {proc.Id})", LogPrefix);
                                    proc.Kill();
                                    // Waits at most 2000 ms; the next log line is written after
                                    // the wait whether or not the process has ended by then.
                                    proc.WaitForExit(2000);
                                    AppLog.Info($"已成功终止: {proc.ProcessName} (PID: {proc.Id})", LogPrefix);
                                }
                            }
                            catch (Exception killEx)
                            {
                                AppLog.Error($"终止 PID {proc.Id} 失败: {killEx.Message}", killEx, LogPrefix);
                            }
                        }
                        finally
                        {
                            // Runs for every process, including ones that had already exited or
                            // could not be killed.
                            proc.Dispose();  // 确保句柄充分释放
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Errors from looking up a name are logged for that name, and the loop
                    // continues with the next one.
                    AppLog.Error("操作进程 '" + rawName + "' 时发生外层异常: " + ex.Message, ex, LogPrefix);
                }

            }
        }
    }
}
