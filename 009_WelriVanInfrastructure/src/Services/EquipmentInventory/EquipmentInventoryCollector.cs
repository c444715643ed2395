/*
 * Builds one PcInventoryMetrics snapshot of the local Windows PC from network adapters and traffic
 * counters, WMI, the registry, a PowerShell disk query, a native camera library and the shared
 * hardware and monitor helpers. Collect is the only public entry. It fills the network fields,
 * then the hardware fields, then the load and temperature fields, all on the one object it
 * creates, and then sets three flags to constants. Most probes catch their own errors, log them
 * and fall back to a default such as 0, an empty list or a fixed size. The install date, memory
 * and OS version probes are the exceptions and let their errors propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Threading;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;
using WelriVan.Infrastructure;
using Microsoft.Win32;

namespace WelriVan.Infrastructure.Services.EquipmentInventory
{
    /// <summary>
    /// The native exports declared below are read with different encodings: the camera list as
    /// UTF-16, and the separator and resolution list as ANSI, so each export's text must match that
    /// encoding.
    /// </summary>
    public static class EquipmentInventoryCollector
    {
        // 导入 dll 中的 GetCameraList 方法
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetCameraList")]
        static extern IntPtr GetCameraList();

        // 导入 dll 中的 GetSplitStr 方法
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetSplitStr")]
        static extern IntPtr GetSplitStrNative();

        // 导入 dll 中的 GetCameraWHList 方法
        [DllImport("AudioVideoProc.dll", EntryPoint = "GetCameraWHList")]
        private static extern IntPtr GetCameraWHList(int ModuleNum);
        /// <summary>
        /// Runs sequentially on the calling thread. When a traffic counter is found, the call
        /// includes a two-second sampling pause on top of the WMI, registry and PowerShell queries.
        /// </summary>
        public static PcInventoryMetrics Collect(int broadbandValueMbps)
        {
            var m = new PcInventoryMetrics();
            CollectNetwork(m, broadbandValueMbps);
            CollectHardware(m);
            CollectFluency(m);
            // These flags are fixed values, 1, 0 and 1, and are not measured.
            m.IceEnabledCurent = 1;
            m.PopUpInterceptionEnabledCurent = 0;
            m.ViolationWebsiteRestrictionsEnabledCurent = 1;
            return m;
        }
        /// <summary>
        /// Rounds half away from zero before the int cast, so 45.5 becomes 46 and 45.4 becomes 45.
        /// </summary>
        private static int GetCpuTemperatureCelsiusForInventory()
        {
            double raw = HardwareMetricsHelper.GetCpuTemperatureCelsius();
            double converted = Math.Round(raw, MidpointRounding.AwayFromZero);
            return (int)converted;
        }

        private static void CollectNetwork(PcInventoryMetrics m, int bandwidthInMbps)
        {
            string type;
            // The label is discarded; only the numeric code is stored.
            m.NetworkTypeValueCurent = DetectNetworkTypeCode(out type);
            // The returned sum is dropped; the method writes both speed fields into m itself.
            MeasureBandwidthSumMbps(bandwidthInMbps, m);
        }

        /// <summary>
        /// Looks at the first adapter, in the order the system enumerates them, that is up and is
        /// Wi-Fi or Ethernet, and returns 1 for Wi-Fi or 0 for Ethernet. With no such adapter, or
        /// on an error, it also returns 0, so 0 does not prove a wired link.
        /// </summary>
        private static int DetectNetworkTypeCode(out string typeLabel)
        {
            typeLabel = "Unknown";
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up)
                        continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            typeLabel = "Wireless";
                            return 1;
                        }
                        typeLabel = "Wired";
                        return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取网络类型错误 " + ex.Message);
            }

            return 0;
        }

        // 获取指定网卡的上行和下行速率（单位：Mbps）
        private static double MeasureBandwidthSumMbps(int bandwidthInMbps, PcInventoryMetrics m)
        {
            // The adapter filter and enumeration order match DetectNetworkTypeCode's, so both pick
            // the same adapter unless the adapter set changes between the two calls.
            try
            {
                // 查找可用的网络接口
                var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(item =>
                        item.OperationalStatus == OperationalStatus.Up &&
                        (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                         item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                );

                if (nic != null)
                {
                    // 获取适配器的实例名称
                    string instanceName = GetValidInstanceName(nic);

                    if (instanceName != null)
                    {
                        try
                        {
                            // Rate counters need two samples. The first NextValue only sets a
                            // baseline, and the reading after the two-second sleep is the average
                            // rate over that pause.
                            using (var sendCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec",
                                       instanceName))
                            using (var receiveCounter = new PerformanceCounter("Network Interface",
                                       "Bytes Received/sec", instanceName))
                            {
                                // 预热计数器
                                sendCounter.NextValue();
                                receiveCounter.NextValue();

                                Thread.Sleep(2000);
                                // 获取计数器刷新后的值
                                var sendBytesPerSec = sendCounter.NextValue();
                                var receiveBytesPerSec = receiveCounter.NextValue();

                                // 将字节速率转换为 Mbps
                                var uploadMbps = Math.Round((double)(sendBytesPerSec * 8 / 1000000), 2);
                                // Each byte rate times 8, divided by one million, gives megabits
                                // per second: 2,500,000 B/s becomes 20.00 Mbps.
                                var downloadMbps = Math.Round((double)(receiveBytesPerSec * 8 / 1000000), 2);
                                m.UpstreamNetworkSpeedCurent = uploadMbps;
                                m.DownstreamNetworkSpeedCurent = downloadMbps;

                                // 返回上行和下行速率之和
                                return uploadMbps + downloadMbps;
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            // This path returns 0 and leaves both speed fields at their current
                            // values, which are 0 on the object Collect creates.
                            Console.WriteLine("Error retrieving performance counter data: " + ex.Message);
                            LogerHelper.Error("查询网络适配器带宽参数异常 " + ex.Message);
                            return 0;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogerHelper.Error("获取上行下行速率错误 " + e.Message);

            }

            // Reached when no adapter or counter instance is found, or when an outer error occurs:
            // both speeds are zeroed and the sum reported is 0.1, not 0.
            m.UpstreamNetworkSpeedCurent= 0;
            m.DownstreamNetworkSpeedCurent= 0;
            return 0.1;
        }

        /// <summary>
        /// 获取对应网卡的实例名
        /// </summary>
        /// <param name="nic"></param>
        /// <returns></returns>
        private static string GetValidInstanceName(NetworkInterface nic)
        {
            // The first instance name containing the escaped description or the interface name
            // wins. Failing that, the first instance whose lowercased name contains wlan or
            // wireless is taken, whatever the adapter's type. Null means nothing matched, and the
            // caller then zeroes the speeds.
            try
            {
                // 获取所有可用的实例名
                PerformanceCounterCategory category = new PerformanceCounterCategory("Network Interface");
                string[] instanceNames = category.GetInstanceNames();

                // 逐个匹配实例名
                // Instance names write the description's ( ) # / \ as [ ] _ _ _.
                string description = nic.Description.Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_');
                foreach (var inst in instanceNames)
                {
                    // With the escaping above, a description like Net Adapter (2) #3 is looked for
                    // as Net Adapter [2] _3.
                    if (inst.Contains(description) || inst.Contains(nic.Name))
                    {
                        Console.WriteLine("Matched instance name: " + inst);
                        return inst;
                    }
                }

                // 如果没有精确匹配，可以尝试返回第一个无线实例名
                foreach (var instanceName in instanceNames)
                {
                    if (instanceName.ToLower().Contains("wlan") || instanceName.ToLower().Contains("wireless"))
                    {
                        Console.WriteLine("Fallback instance name: " + instanceName);
                        return instanceName; // 返回第一个与无线网络有关的实例名
                    }
                }
            }
            catch (Exception e)
            {
                LogerHelper.Error("获取网络接口名称异常: " + e.Message);
            }

            // 如果没有找到匹配的实例名，则返回 null
            return null;
        }

        /// <summary>
        /// Only the disk type is translated here: the text SSD gives 2, and anything else,
        /// including the placeholder for empty output, gives 0. The screen size is truncated to
        /// whole inches, so 15.5 is stored as 15.
        /// </summary>
        private static void CollectHardware(PcInventoryMetrics m)
        {
            m.LifeValueCurent = GetComputerUsageYears();
            m.CpuCoresCurent = Environment.ProcessorCount;
            m.MemoryCapacityCurent = GetMemorySizeGb();
            m.SystemDiskTypeCurent = GetSystemDiskType() == "SSD" ? 2 : 0;
            m.SystemDiskCapacityCurent = GetSystemDriveTotalSizeGb();
            m.SystemVersionCurent = GetOSVersionInt();
            m.ScreenSizeCurent = (int)MonitorDisplayHelper.GetScreenInch();
            m.CamerasCurent = GetCameraNum();
            m.CameraResolutionCurent = GetCameraResolution();
        }
        /// <summary>
        /// 取最早且有效的时间
        /// 一般硬件没发生变更，电脑购买时间 = BIOS 日期 = 系统安装时间。此时取最小值算法结果一致
        /// </summary>
        /// <returns></returns>
        private static int GetComputerUsageYears()
        {
            // Uses three independent estimates: the OS install date, the BIOS release date and the
            // creation time of the system drive's root folder. MinValue marks a failed estimate.
            DateTime installDate = GetInstallDate();
            DateTime biosDate = GetBiosReleaseDate();
            DateTime mainDriveDate = GetSystemDriveFirstUseDate(); // ← 获取系统盘C的启用时间

            // 在三个时间中找最早的有效时间
            DateTime earliest = new[] { installDate, biosDate, mainDriveDate }
                .Where(date => date != DateTime.MinValue) // 排除无效时间（如获取失败的最小值）
                .DefaultIfEmpty(DateTime.MinValue) // 处理全部无效的情况
                .Min(); // 取最早时间


            // Only calendar years are subtracted, so a December date against a January now counts
            // as one year. If all three estimates fail, the result is 0.
            if (earliest != DateTime.MinValue)
            {
                int years = DateTime.Now.Year - earliest.Year;
                return Math.Max(0, years); // 防止出现负年份
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Converts the first Win32_OperatingSystem row's InstallDate from WMI datetime text. There
        /// is no try/catch, so a WMI or conversion error propagates through GetComputerUsageYears
        /// to Collect. No rows gives MinValue.
        /// </summary>
        private static DateTime GetInstallDate()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT InstallDate FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    var installDate = obj["InstallDate"].ToString();
                    return ManagementDateTimeConverter.ToDateTime(installDate);
                }

            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// 获取系统盘（C盘）启用时间
        /// </summary>
        /// <returns></returns>
        static DateTime GetSystemDriveFirstUseDate()
        {
            // The drive root comes from the System folder path, so C:\Windows\System32 gives C:\
            // and a different system drive letter is followed too. A creation time in the year
            // 2000 or earlier, a drive that is not ready, or an error all give MinValue, which the
            // age calculation ignores.
            try
            {
                // 系统启动盘
                string systemDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

                DriveInfo drive = new DriveInfo(systemDrive);

                if (drive.IsReady)
                {
                    DateTime creationTime = drive.RootDirectory.CreationTime;

                    // 检查时间是否合理
                    if (creationTime.Year > 2000)
                    {
                        return creationTime;
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取系统盘启用日期异常：" + ex.Message);
            }

            return DateTime.MinValue; // 如果无法检测
        }
        /// <summary>
        /// 获取设备发布日期
        /// </summary>
        /// <returns></returns>
        static DateTime GetBiosReleaseDate()
        {
            // Takes the first row with a non-empty ReleaseDate; a failure or no such row gives
            // MinValue.
            try
            {
                // 创建 WMI 查询对象
                using (var searcher = new ManagementObjectSearcher("SELECT ReleaseDate FROM Win32_BIOS"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // 获取原始 BIOS 发布日期（通常为 YYYYMMDDhhmmss.000000+TZ）
                        string rawDate = obj["ReleaseDate"]?.ToString();

                        if (!string.IsNullOrEmpty(rawDate))
                        {
                            // 转换为 DateTime 格式
                            return ManagementDateTimeConverter.ToDateTime(rawDate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取BIOS发布日期异常：" + ex);
            }

            return DateTime.MinValue;

        }
        /// <summary>
        /// 获取内存
        /// </summary>
        /// <returns></returns>
        static int GetMemorySizeGb()
        {
            // 获取物理内存容量，返回单位为 GB
            long totalMemory = 0;
            // Sums Capacity over every module, then integer-divides by 2^30: two 8 GiB modules
            // give 16, and 7.9 GiB gives 7. A WMI error is not caught here and reaches Collect.
            using (var searcher = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    totalMemory += Convert.ToInt64(obj["Capacity"]);
                }
            }

            return (int)(totalMemory / (1024 * 1024 * 1024)); // 转换为 GB
        }
        /// <summary>
        /// 固态硬盘判断
        /// </summary>
        /// <returns></returns>

        static string GetSystemDiskType()
        {
            // Runs PowerShell Get-PhysicalDisk and prints the MediaType of the disk with DeviceID
            // 0, for example SSD or HDD. ReadToEnd waits until PowerShell ends its output. Empty
            // output returns a placeholder, and any exception, such as PowerShell failing to
            // start, is logged and returned as SSD.
            try
            {
                // 创建一个 ProcessStartInfo 对象
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments =
                        "-Command \"Get-PhysicalDisk | Where-Object { $_.DeviceID -eq 0 } | Select-Object -ExpandProperty MediaType\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(psi))
                using (StreamReader reader = process.StandardOutput)
                {
                    string mediaType = reader.ReadToEnd().Trim();
                    Console.WriteLine("系统盘类型" + mediaType);
                    return string.IsNullOrEmpty(mediaType) ? "未知类型" : mediaType;
                }
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取系统盘类型：" + ex.Message);
                return "SSD";
            }
        }
        /// <summary>
        /// 获取系统盘大小
        /// </summary>
        /// <returns></returns>

        static int GetSystemDriveTotalSizeGb()
        {
            // TotalSize in bytes is integer-divided by 2^30, so 255,999,930,368 bytes reports 238.
            // Any failure is logged and reported as 64.
            try
            {
                // 获取系统盘符（如 "C:\"）
                var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System); // "C:\Windows\System32"

                var driveLetter = Path.GetPathRoot(systemPath); // 返回 "C:\"
                var driveInfo = new DriveInfo(driveLetter);     // 传入 "C:\" 而非 "C:"

                return (int)(driveInfo.TotalSize / (1024 * 1024 * 1024)); // 转换为 GB
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取系统盘总容量失败：" + ex.Message);
                return 64;
            }
        }
        /// <summary>
        /// 系统判断
        /// </summary>
        /// <returns></returns>
        static int GetOSVersionInt()
        {
            // Maps ProductName by substring, tested in this order, to 7, 8, 10 or 11; Windows 8.1
            // and 8 both give 8. A missing key or an unrecognized name gives 10. Registry read
            // errors are not caught here.
            using (var registryKey =
                   Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (registryKey != null)
                {
                    // For a Windows 10 name, CurrentBuildNumber 22631 gives 11 and 19045 gives 10.
                    string productName = registryKey.GetValue("ProductName").ToString();
                    // Windows 11 still names itself "Windows 10" here; its build number is 22000 or higher.
                    if (productName.Contains("Windows 10")) return Convert.ToInt32(registryKey.GetValue("CurrentBuildNumber") ?? 0) >= 22000 ? 11 : 10;
                    if (productName.Contains("Windows 11")) return 11;
                    if (productName.Contains("Windows 8.1")) return 8;
                    if (productName.Contains("Windows 8")) return 8;
                    if (productName.Contains("Windows 7")) return 7;
                }

                return 10;
            }
        }
        /// <summary>
        /// 获取摄像头列表
        /// </summary>
        /// <returns></returns>
        static string[] GetVideoDeviceList()
        {
            // Splits the UTF-16 camera list on the separator from GetSplitStr. Regex.Split reads
            // that separator as a case-insensitive regular expression, not as literal text. Any
            // failure, including a missing DLL, returns an empty array, which counts as zero
            // cameras.
            try
            {
                //获取指针值
                IntPtr pListValue = GetCameraList();
                Console.WriteLine("获取列表指针成功");

                //变换出摄像头名称字符列表
                string scamlist = Marshal.PtrToStringUni(pListValue); //将指针指向的非托管字符串内容拷贝到托管字符串中
                Console.WriteLine("指针转换为字符串成功");

                //获取分割字符
                IntPtr pSplitValue = GetSplitStrNative();
                string splitStr = Marshal.PtrToStringAnsi(pSplitValue);
                //将摄像头列表转换成数组
                string[] strarry = Regex.Split(scamlist, splitStr, RegexOptions.IgnoreCase);
                foreach (var VARIABLE in strarry)
                {
                    Console.WriteLine("摄像头名称" + VARIABLE);
                }

                //去掉尾部的空项
                strarry = strarry.Reverse().SkipWhile(string.IsNullOrEmpty).Reverse().ToArray();

                // The trimming above removes only trailing empties: [A, B, empty, empty] becomes
                // [A, B], while an empty item between names is kept.
                return strarry;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取摄像头列表失败" + ex);
                return new string[] { }; //返回空列表
            }
        }
        /// <summary>
        /// 获取摄像头数量
        /// </summary>
        /// <returns></returns>
        static int GetCameraNum()
        {
            // Zero means either no camera or a failed native call; the two cases are not told
            // apart.
            string[] cameraList = GetVideoDeviceList();
            return cameraList.Length;
        }
        /// <summary>
        /// 获取当前摄像头分辨率有哪些
        /// </summary>
        /// <param name="cameraNum"></param>
        /// <returns></returns>
        static List<string> GetCameraFblList(int cameraNum)
        {
            // Splits the ANSI resolution list for the given module number on the shared separator.
            // It keeps entries whose text before x is a width of at least 720, so 1280x720 stays
            // and 640x480 goes. Text without the separator gives an empty list. Any error,
            // including a width that is not a number, gives null.
            try
            {
                IntPtr pReturnValue = GetCameraWHList(cameraNum);
                string returnStr = Marshal.PtrToStringAnsi(pReturnValue);
                IntPtr pPass = GetSplitStrNative();

                string splitStr = Marshal.PtrToStringAnsi(pPass);
                Console.WriteLine("分辨率列表" + returnStr);
                List<string> returnFblList = new List<string>();
                // 检查返回字符串是否包含分隔符
                if (returnStr.Contains(splitStr))
                {
                    returnFblList = Regex.Split(returnStr, splitStr, RegexOptions.IgnoreCase).ToList();
                    // List.Remove drops only the first empty string; any later empty items lack an
                    // x and are skipped by the loop.
                    returnFblList.Remove("");

                    List<string> availableSizeList = new List<string>();

                    foreach (var res in returnFblList)

                        if (res.Contains('x'))
                        {
                            int width = Convert.ToInt32(res.Split('x')[0], CultureInfo.InvariantCulture); // 获取宽度
                            if (width >= 720)
                            {
                                availableSizeList.Add(res); // 将可用的尺寸添加到列表中
                            }
                        }

                    return availableSizeList;
                }

                return returnFblList;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取分辨率列表错误" + ex.Message);
                Console.WriteLine("获取分辨率列表错误：" + ex);
                return null;
            }


        }
        
        /// <summary>
        /// Returns a class code of 720, 1080 or 3840 for the best width the first module offers. An
        /// empty or null list, or an error, gives 0.
        /// </summary>
        static int GetCameraResolution()
        {
            try
            {
                List<string> fblList = GetCameraFblList(0);
                if (fblList == null || fblList.Count == 0)
                {
                    return 0;
                }
                // 定义设定的阈值
                int[] thresholds = { 720, 1080, 3840 };
                // 各阈值所需的最小宽度：1080p 宽 1920，4k 宽 3840
                int[] minWidths = { 720, 1920, 3840 };

                // thresholds doubles as the return codes, and minWidths holds the width each code
                // needs at the same index; since both ascend, LastOrDefault is the highest class
                // met. For widths 1280 and 1920, 1280 meets only 720 while 1920 meets 720 and
                // 1080, so the maximum is 1080.
                int maxCameraResolution = fblList
                    .Select(res => int.Parse(res.Split('x')[0], CultureInfo.InvariantCulture)) // 取宽度部分
                    .Where(width => thresholds.Any(t => width >= t)) // 符合条件的宽度
                    .DefaultIfEmpty(0)
                    .Max(width => thresholds.Where((t, i) => width >= minWidths[i]).LastOrDefault()); // 找到最高的阈值

                Console.WriteLine("最大摄像头分辨率" + maxCameraResolution);
                return maxCameraResolution;
            }
            catch (Exception ex)
            {
                LogerHelper.Error("获取最大摄像头分辨率失败" + ex);
                return 0;
            }

        }
        /// <summary>
        /// The three percentages are truncated, not rounded, so 37.9 is stored as 37; the
        /// temperature goes through the rounding helper instead.
        /// </summary>
        private static void CollectFluency(PcInventoryMetrics m)
        {
            float cpuUsage = GetCpuUsageLocal();
            float diskUsage = GetDiskUsageLocal("C:");
            float memUsage = GetMemoryUsageLocal();
            m.CpuUseRateCurent= (int)cpuUsage;
            m.SystemDiskUseRateCurent= (int)diskUsage;
            m.MemoryDiskUseRateCurent = (int)memUsage;
            m.CpuTemperatureCurent = GetCpuTemperatureCelsiusForInventory();
        }

        private static float GetCpuUsageLocal()
        {
            return (float)HardwareMetricsHelper.GetCpuUsagePercent();
        }

        private static float GetDiskUsageLocal(string driveLetter)
        {
           return (float)HardwareMetricsHelper.GetDiskUsagePercent();
        }

        private static float GetMemoryUsageLocal()
        {
            return (float)HardwareMetricsHelper.GetMemoryUsagePercent();
        }
    }
}
