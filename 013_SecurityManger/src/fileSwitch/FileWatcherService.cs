/*
 * Watches a folder tree with FileSystemWatcher and records file events as timestamped lines in
 * EventsLog, an ObservableCollection suited to binding. Watcher callbacks arrive on worker
 * threads, so every log write goes through AddEventToLog, which posts to the dispatcher of the
 * constructing thread. Change events pass through a 500 ms DispatcherTimer debounce keyed on the
 * pending path, and a per-type extension list adds a "file match" entry on creation. Both the
 * timer and the log need that thread to run a dispatcher loop. Events start in the constructor;
 * StopWatching and StartWatching only toggle EnableRaisingEvents.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace SecurityManger.fileSwitch
{
    public class FileWatcherService
    {
        /// <summary>
        /// Chooses the extension list in SetFileTypeFilter; matching compares the lower-cased
        /// extension exactly.
        /// </summary>
        public enum FileType
        {
            Executable,
            Document,
            Archive,
            Script
        }
        private readonly FileSystemWatcher _fileWatcher;
        private readonly DispatcherTimer _debounceTimer;
        /// <summary>The dispatcher of the thread that built the service, where EventsLog is changed.</summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Holds the path waiting for the debounce tick; empty means no change is pending.
        /// </summary>
        private string _lastModifiedFile = string.Empty;  // 用于防止多次触发的问题
        public ObservableCollection<string> EventsLog { get; private set; }

        public FileWatcherService(string path, FileType fileType)
        {
            EventsLog = new ObservableCollection<string>();

            // 初始化文件监控
            _fileWatcher = new FileSystemWatcher
            {
                Path = path,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | 
                               NotifyFilters.Attributes | NotifyFilters.Size | 
                               NotifyFilters.LastWrite | NotifyFilters.LastAccess |
                               NotifyFilters.CreationTime | NotifyFilters.Security,
                IncludeSubdirectories = true,
                EnableRaisingEvents = true
            };

            // Created also gets the extension-matching handler added in SetFileTypeFilter, so a
            // matching new file produces two log entries.
            _fileWatcher.Created += OnCreated;
            _fileWatcher.Changed += OnChanged;
            _fileWatcher.Deleted += OnDeleted;
            _fileWatcher.Renamed += OnRenamed;

            // 根据文件类型设置过滤条件
            SetFileTypeFilter(fileType);

            // 初始化防抖计时器
            _debounceTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500) // 500毫秒内只触发一次
            };
            _debounceTimer.Tick += OnDebounceTick;
        }

        // 根据文件类型设置监控规则
        private void SetFileTypeFilter(FileType fileType)
        {
            string[] extensions;

            switch (fileType)
            {
                case FileType.Executable:
                    extensions = new[] { ".exe", ".dll", ".bat", ".cmd" };
                    break;
                case FileType.Document:
                    extensions = new[] { ".txt", ".docx", ".pdf", ".xlsx" };
                    break;
                case FileType.Archive:
                    extensions = new[] { ".zip", ".rar", ".tar", ".7z" };
                    break;
                case FileType.Script:
                    extensions = new[] { ".ps1", ".sh", ".js", ".py" };
                    break;
                default:
                    // A value outside the four members gets an empty list: no file matches, and
                    // only the plain creation entry is logged.
                    extensions = new string[] { };  // 不过滤
                    break;
            }

            _fileWatcher.Filter = "*.*"; // 捕获所有文件事件，但在事件处理中进行类型匹配

            // 文件事件处理，匹配文件后缀
            _fileWatcher.Created += (sender, e) =>
            {
                // The lambda captures extensions, so the list chosen at construction stays fixed.
                // Example: "Report.PDF" gives ".PDF", lower-cased to ".pdf", which is in the
                // Document list; a name with no extension gives an empty string and never matches.
                if (extensions.Contains(Path.GetExtension(e.FullPath).ToLower()))
                {
                    OnFileTypeDetected(e);  // 匹配到文件类型后执行相应操作
                }
            };
        }

        // 当文件类型匹配时执行的操作
        private void OnFileTypeDetected(FileSystemEventArgs e)
        {
            AddEventToLog($"文件匹配: {e.FullPath} ({Path.GetExtension(e.FullPath)})");
            Console.WriteLine($"文件匹配: {e.FullPath}");
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            AddEventToLog($"文件创建: {e.FullPath}");
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // 防止连续的变更事件
            if (_lastModifiedFile == e.FullPath)
                return;

            _lastModifiedFile = e.FullPath; // 记录修改过的文件，防止重复
            _debounceTimer.Stop();
            _debounceTimer.Start(); // 重启计时器，确保在短时间内不会多次触发
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            AddEventToLog($"文件删除: {e.FullPath}");
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            AddEventToLog($"文件重命名: {e.OldFullPath} -> {e.FullPath}");
        }

        private void AddEventToLog(string message)
        {
            // BeginInvoke queues the add without waiting, so watcher threads never block on the
            // dispatcher thread; the timestamp is taken when the queued action runs.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                EventsLog.Add($"{DateTime.Now}: {message}");
            }));
        }

        // 停止监控
        public void StopWatching()
        {
            _fileWatcher.EnableRaisingEvents = false;
        }

        // 启动监控
        public void StartWatching()
        {
            _fileWatcher.EnableRaisingEvents = true;
        }

        // 防抖处理：确保在短时间内不会多次触发
        private void OnDebounceTick(object sender, EventArgs e)
        {
            // Stopping makes each burst tick once; clearing the path lets the next change to the
            // same file start a new cycle.
            _debounceTimer.Stop();
            AddEventToLog($"文件修改: {_lastModifiedFile}");
            _lastModifiedFile = string.Empty;
        }
    }
}
