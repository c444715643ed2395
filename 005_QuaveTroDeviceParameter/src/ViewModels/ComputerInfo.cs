/*
 * Collects device details for the parameter page as display strings, one public method per value.
 * Operating system name and bitness come from the runtime, and CPU, fixed-disk, memory and
 * resolution values come from WMI queries. Office and WPS versions come from the registry and
 * executable files, and the Android version comes from configuration. The WMI and registry lookups
 * catch their own exceptions, log them through AppLog under a shared prefix and return a fallback
 * string, so callers can run them one after another without guarding. The methods share no mutable
 * state; only the two runtime-derived properties are computed once.
 */
using WelriVan.Infrastructure.Logging;
using QuaveTro.Infrastructure.Utils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using QuaveTro.Infrastructure.Helpers;
using WelriVan.Infrastructure.Services.EquipmentInventory;

namespace QuaveTro.DeviceParameter.ViewModels
{
    /// <summary>
    /// 只负责设备参数采集
    /// </summary>
    internal static class ComputerInfo
    {
        private const string LogPrefix = "[ComputerInfo]";
        /// <summary>
        /// Win32_LogicalDisk DriveType value for a local fixed disk; removable, network and optical
        /// drives are left out of the disk total.
        /// </summary>
        private const int DriveTypeFixed = 3;
        /// <summary>
        /// Internal because the view model also uses it as the placeholder before loading finishes,
        /// so the same text shows for values that are pending and for values that failed.
        /// </summary>
        internal const string UnavailableText = "参数获取中";
        /// <summary>
        /// Returned by the Office and WPS lookups when nothing is found, instead of
        /// UnavailableText.
        /// </summary>
        private const string NotInstalledText = "未安装";

        /// <summary>
        /// 获取 Windows 版本名称
        /// </summary>
        public static string GetOperatingSystemName()
        {
            try
            {
                string operatingSystemDescription = OSDescription ?? string.Empty;
                if (string.IsNullOrWhiteSpace(operatingSystemDescription))
                    return UnavailableText;

                // Cuts the text at the first dot, so a description such as "Microsoft Windows
                // 10.0.22631" gives "Microsoft Windows 10". With no dot, or a dot at index 0, the
                // whole text is kept.
                int separatorIndex = operatingSystemDescription.IndexOf('.');
                string systemName = separatorIndex > 0
                    ? operatingSystemDescription.Substring(0, separatorIndex)
                    : operatingSystemDescription;
                // Windows 11 still reports kernel version 10.0; its builds start at 22000.
                var build = Regex.Match(operatingSystemDescription, @"Windows 10\.0\.(\d+)");
                // For that example the captured build 22631 passes the check, so the name becomes
                // "Microsoft Windows 11". Build 19045 would keep "Windows 10".
                if (build.Success && int.Parse(build.Groups[1].Value) >= 22000)
                    systemName = systemName.Replace("Windows 10", "Windows 11");

                return string.IsNullOrWhiteSpace(systemName) ? UnavailableText : systemName.Trim();
            }
            catch (Exception ex)
            {
                AppLog.Error("获取操作系统名称失败。", ex, LogPrefix);
                return UnavailableText;
            }
        }

        /// <summary>
        /// 获取操作系统位数
        /// </summary>
        public static string GetOperatingSystemArchitecture()
        {
            // Lowercases the runtime's enum name, so X64 is shown as "x64"; a blank value falls
            // back to UnavailableText.
            var architecture = (OSArchitecture ?? string.Empty).Trim().ToLowerInvariant();
            return string.IsNullOrWhiteSpace(architecture) ? UnavailableText : architecture;
        }

        /// <summary>
        /// 获取CPU信息
        /// </summary>
        public static string GetProcessorName()
        {
            try
            {
                // Returns the first processor row with a non-empty name, so on a machine with
                // several processors only one is shown.
                using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var processorName = obj["Name"]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(processorName))
                            return processorName;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("获取 CPU 信息失败。", ex, LogPrefix);
            }

            return UnavailableText;
        }

        /// <summary>
        /// 获取磁盘总大小
        /// </summary>
        public static string GetDiskCapacity()
        {
            try
            {
                long totalBytes = 0;
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT Size, DriveType FROM Win32_LogicalDisk"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        // Convert.ToInt32 turns a missing DriveType into 0, so such rows are
                        // skipped along with non-fixed drives.
                        if (Convert.ToInt32(disk["DriveType"]) != DriveTypeFixed)
                            continue;

                        if (disk["Size"] != null)
                            totalBytes += Convert.ToInt64(disk["Size"]);
                    }
                }

