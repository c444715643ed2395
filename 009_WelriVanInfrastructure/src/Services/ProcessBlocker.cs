/*
 * Kills newly started processes whose names are on a watch list, using a WMI process-creation
 * watcher. StartMonitoring stops any previous watcher, replaces the list and starts a fresh
 * watcher. OnProcessStarted is raised for each new process and kills it by id when its name is on
 * the list. One lock guards the list and the watcher, and the single instance is created lazily.
 * Processes already running when monitoring starts are untouched, since only creation events are
 * watched.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace WelriVan.Infrastructure.Services
{
    public class ProcessBlocker : IDisposable
    {
        private static readonly Lazy<ProcessBlocker> _instance = new Lazy<ProcessBlocker>(() => new ProcessBlocker());
        public static ProcessBlocker Instance => _instance.Value;

        /// <summary>
        /// Matches names case-insensitively, e.g. NOTEPAD.EXE matches notepad.exe; StartMonitoring
        /// replaces the set rather than modifying it.
        /// </summary>
        private HashSet<string> _forbiddenProcesses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private ManagementEventWatcher _startWatcher;
        private readonly object _lock = new object();

        private ProcessBlocker() { } // 私有构造防止外部实例化

        /// <summary>
        /// 开始监听指定进程名
        /// </summary>
        public void StartMonitoring(IEnumerable<string> processNames)
        {
            lock (_lock)
            {
                // The lock is re-entrant, so calling StopMonitoring while holding it does not
                // deadlock; this keeps at most one watcher active.
                StopMonitoring(); // 先停止之前的监听

                _forbiddenProcesses = new HashSet<string>(processNames, StringComparer.OrdinalIgnoreCase);

                // WITHIN 1 makes WMI poll for new Win32_Process instances every second, so a
                // listed program can run briefly before it is killed.
                var query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Process'");
                _startWatcher = new ManagementEventWatcher(query);
                _startWatcher.EventArrived += OnProcessStarted;
                _startWatcher.Start();

                Log("[ProcessBlocker] 开始进程拦截监听.\n");
            }
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void StopMonitoring()
        {
            lock (_lock)
            {
                if (_startWatcher != null)
                {
                    // The handler is detached, the watcher stopped and disposed, and the field
                    // cleared so a repeated call does nothing.
                    _startWatcher.EventArrived -= OnProcessStarted;
                    _startWatcher.Stop();
                    _startWatcher.Dispose();
                    _startWatcher = null;
                    Log("[ProcessBlocker] 停止进程拦截监听.");
                }
            }
        }

        private void OnProcessStarted(object sender, EventArrivedEventArgs e)
        {
            // Name is the executable file name such as notepad.exe, which is why
            // ProcessBlockService maps names to executable names first.
            var target = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            string processName = target["Name"]?.ToString();
            uint pid = (uint)target["ProcessId"];

            if (string.IsNullOrEmpty(processName))
                return;

            lock (_lock)
            {
                // Read under the lock because StartMonitoring may swap the set at the same time.
                if (!_forbiddenProcesses.Contains(processName))
                    return;
            }

            try
            {
                // The process may already have exited or be inaccessible; GetProcessById or Kill
                // then throws and the catch logs it.
                using (var proc = System.Diagnostics.Process.GetProcessById((int)pid))
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Log($"正在终止进程 {processName} (PID: {pid})");

                    proc.Kill();

                    Log($"已终止进程 {processName}");
                    Console.ResetColor();
                }
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Log($"终止进程 {processName} 异常: {ex.Message}");
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Only stops the watcher; the singleton stays usable and StartMonitoring can start it
        /// again.
        /// </summary>
        public void Dispose()
        {
            StopMonitoring();
        }

        private static void Log(string message)
        {
            Console.WriteLine($"【{DateTime.Now:yyyy-MM-dd HH:mm:ss, 拦截进程}】 {message}");
            // Every message, including normal progress, is written at error level.
            LogerHelper.Error("【拦截进程】 " + message);
        }
    }
}
