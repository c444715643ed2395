using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// 文件安全防护：开启后，每接入一个外接（可移动）磁盘，就检查其根目录下的可执行与自动运行文件，
    /// 计入今日防护事件数，并以 OnScanTriggered 通知界面。
    /// </summary>
    public sealed class FileProtectionService
    {
        public static FileProtectionService Instance { get; } = new FileProtectionService();

        private static readonly string[] RiskyExtensions = { ".exe", ".bat", ".cmd", ".vbs", ".js", ".scr", ".lnk" };
        private readonly HashSet<string> _knownDrives = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private DateTime _countDay = DateTime.Today;
        private int _count;

        public event Action<string> OnScanTriggered;

        public bool IsProtectionEnabled { get; private set; }

        /// <summary>0 低级，1 中级，2 高级</summary>
        public int ProtectionLevel { get; } = 1;

        public int TodayScannedCount => _countDay == DateTime.Today ? _count : 0;

        private FileProtectionService() { }

        /// <summary>
        /// 开启防护；已接入的磁盘不再当作新接入
        /// </summary>
        public void Start()
        {
            lock (_knownDrives)
                foreach (var drive in RemovableDrives()) _knownDrives.Add(drive.Name);
            IsProtectionEnabled = true;
        }

        /// <summary>
        /// 设备接入（WM_DEVICECHANGE / DBT_DEVICEARRIVAL）时调用，检查新接入的可移动磁盘
        /// </summary>
        public void HandleExternalDeviceConnected()
        {
            if (!IsProtectionEnabled) return;
            List<DriveInfo> arrived;
            lock (_knownDrives)
            {
                var present = RemovableDrives().ToList();
                _knownDrives.IntersectWith(present.Select(d => d.Name));
                arrived = present.Where(d => _knownDrives.Add(d.Name)).ToList();
            }
            foreach (var drive in arrived)
            {
                int risky = 0;
                try
                {
                    risky = Directory.EnumerateFiles(drive.RootDirectory.FullName)
                        .Count(f => RiskyExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()) || Path.GetFileName(f).Equals("autorun.inf", StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception ex) { LogerHelper.Warn($"扫描外接设备 {drive.Name} 失败: {ex.Message}"); }
                if (_countDay != DateTime.Today) { _countDay = DateTime.Today; _count = 0; }
                _count++;
                OnScanTriggered?.Invoke(risky > 0
                    ? $"外接设备 {drive.Name} 已扫描：发现 {risky} 个可执行或自动运行文件，请谨慎打开"
                    : $"外接设备 {drive.Name} 已扫描：未发现风险文件");
            }
        }

        private static IEnumerable<DriveInfo> RemovableDrives() => DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady);
    }
}