                // A total of zero, as with no fixed disks, falls through to UnavailableText
                // instead of showing "0G".
                if (totalBytes > 0)
                    return FormatCapacityGB(totalBytes);
            }
            catch (Exception ex)
            {
                AppLog.Error("获取磁盘总大小失败。", ex, LogPrefix);
            }

            return UnavailableText;
        }

        /// <summary>
        /// 获取内存总大小
        /// </summary>
        public static string GetMemoryCapacity()
        {
            try
            {
                long totalBytes = 0;
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT Capacity FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementObject memory in searcher.Get())
                    {
                        // Sums every memory module; for example, two 8 GiB modules give
                        // 17179869184 bytes, which is formatted as "16G".
                        if (memory["Capacity"] != null)
                            totalBytes += Convert.ToInt64(memory["Capacity"]);
                    }
                }

                if (totalBytes > 0)
                    return FormatCapacityGB(totalBytes);

                // Reached only when no module reported a capacity; the computer-system total is
                // used instead.
                if (TryGetTotalPhysicalMemory(out var totalPhysicalMemory))
                    return FormatCapacityGB((long)totalPhysicalMemory);
            }
            catch (Exception ex)
            {
                AppLog.Error("获取内存信息失败。", ex, LogPrefix);
            }

            return UnavailableText;
        }

        /// <summary>
        /// 获取屏幕参数
        /// </summary>
        public static string GetScreenInfo()
        {
            try
            {
                // The screen size is read before the resolution so it can still be shown when no
                // resolution is found. There are four outcomes: "24英寸 1920x1080", size only,
                // resolution only, or UnavailableText.
                var screenInch = MonitorDisplayHelper.GetScreenInch();
                if (!TryGetPrimaryScreenResolution(out var width, out var height))
                {
                    return screenInch > 0
                        ? $"{screenInch}英寸"
                        : UnavailableText;
                }

                if (screenInch > 0)
                    return $"{screenInch}英寸 {width}x{height}";

                return $"{width}x{height}";
            }
            catch (Exception ex)
            {
                AppLog.Error("获取屏幕信息失败。", ex, LogPrefix);
                return UnavailableText;
            }
        }

        /// <summary>
        /// 获取操作系统描述
        /// </summary>
        public static string OSDescription { get; } = RuntimeInformation.OSDescription;
        /// <summary>
        /// Both values are read once, when the class is first used, and every later call reuses
        /// them.
        /// </summary>
        public static string OSArchitecture { get; } = RuntimeInformation.OSArchitecture.ToString();


        /// <summary>
        /// 获取Android版本
        /// </summary>
        public static string GetAndroidVersion()
        {
            // Reads the "AndroidVersion" setting with an empty default. A blank value shows as
            // UnavailableText, not NotInstalledText.
            var version = ConfigUtils.ReadConfig("AndroidVersion", "");
            return string.IsNullOrWhiteSpace(version) ? UnavailableText : version.Trim();
        }

        /// <summary>
        /// 获取Office版本
        /// </summary>
        public static string GetOfficeVersion()
        {
            // These files are tried in this order inside the Office directory and the first
            // non-empty product version wins. With no directory, or no version from any file, the
            // result is NotInstalledText.
            var executableNames = new[] { "WINWORD.EXE", "EXCEL.EXE", "ORGWIZ.EXE" };
            var directory = TryGetOfficeInstallPathFromRegistry();
            if (!string.IsNullOrWhiteSpace(directory))
            {
                foreach (var executableName in executableNames)
                {
                    var version = TryGetExecutableProductVersion(Path.Combine(directory, executableName));
                    if (!string.IsNullOrWhiteSpace(version))
                        return version;
                }
            }

            return NotInstalledText;
        }

        /// <summary>
        /// 获取WPS版本
        /// </summary>
        public static string GetWpsVersion()
        {
            try
            {
                // The per-user WPS365 key is checked first; a non-string or blank Version value
                // falls through to the machine-wide keys.
                using (var wpsKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\kingsoft\WPS365"))
                {
                    if (wpsKey?.GetValue("Version") is string version &&
                        !string.IsNullOrWhiteSpace(version))
                    {
                        return version.Trim();
                    }
                }

                // Checks the 64-bit registry view before the 32-bit one, taking ProductVersion
                // over Version inside each key; the as cast turns a non-string value into null,
                // which counts as missing. One exception anywhere in this method ends the search
                // and yields NotInstalledText.
                var registryViews = new[] { RegistryView.Registry64, RegistryView.Registry32 };
                foreach (var registryView in registryViews)
                {
                    using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                    using (var wpsKey = localMachine.OpenSubKey(@"SOFTWARE\Kingsoft\Office\6.0\Common"))
                    {
                        if (wpsKey == null)
                            continue;

                        var version = (wpsKey.GetValue("ProductVersion")
                                      ?? wpsKey.GetValue("Version")) as string;
                        if (!string.IsNullOrWhiteSpace(version))
                            return version.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("读取 WPS 版本失败。", ex, LogPrefix);
            }

            return NotInstalledText;
        }

        /// <summary>
        /// 获取Office安装路径
        /// </summary>
        private static string TryGetOfficeInstallPathFromRegistry()
        {
            // Each view has its own try block, so a failure while reading the 64-bit view is
            // logged and the 32-bit view is still tried.
            var registryViews = new[] { RegistryView.Registry64, RegistryView.Registry32 };

            foreach (var registryView in registryViews)
            {
                try
                {
                    using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                    using (var appPathKey =
                           localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe"))
                    {
                        if (appPathKey == null)
                            continue;

                        // The key's unnamed default value holds the full path to the Word
                        // executable; its directory is returned only if that file exists.
                        var defaultExecutablePath = appPathKey.GetValue(string.Empty) as string;
                        if (!string.IsNullOrWhiteSpace(defaultExecutablePath) && File.Exists(defaultExecutablePath.Trim()))
                            return Path.GetDirectoryName(defaultExecutablePath.Trim());

                        // Otherwise the Path value is used if it names an existing directory. A
                        // key with neither value moves on to the next view, and null after both
                        // views means no directory was found.
                        var directory = appPathKey.GetValue("Path") as string;
                        if (!string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory.Trim()))
                            return directory.Trim();
                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error($"读取 Office 路径失败 ({registryView})。", ex, LogPrefix);
                }
            }

            return null;
        }

        /// <summary>
        /// 获取文件产品版本
        /// </summary>
        private static string TryGetExecutableProductVersion(string path)
        {
            try
            {
                // Returns null for a missing file, a file with no product version, or a read
                // error, and the caller treats all three as not found.
                if (File.Exists(path))
                    return FileVersionInfo.GetVersionInfo(path).ProductVersion?.Trim();
            }
            catch (Exception ex)
            {
                AppLog.Error("读取文件版本失败: " + path + "。", ex, LogPrefix);
            }

            return null;
        }

        /// <summary>
        /// Reports the current resolution of the first video controller whose horizontal and
        /// vertical values are both present and positive; both outputs stay 0 when it returns
        /// false.
        /// </summary>
        private static bool TryGetPrimaryScreenResolution(out int width, out int height)
        {
            width = 0;
            height = 0;

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT CurrentHorizontalResolution, CurrentVerticalResolution FROM Win32_VideoController"))
                {
                    foreach (ManagementObject controller in searcher.Get())
                    {
                        if (controller["CurrentHorizontalResolution"] == null ||
                            controller["CurrentVerticalResolution"] == null)
                        {
                            continue;
                        }

                        var currentWidth = Convert.ToInt32(controller["CurrentHorizontalResolution"]);
                        var currentHeight = Convert.ToInt32(controller["CurrentVerticalResolution"]);
                        if (currentWidth <= 0 || currentHeight <= 0)
                            continue;

                        width = currentWidth;
                        height = currentHeight;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("获取屏幕分辨率失败。", ex, LogPrefix);
            }

            return false;
        }

        private static bool TryGetTotalPhysicalMemory(out ulong memoryBytes)
        {
            memoryBytes = 0;

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject system in searcher.Get())
                    {
                        // Only the first row that has a value is considered; a value of 0 returns
                        // false without looking at later rows.
                        if (system["TotalPhysicalMemory"] == null)
                            continue;

                        memoryBytes = Convert.ToUInt64(system["TotalPhysicalMemory"]);
                        return memoryBytes > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("获取物理内存总量失败。", ex, LogPrefix);
            }

            return false;
        }

        private static string FormatCapacityGB(long bytes)
        {
            // Divides by 1024 three times and truncates, so 500107862016 bytes, about 465.76, is
            // shown as "465G".
            var gb = bytes / 1024d / 1024d / 1024d;
            return $"{(int)gb}G";
        }
    }
}
