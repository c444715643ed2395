/*
 * Reports each process start on the machine through WMI Win32_ProcessStartTrace events, writing
 * the process name to the console. The constructor only builds and subscribes the watcher; events
 * flow between StartWatching and StopWatching.
 */
using System;
using System.Management;

namespace SecurityManger.fileSwitch
{
    /// <summary>
    /// 使用 ManagementEventWatcher 通过 WMI 事件类 Win32_ProcessStartTrace 监控进程的启动。
    /// </summary>
    public class FileExecutionWatcher
    {
        private ManagementEventWatcher _processStartWatcher;

        public FileExecutionWatcher(string filePath)
        {
            // 监控进程启动事件
            var processQuery = $@"SELECT * FROM Win32_ProcessStartTrace";
            _processStartWatcher = new ManagementEventWatcher(processQuery);
            _processStartWatcher.EventArrived += OnProcessStarted;
        }

        public void StartWatching() => _processStartWatcher.Start();

        public void StopWatching() => _processStartWatcher.Stop();

        /// <summary>
        /// EventArrived is raised on a watcher thread, not the UI thread, so UI work added here
        /// must be marshalled.
        /// </summary>
        private void OnProcessStarted(object sender, EventArrivedEventArgs e)
        {
            // 获取启动进程的名称
            string processName = e.NewEvent.Properties["ProcessName"].Value.ToString();
            Console.WriteLine($"{processName} 执行时被检测到，执行扫描逻辑...");
        }
    }
}
