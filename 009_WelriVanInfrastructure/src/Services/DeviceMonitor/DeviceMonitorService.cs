/*
 * Gathers hardware and software facts about this machine for reporting. Fixed facts are read once
 * and cached for the life of the singleton. They include CPU, disk and memory models, serial
 * numbers, and Office and WPS versions, taken from WMI, the registry, file version data and a text
 * file beside the program. Changing figures such as usage percentages, CPU temperature and
 * Bluetooth state are read fresh on every GetDynamicInfo call. Most static readers catch their own
 * errors, log them and return a fixed text such as "N/A", so one missing source leaves only its
 * own field empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Native.Interop;
using WelriVan.Infrastructure.Services.Bluetooth;
using WelriVan.Infrastructure.Utils;
namespace WelriVan.Infrastructure.Services.DeviceMonitor
{
    // Services.NativeMethods (DiskMsgHelp.cs) would otherwise hide the Native.Interop class here.
    using NativeMethods = WelriVan.Infrastructure.Native.Interop.NativeMethods;

    public sealed class DeviceMonitorService : IDisposable
    {
        /// <summary>
        /// Lazy creates the instance on first use of Instance in a thread-safe way.
        /// </summary>
        private static readonly Lazy<DeviceMonitorService> MonitorInstance = new Lazy<DeviceMonitorService>(() => new DeviceMonitorService());

        // 日志前缀
        private const string LogPrefix = "[设备参数采集]";

        /// <summary>
        /// Null until the first GetStaticInfo call. After that it holds the one collected object,
        /// which is never refreshed.
        /// </summary>
        private StaticDeviceInfo _staticInfoCache;
        
        private readonly object _cacheLock = new object();

        /// <summary>
        /// 单例实例
        /// </summary>
        public static DeviceMonitorService Instance => MonitorInstance.Value;

        private DeviceMonitorService() { }

        #region 公共 API

        /// <summary>
        /// 获取包含固定参数的静态设备信息对象, 内置缓存
        /// </summary>
        public StaticDeviceInfo GetStaticInfo()
        {
            // Double-checked locking: the unlocked read serves the usual case. The second check
            // inside the lock stops two threads that both saw null from collecting twice.
            if (_staticInfoCache != null)
                return _staticInfoCache;

            lock (_cacheLock)
            {
                if (_staticInfoCache == null)
                {
                    _staticInfoCache = CollectStaticInfo();
                }
            }

            return _staticInfoCache;
        }

        /// <summary>
        /// 获取动态设备信息对象
        /// </summary>
        public DynamicDeviceInfo GetDynamicInfo()
        {
            // Machine temperature is derived, not measured: a CPU reading of 52.3 becomes 53.8.
            // Both values are formatted with one decimal.
            double cpuTemp = HardwareMetricsHelper.GetCpuTemperatureCelsius();
            // 针一机加上1.5度就是机内温度
            double machineTemp = cpuTemp + 1.5;
            string machineTemperature = machineTemp.ToString("0.0");

            // All figures are sent as preformatted strings. Percentages keep two decimals, and the
            // classroom fields are always "N/A".
            return new DynamicDeviceInfo
            {
                LastUsedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                CentralControlVersion = GetCentralControlVersion(),
                MemoryUsagePercent = HardwareMetricsHelper.GetMemoryUsagePercent().ToString("0.00"),
                DiskUsagePercent = HardwareMetricsHelper.GetDiskUsagePercent().ToString("0.00"),
                CpuUsagePercent = HardwareMetricsHelper.GetCpuUsagePercent().ToString("0.00"),
                CpuTemperature = cpuTemp.ToString("0.0"),
                MachineTemperature = machineTemperature,
                ClassroomTemperature = "N/A",
                ClassroomHumidity = "N/A",
                IsBluetoothEnabled = GetBluetoothEnabledStatusForReport()
            };
        }
        /// <summary>
        /// 获取中控版本
        /// </summary>
        /// <returns></returns>
        private string GetCentralControlVersion()
        {
            return VersionHelper.GetVersion(VersionDisplayLevel.MajorMinorBuild);
        }
        #endregion

        #region 静态设备信息采集

        private StaticDeviceInfo CollectStaticInfo()
        {
            // Each property is read on its own, so a failure leaves "N/A" or the not-installed
            // text in that field only. The Office/WPS field joins both results with a slash, for
            // example a version on one side and the not-installed text on the other.
            var info = new StaticDeviceInfo
            {
                CpuModel = GetFirstWmiString("Win32_Processor", "Name"),
                DiskModel = GetFirstWmiString("Win32_DiskDrive", "Model"),
                DiskTotalSizeGb = GetDiskTotalSizeGb(),
                MemoryModel = GetFirstWmiString("Win32_PhysicalMemory", "PartNumber"),
                MemoryTotalSizeGb = GetMemoryTotalSizeGb(),
                OpsVersion = GetOpsVersion(),
                OpsSerialNumber = GetFirstWmiString("Win32_BIOS", "SerialNumber"),
                MachineModel = GetFirstWmiString("Win32_ComputerSystem", "Model"),
                McuVersion = GetFirstWmiString("Win32_BIOS", "SMBIOSBIOSVersion"),
                FirmwareVersion = GetFirmwareVersion(),
                OfficeWpsVersion = $"{GetOfficeVersion()}/{GetWpsVersion()}"
            };
            return info;
        }
        /// <summary>
        /// 获取硬盘总容量(单位:G)
        /// </summary>
        /// <returns></returns>
        private string GetDiskTotalSizeGb()
        {
            try
            {
                // Only fixed drives that are ready count, so removable, network and not-ready
                // drives are left out. The sizes of all counted volumes are added together.
                var fixedDrives = System.IO.DriveInfo.GetDrives()
                    .Where(d => d.IsReady && d.DriveType == System.IO.DriveType.Fixed);
                long totalBytes = fixedDrives.Sum(d => d.TotalSize);
                // A total of zero, for example when no fixed drive is ready, gives "N/A" rather
                // than "0.00".
                return totalBytes > 0 ? ConvertBytesToGigabytes(totalBytes, 2) : "N/A";
            }
            catch (Exception ex)
            {
                AppLog.Error("读取硬盘总容量失败。", ex, LogPrefix);
                return "N/A";
            }
        }
        /// <summary>
        /// 获取内存总容量(单位:G)
        /// </summary>
        /// <returns></returns>
        private string GetMemoryTotalSizeGb()
        {
            var status = CreateMemoryStatus();

            // GlobalMemoryStatusEx needs dwLength set beforehand, which CreateMemoryStatus does. A
            // false return or a zero total gives "N/A".
            if (NativeMethods.GlobalMemoryStatusEx(ref status) && status.ullTotalPhys > 0)
            {
                return ConvertBytesToGigabytes((long)status.ullTotalPhys, 2);
            }

            return "N/A";
        }
        private string GetOpsVersion()
        {
            // The file is looked for beside the running program, and only its first line is used,
            // trimmed.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OPS版本.txt");
            if (!File.Exists(filePath)) return "N/A";

            try
            {
                string firstLine = File.ReadLines(filePath).FirstOrDefault();
                return string.IsNullOrWhiteSpace(firstLine) ? "N/A" : firstLine.Trim();
            }
            catch (Exception ex)
            {
                AppLog.Error("读取 OPS 版本文件失败。", ex, LogPrefix);
                return "N/A";
            }
        }
        /// <summary>
        /// 尝试获取固件版本
        /// </summary>
        private string GetFirmwareVersion()
        {
            string version = GetFirstWmiString("Win32_BaseBoard", "Version");
            // The board version wins. The BIOS Version is used only when the board query gave
            // "N/A".
            if (version != "N/A") return version;

            return GetFirstWmiString("Win32_BIOS", "Version");
        }
        /// <summary>
        /// 获取office版本
        /// </summary>
        /// <returns></returns>
        private string GetOfficeVersion()
        {
            // The executables are tried in this order, and the first one with a non-blank product
            // version is used.
            string[] officeExecutables = { "WINWORD.EXE", "EXCEL.EXE", "ORGWIZ.EXE" };

            string officeRoot = GetOfficeInstallPathFromRegistry();

            if (!string.IsNullOrWhiteSpace(officeRoot))
            {
                foreach (string executableName in officeExecutables)
                {
                    string executablePath = Path.Combine(officeRoot, executableName);
                    string version = TryGetExecutableVersion(executablePath);

                    if (!string.IsNullOrWhiteSpace(version))
                        return version;
                }
            }

            return "未安装";
        }
        /// <summary>
        /// 尝试从注册表获取office安装路径
        /// </summary>
        /// <returns></returns>
        private string GetOfficeInstallPathFromRegistry()
        {
            // 兼容 32/64 位注册表视图, 极大增加命中率
            RegistryView[] views = { RegistryView.Registry64, RegistryView.Registry32 };

            // The 64-bit view is searched first, then the 32-bit view. An error in one view is
            // logged and the other view is still tried.
            foreach (var view in views)
            {
                try
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey appPathKey = baseKey.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe"))
                    {
                        // A missing key in this view moves on to the next view.
                        if (appPathKey == null) continue;

                        // 1. 优先尝试读取默认值 (包含完整路径)
                        if (appPathKey.GetValue(string.Empty) is string winwordPath &&
                            !string.IsNullOrWhiteSpace(winwordPath) &&
                            File.Exists(winwordPath.Trim()))
                        {
                            // The default value holds the full path of Winword.exe, so its
                            // directory is returned as the Office folder.
                            return Path.GetDirectoryName(winwordPath.Trim());
                        }

                        // 2. 备用方案: 读取 Path 键 (通常仅包含目录路径)
                        if (appPathKey.GetValue("Path") is string directoryPath &&
                            !string.IsNullOrWhiteSpace(directoryPath) &&
                            Directory.Exists(directoryPath.Trim()))
                        {
                            // The Path value is already a directory and is returned trimmed.
                            return directoryPath.Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error($"读取 Office 路径失败 ({view})。", ex, LogPrefix);
                }
            }

            // Null when neither view gives a usable path, so GetOfficeVersion reports not
            // installed.
            return null;
        }
        /// <summary>
        /// 尝试获取WPS版本
        /// </summary>
        /// <returns></returns>
        private string GetWpsVersion()
        {
            // WPS 大量信息是挂靠在 HKCU
            try
            {
                // The per-user key is read first. What it holds depends on the account this
                // process runs under.
                using (RegistryKey userWpsKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\kingsoft\WPS365"))
                {
                    if (userWpsKey?.GetValue("Version") is string version && !string.IsNullOrWhiteSpace(version))
                    {
                        return version.Trim();
                    }
                }
                // 查本地机器 HKLM (兼容性兜底)
                RegistryView[] views = { RegistryView.Registry64, RegistryView.Registry32 };
                foreach (var view in views)
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey wpsKey = baseKey.OpenSubKey(@"SOFTWARE\Kingsoft\Office\6.0\Common"))
                    {
                        if (wpsKey == null) continue;

                        // ProductVersion is preferred. If it exists but is not a string, Version
                        // is not consulted and the pattern fails for this view.
                        if ((wpsKey.GetValue("ProductVersion") ?? wpsKey.GetValue("Version")) is string version && !string.IsNullOrWhiteSpace(version))
                            return version.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("读取 WPS 版本失败。", ex, LogPrefix);
            }

            // Also reached after an exception, so a registry error gives the same text as no
            // install, apart from the log entry.
            return "未安装";
        }

        /// <summary>
        /// 安静、安全地尝试获取可执行文件的版本号
        /// </summary>
        private string TryGetExecutableVersion(string path)
        {
            try
            {
                // A null ProductVersion gives null, and the caller then tries the next executable.
                return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).ProductVersion?.Trim() : null;
            }
            catch (Exception ex)
            {
                AppLog.Error($"读取文件版本失败: {path}。", ex, LogPrefix);
                return null;
            }
        }

        #endregion

        #region WMI 核心查询设施

        /// <summary>
        /// 执行 WMI 查询并极其安全地返回第一条有效结果。
        /// </summary>
        /// <param name="wmiClass">例如Win32_Processor</param>
        /// <param name="property">例如'Name'</param>
        /// <returns></returns>
        private string GetFirstWmiString(string wmiClass, string property)
        {
            try
            {
                // The query text is built by interpolation, so both arguments must be plain class
                // and property names. Every call here passes constants.
                using (var search = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}"))
                {
                    using (var results = search.Get())
                    {
                        foreach (var result in results)
                        {
                            // Each management object is disposed, including the one whose value is
                            // returned.
                            using (result)
                            {
                                string value = result[property]?.ToString();
                                // Blank values are skipped, so when there are several instances,
                                // such as several disks, the first non-blank one is used.
                                if (!string.IsNullOrWhiteSpace(value))
                                    return value.Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error($"WMI 查询失败: {wmiClass}.{property}。", ex, LogPrefix);
            }

            // 如果没找到或出异常, 返回 N/A
            return "N/A";
        }

        #endregion

        #region 内存和硬盘空间格式化
        /// <summary>
        /// 把字节数转为 G 并按指定小数位数四舍五入, 返回字符串
        /// </summary>
        private static string ConvertBytesToGigabytes(long bytes, int decimals)
        {
            if (bytes <= 0) return "N/A";

            // Bytes are divided by 1024³, and decimals is clamped to the range 0 to 6. For
            // example, 549755813888 bytes with 2 decimals give "512.00".
            return (bytes / (1024.0 * 1024 * 1024)).ToString($"F{Math.Max(0, Math.Min(6, decimals))}");
        }
        /// <summary>
        /// 创建并返回一个已经设置好初始大小的 MEMORYSTATUSEX
        /// </summary>
        private static NativeMethods.MEMORYSTATUSEX CreateMemoryStatus()
        {
            // Marshal.SizeOf gives the structure size that the native call expects in dwLength.
            return new NativeMethods.MEMORYSTATUSEX
            {
                dwLength = (uint)Marshal.SizeOf(typeof(NativeMethods.MEMORYSTATUSEX))
            };
        }
        #endregion
        #region 助手方法
        /// <summary>
        /// 获取蓝牙开关是否开启
        /// </summary>
        /// <returns></returns>
        private int GetBluetoothEnabledStatusForReport()
        {
            try
            {
                // A state of -1 is treated as a failed call and becomes 2. State 1 stays 1, and
                // any other value becomes 0, so the report only ever carries 0, 1 or 2.
                int btState = BluetoothService.GetBluetoothState();
                if (btState == -1) return 2; // 调用失败直接兜底
                return btState == 1 ? 1 : 0;
            }
            catch (Exception ex)
            {
                AppLog.Error("调用蓝牙动态库失败，按异常状态上报。", ex, LogPrefix);
                return 2;
            }
        }
        #endregion
        /// <summary>
        /// 保险起见，Dispose
        /// </summary>
        public void Dispose()
        {
        }
    }
}
